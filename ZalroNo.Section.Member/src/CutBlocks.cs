using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Member;

/// <summary>Resolves what cuts a member's cross-sections among its blocks.</summary>
public static class CutBlocks
{
    /// <summary>What cuts the cross-section at <paramref name="x_m"/> — the
    /// cut-blocks covering it (their faces count), else
    /// <see cref="CutCovering.Uncut"/>.</summary>
    public static CutCovering CoveringAt(ImmutableArray<CutBlock> blocks, double x_m)
        => new(blocks.Select((block, index) => (block, index))
            .Where(b => b.block.Covers(x_m))
            .Select(b => b.index)
            .ToArray()
            .ToImmutableArray());

    /// <summary>The member's runs by its cut-block layout: the X-coordinates at
    /// every block's faces that lie within the member and at the member's ends,
    /// each stretch between consecutive coordinates taking the covering
    /// <see cref="CoveringAt"/> answers for its midpoint.</summary>
    public static ImmutableArray<CutRun> Runs(
        double length_m,
        ImmutableArray<CutBlock> blocks)
    {
        // Faces outside 0 to length are dropped, and both ends are always kept, so the runs tile
        // the member exactly. With length 10 and blocks 2–4 and -1–3, the coordinates are 0, 2, 3,
        // 4, 10. A length of zero or less yields no runs.
        var coordinates = new[] { 0.0, length_m }
            .Concat(blocks.SelectMany(block => new[] { block.FromX_m, block.ToX_m }))
            .Where(x_m => x_m >= 0 && x_m <= length_m)
            .Distinct()
            .Order()
            .ToImmutableArray();
        // Each stretch is judged at its midpoint. At a face, Covers also counts a block that only
        // touches the stretch.
        return coordinates.Zip(coordinates.Skip(1))
            .Select(stretch => new CutRun(
                stretch.First,
                stretch.Second,
                CoveringAt(blocks, (stretch.First + stretch.Second) / 2)))
            .ToArray()
            .ToImmutableArray();
    }

    /// <summary>The distinct coverings along the member: those of its runs and
    /// those at every block face lying within the member.</summary>
    public static ImmutableArray<CutCovering> Coverings(
        double length_m,
        ImmutableArray<CutBlock> blocks)
    {
        // The covering exactly at a face can differ from every run's. A block ending at 4 and
        // another starting at 4 both cover x = 4.
        var cutPoints = blocks
            .SelectMany(block => new[] { block.FromX_m, block.ToX_m })
            .Where(x_m => x_m >= 0 && x_m <= length_m)
            .ToImmutableArray();
        // Distinct relies on CutCovering's sequence equality. Run coverings come first, and each
        // covering is kept at its first occurrence.
        return Runs(length_m, blocks)
            .Select(run => run.Covering)
            .Concat(cutPoints.Select(x_m => CoveringAt(blocks, x_m)))
            .Distinct()
            .ToArray()
            .ToImmutableArray();
    }

    /// <summary>How far a bar at <paramref name="y_m"/> across the slab, with a
    /// <paramref name="footprint_m"/>-wide footprint, bonds to either side of the
    /// cross-section at <paramref name="x_m"/>: null where a block the bar crosses
    /// (<see cref="CutBlock.Cuts"/>) covers the cross-section (its faces count);
    /// else the shorter of the distances to the nearest crossed block's end before
    /// it and the nearest crossed block's start after it, the member's ends less
    /// the <paramref name="debonded"/> lengths bounding the search, never below
    /// zero.</summary>
    public static double? BondedLength_m(
        ImmutableArray<CutBlock> blocks,
        double length_m,
        double x_m,
        double y_m,
        double footprint_m,
        DebondedLengths debonded = default)
    {
        // Only blocks whose Y range the bar's footprint overlaps can limit its bond. All other
        // blocks are ignored.
        var cuts = blocks.Where(block => block.Cuts(y_m, footprint_m)).ToList();
        // A section on a crossed block's face counts as cut.
        if (cuts.Any(block => block.Covers(x_m)))
        {
            return null;
        }

        // The left debonded length is the floor of the search. With Left_m 0.5, x 2 and no crossed
        // block before it, that side gives 1.5.
        var before = Enumerable.Append(
            cuts.Where(block => block.ToX_m < x_m).Select(block => block.ToX_m),
            debonded.Left_m)
            .Max();
        var after = Enumerable.Append(
            cuts.Where(block => block.FromX_m > x_m).Select(block => block.FromX_m),
            length_m - debonded.Right_m)
            .Min();
        // The clamp matters when x lies inside a debonded end. Left_m 0.5 at x 0.2 gives -0.3,
        // which is returned as 0.
        return System.Math.Max(
            0.0,
            System.Math.Min(x_m - before, after - x_m));
    }
}
