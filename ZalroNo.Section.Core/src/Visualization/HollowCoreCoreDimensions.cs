using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Visualization;

public readonly record struct CoreDiameterDimension(double CenterX_mm, double CenterY_mm, double Diameter_mm);

public readonly record struct CorePitchDimension(
    double LeftCenterX_mm,
    double RightCenterX_mm,
    double CenterY_mm)
{
    public double Pitch_mm => RightCenterX_mm - LeftCenterX_mm;
}

/// <summary>
/// The per-core circular voids of a stock hollow-core section viewed as one group —
/// each core's <see cref="VoidShape.Circular"/> carries its own centre + diameter.
/// <para>
/// While the cores share one diameter the group surfaces as ONE diameter dimension,
/// and, when the cores form a regular row, as one pitch dimension, <b>not</b> six
/// per-core dims. Circular voids that are not concentric vertically or not evenly
/// spaced horizontally (i.e. not a row) yield no pitch dimension; any non-circular
/// void, or no void at all, yields <see cref="None"/>.
/// </para></summary>
public sealed record HollowCoreCoreDimensions
{
    /// <summary>
    /// Present only when every circular void shares one diameter (within
    /// <see cref="UniformityTolerance_mm"/>).
    /// </summary>
    public required CoreDiameterDimension? Diameter { get; init; }

    /// <summary>
    /// Present only when there are at least two cores that form a regular row —
    /// concentric vertically and evenly spaced horizontally — and reads the row's two
    /// central centres; <see langword="null"/> while the row is not regular.
    /// </summary>
    public required CorePitchDimension? Pitch { get; init; }

    /// <summary>
    /// Diameters match to this many millimetres and centres up to this many millimetres off a
    /// straight, evenly spaced row still read as a regular row.
    /// </summary>
    public const double UniformityTolerance_mm = 0.05;

    public static HollowCoreCoreDimensions For(HollowCoreGeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);

        // The circular void shapes of this section — explicit voids match no pattern.
        var circles = geometry.Voids
            .Select(void_ => void_.Match<(double cx, double cy, double d)?>(
                c => (c.CenterX_mm, c.CenterY_mm, c.Diameter_mm),
                _ => null))
            .ToList();
        // Any non-circular void yields None even when other voids are circular, and so does an
        // empty void list.
        if (circles.Count == 0 || circles.Any(c => c is null))
            return None;

        // Sorting by centre X makes cores[0] the leftmost core, so the diameter dimension anchors
        // there and PitchOf reads gaps left to right.
        var cores = circles.Select(c => c!.Value).OrderBy(c => c.cx).ToList();

        // Diameter gate: every void shares one diameter within tolerance; no group
        // diameter dimension is offered while the sizes disagree.
        var diameter = cores.All(c => Math.Abs(c.d - cores[0].d) <= UniformityTolerance_mm)
            ? new CoreDiameterDimension(cores[0].cx, cores[0].cy, cores[0].d)
            : (CoreDiameterDimension?)null;

        // Diameter and pitch are judged separately, so a row of mixed core sizes can still report
        // a pitch.
        return new HollowCoreCoreDimensions { Diameter = diameter, Pitch = PitchOf(cores) };
    }

    // A regular row is concentric vertically and evenly spaced horizontally.
    // Yields the two central centres (ascending X).
    private static CorePitchDimension? PitchOf(List<(double cx, double cy, double d)> cores)
    {
        if (cores.Count < 2)
            return null;
        // Each centre Y is compared with the leftmost core's Y, not with its neighbour's.
        if (cores.Any(c => Math.Abs(c.cy - cores[0].cy) > UniformityTolerance_mm))
            return null;

        // Every later gap must match this first gap within tolerance. For example, centres 0, 150,
        // 300.04 pass, but 300.06 fails.
        var pitch = cores[1].cx - cores[0].cx;
        for (var i = 1; i + 1 < cores.Count; i++)
        {
            if (Math.Abs((cores[i + 1].cx - cores[i].cx) - pitch) > UniformityTolerance_mm)
                return null;
        }

        var middle = (cores.Count - 1) / 2; // 2 for 6 / 3 for 7 / 0 for 2
        var left = cores[middle];
        var right = cores[middle + 1];
        // The dimension takes the left core's Y; the right core's Y is not used.
        return new CorePitchDimension(left.cx, right.cx, left.cy);
    }

    public static HollowCoreCoreDimensions None { get; } =
        new() { Diameter = null, Pitch = null };
}
