/*
 * Publishes the cover adequacy result and answers cover questions for a given state: the required
 * and specified covers in millimetres, and the cover demands for bars, strands or each occupancy
 * piece.
 */
using System;

using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services;

public interface ICoverAdequacyService {
    IObservable<ZalroNo.Section.DesignCodes.Eurocode2.Durability.CoverAdequacyResult> Result { get; }

    ZalroNo.Section.DesignCodes.Eurocode2.Durability.CoverAdequacyResult Current { get; }

    double GetRequiredNominalCover_mm(ApplicationState state, double? outermostDiameter_mm);

    double GetSpecifiedLongitudinalBarCover_mm(ApplicationState state, double barDiameter_mm);

    CoverDemand BarCoverDemand(ApplicationState state);

    /// <summary>
    /// Returns a function, so one state's demands can be applied to many pieces without passing the
    /// state each time.
    /// </summary>
    Func<OccupancyDisk, CoverDemand> PieceCoverDemands(ApplicationState state);

    CoverDemand BarCoverDemand(ApplicationState state, double barDiameter_mm);

    CoverDemand StrandCoverDemand(ApplicationState state);

    CoverDemand StrandCoverDemand(ApplicationState state, double strandDiameter_mm);

    double SpecifiedStrandCover_mm(ApplicationState state);
}
