using System.Linq;

namespace ZalroNo.Section.Member;

/// <summary>One rectangular block of a cut-section layout, lying across the slab:
/// it lies between two planes <c>X = const</c> (from <see cref="FromX_m"/> to
/// <see cref="ToX_m"/> along the slab) and two planes <c>Y = const</c> (from
/// <see cref="FromY_m"/> to <see cref="ToY_m"/> across it).
///
/// The block runs through the member's whole depth, so it carries no depth
/// coordinate. Two blocks overlap where one's range lies inside the other's.</summary>
public sealed record CutBlock
{
    /// <summary>The block's lower face along the slab, metres.</summary>
    private readonly double fromX;

    /// <summary>The block's upper face along the slab, metres.</summary>
    private readonly double toX;

    /// <summary>The block's lower face across the slab, metres.</summary>
    private readonly double fromY;

    /// <summary>The block's upper face across the slab, metres.</summary>
    private readonly double toY;

    /// <summary>A block between the given faces along and across the slab, metres;
    /// every face must be finite and each end must lie beyond its start.</summary>
    public CutBlock(double fromX_m, double toX_m, double fromY_m, double toY_m)
    {
        // A non-finite coordinate corrupts every overlap test silently.
        if (new[] { fromX_m, toX_m, fromY_m, toY_m }.Any(value => !double.IsFinite(value)))
        {
            // This test has to run before the ordering tests below. A NaN face makes every
            // comparison false, so those tests would let the block through.
            throw new System.ArgumentException(
                $"A cut block needs finite faces; got x from {fromX_m} m to {toX_m} m "
                + $"and y from {fromY_m} m to {toY_m} m.");
        }

        // A faceless block is not a block: it covers nothing.
        if (toX_m <= fromX_m)
        {
            // Equal faces are rejected as well as reversed ones. A block from 2.0 m to 2.0 m
            // throws, so every kept block has a positive width along the slab.
            throw new System.ArgumentException(
                $"A cut block cannot end at {toX_m} m along the slab when it starts at {fromX_m} m: "
                + "its end must lie beyond its start.");
        }

        // Across the slab the rule is the same. A zero-width Y range would leave Cuts true only
        // through the footprint's own width.
        if (toY_m <= fromY_m)
        {
            throw new System.ArgumentException(
                $"A cut block cannot end at {toY_m} m across the slab when it starts at {fromY_m} m: "
                + "its end must lie beyond its start.");
        }

        // From here on, each face pair holds from < to with finite values. Covers, RunsTheLengthOf
        // and Cuts all rely on that ordering.
        fromX = fromX_m;
        toX = toX_m;
        fromY = fromY_m;
        toY = toY_m;
    }

    /// <summary>The block's lower face along the slab, metres.</summary>
    public double FromX_m => fromX;

    /// <summary>The block's upper face along the slab, metres.</summary>
    public double ToX_m => toX;

    /// <summary>The block's lower face across the slab, metres.</summary>
    public double FromY_m => fromY;

    /// <summary>The block's upper face across the slab, metres.</summary>
    public double ToY_m => toY;

    /// <summary>True when the cross-section at this X lies within the block's range
    /// along the slab — its faces count, so a section at a cut's boundary counts
    /// as the cut.</summary>
    public bool Covers(double x_m) => FromX_m <= x_m && x_m <= ToX_m;

    /// <summary>True when the block runs the member's whole length — both its faces
    /// reach the member's ends.</summary>
    public bool RunsTheLengthOf(double length_m) => FromX_m <= 0 && ToX_m >= length_m;

    /// <summary>True when a footprint of the given width, centred at this Y,
    /// overlaps the block's range across the slab (touching faces do not count).</summary>
    public bool Cuts(double y_m, double footprint_m)
        => y_m - footprint_m / 2 < ToY_m && y_m + footprint_m / 2 > FromY_m;
}
