using System.Collections.Generic;

using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>Reads the clear cover at a bar position and where a piece must sit to meet a target cover.</summary>
public interface IBarCoverResolver {
    /// <summary>
    /// All positions, diameters and covers are in millimetres, as the names say.
    /// </summary>
    double GetMinClearCover(double xMm, double yMm, double diameterMm);

    BarCoverMovability MovabilityAt(double xMm, double yMm, double diameterMm, double targetCoverMm);

    /// <summary>
    /// Takes the other pieces as well, so the resolved placement accounts for them.
    /// </summary>
    CoverPlacement ResolveForTargetCover(OccupancyDisk piece, double targetCoverMm, IReadOnlyList<OccupancyDisk> otherPieces);
}
