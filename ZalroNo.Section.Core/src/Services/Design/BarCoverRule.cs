using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using System.Diagnostics.CodeAnalysis;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// The cover rule of a section in its design code and project: the cover a link is set at and the cover an
/// outermost bar needs.
/// </summary>
public sealed record BarCoverRule
{
    /// <summary>
    /// Slack added over the required cover of an outermost bar.
    /// </summary>
    private const double BoundaryMargin_mm = 1d;

    /// <summary>
    /// Together with the national annex, this is all the required-cover lookup gets besides the
    /// diameter.
    /// </summary>
    public required ExposureClassParametersState ExposureClassParameters { get; init; }

    public required IEurocode2NationalAnnex NationalAnnex { get; init; }

    /// <summary>
    /// Resolved against the required link cover each time a link cover is asked for.
    /// </summary>
    public required LinkCoverSetting LinkCover { get; init; }

    /// <summary>
    /// The national annex is passed in rather than read from the state. LeverTakeoff builds it from
    /// the state's design code.
    /// </summary>
    public static BarCoverRule For(ApplicationState state, IEurocode2NationalAnnex nationalAnnex) => new()
    {
        ExposureClassParameters = state.ExposureClassParameters,
        NationalAnnex = nationalAnnex,
        // The project's link cover applies only where the cage insets the region; elsewhere the default setting.
        LinkCover = StirrupGeometry.ResolveRegion(state.Geometry).Item2 == CagePlacement.InsetsTheRegion
            ? state.Stirrups.Cover
            : LinkCoverSetting.Default
    };

    /// <summary>Where a bar sits behind a link of this diameter set at this rule's link cover.</summary>
    public double ForStirrup(double stirrupDiameterMm) => BarSeat.BehindTheLink_mm(LinkCover_mm(stirrupDiameterMm), stirrupDiameterMm);

    /// <summary>
    /// The cover this rule sets a link of this diameter at: the link cover setting resolved against the
    /// required cover.
    /// </summary>
    public double LinkCover_mm(double stirrupDiameterMm) => LinkCover.Resolve(RequiredLinkCover_mm(stirrupDiameterMm)).Cover.Millimeters;

    /// <summary>What this project's exposure class and design code require a link there to be.</summary>
    public double RequiredLinkCover_mm(double stirrupDiameterMm) =>
        CoverAdequacyService.GetRequiredNominalCover_mm(ExposureClassParameters, NationalAnnex, stirrupDiameterMm);

    /// <summary>
    /// The nominal cover this project's exposure class and design code require for an outermost bar of this
    /// diameter, plus the boundary margin.
    /// </summary>
    public double ForOutermostBar(double barDiameterMm) =>
        CoverAdequacyService.GetRequiredNominalCover_mm(ExposureClassParameters, NationalAnnex, barDiameterMm) + BoundaryMargin_mm;
}
