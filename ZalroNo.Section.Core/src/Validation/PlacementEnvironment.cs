/*
 * Describes where reinforcement may sit: the section outline, an optional link region and free
 * surface, and the requested clearances, which the validator reads through properties floored at
 * the 2 mm minimum.
 */
using NetTopologySuite.Geometries;
using System.Globalization;

namespace ZalroNo.Section.Core.Validation;

public readonly record struct PlacementEnvironment(
    Geometry GrossOutline,
    double RequiredClearance_mm = 0,
    ObstacleRegion? LinkRegion = null,
    double RequiredPieceClearance_mm = 0,
    Geometry? FreeSurfaceOutline = null,
    bool LinkHoldsOffBars = true)
{
    public const double MinimumClearance_mm = 2;

    public static readonly string MinimumClearanceText =
        MinimumClearance_mm.ToString("0.#", CultureInfo.InvariantCulture) + " mm";

    public Geometry? SurfaceOutline => FreeSurfaceOutline ?? GrossOutline;

    /// <summary>
    /// A requested clearance of 0 gives 2 mm and 35 gives 35 mm; the piece clearance follows the
    /// same floor.
    /// </summary>
    public double SurfaceClearance_mm => Math.Max(RequiredClearance_mm, MinimumClearance_mm);

    public double PieceClearance_mm => Math.Max(RequiredPieceClearance_mm, MinimumClearance_mm);

    public static PlacementEnvironment ForOutline(Geometry grossOutline) => new(grossOutline);
}
