using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services.Import;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// One prestress size, for the choice of the size of a strand the file does
/// not define: the diameter, and its label.
public sealed record OwnStrandSizeOption(double Diameter_mm, string Label)
{
    /// <summary>
    /// This is built once, in catalog order: Item1 is the diameter and Item2 goes to the label.
    /// </summary>
    public static ImmutableArray<OwnStrandSizeOption> All { get; } = StrandSizeCatalog.Strands
        .Select(strand => new OwnStrandSizeOption(
            strand.Item1, PrecastElementCopy.OwnStrandSizeOption(strand.Item1, strand.Item2)))
        .ToImmutableArray();

    /// <summary>
    /// Diameters within 0.05 mm count as equal. With no match the result is null, and if two
    /// catalog sizes fall within 0.05 the first one wins.
    /// </summary>
    public static OwnStrandSizeOption Of(double diameter_mm) =>
        All.FirstOrDefault(option => Math.Abs(option.Diameter_mm - diameter_mm) < 0.05);
}

/// The words the plan page speaks.
public static class PlanCopy
{
    public const string View = "View";
    public const string Elevation = "Elevation";
    public const string Plan = "Plan";
    public const string CutBlockTool = "Cut block";
    public const string CutBlockToolTip = "Cut block: drag a rectangle in plan";
    public const string Heading = "Plan, seen from above";
    public const string LeftEdge = "left edge";
    public const string RightEdge = "right edge";
    public const string AxisKey = "x";
    public const string Centre = "centre";
    public const string CoreKey = "core";
    public const string DebondedStrandKey = "debonded strand";
    public const string BarKey = "bar";
    public const string StrandKey = "strand, broken where a block cuts it";
    public const string RemovedKey = "cut block, removed";
    public const string PointLoadKey = "point load";
    public const string LoadStripKey = "load strip";
    public const string SlabInPlan = "Slab in plan, with its cut blocks";
    public const string Remove = "Remove";
    public const string Close = "Close the cut block";

    // The block's fields, and the dragged rectangle's Note's.
    public const string Along = "x";
    public const string Across = "y";
    public const string To = "→";
    public const string Metres = "m";
    public const string FromTheLeftEdge = "mm from the left edge";
    public const string FromX = "Cut block, x from";
    public const string ToX = "Cut block, x to";
    public const string FromY = "Cut block, y from";
    public const string ToY = "Cut block, y to";
    public const string Cutting = "Drag a rectangle over the slab to cut a block; Esc stops";

    /// Joins one caption to the text already spoken.
    public static string Joined(string caption) => ". " + caption;

    /// "left edge", with its free edge named too.
    public static string Edge(string edge, bool free) => free ? edge + ", free" : edge;

    /// <summary>
    /// Any case without top, including neither, reads "bottom".
    /// </summary>
    public static string BarLayers(bool top, bool bottom) =>
        top && bottom ? "top and bottom" : top ? "top" : "bottom";

    public static string Caption(int blocks) => blocks switch
    {
        0 => "No cut block, the Cut block tool drags one",
        1 => "1 cut block, pick it to edit it",
        _ => $"{blocks} cut blocks, pick one to edit it",
    };

    /// What the tree names a block.
    public static string Name(int index) => $"Cut block {index + 1}";

    /// <summary>
    /// The invariant culture keeps a point as the decimal sign, and "0.###" shows up to three
    /// decimals, so 2.5 gives "2.5" and 2.12345 gives "2.123".
    /// </summary>
    public static string EndsBeforeItStarts(double fromX_m) =>
        $"The block must end past x = {fromX_m.ToString("0.###", CultureInfo.InvariantCulture)} "
        + "m, where it starts.";

    /// <summary>
    /// index is zero-based, so 0 reads "cut block 1".
    /// </summary>
    public static string Labelled(int index, PrecastCutBlock block) =>
        $"cut block {index + 1}, {AcrossOf(block)}";

    /// <summary>
    /// Both ends are rounded to whole millimetres, so 1234.6 gives "1235".
    /// </summary>
    public static string AcrossOf(PrecastCutBlock block) =>
        $"y {block.FromLeftEdge_mm.ToString("0", CultureInfo.InvariantCulture)}-"
        + block.ToLeftEdge_mm.ToString("0", CultureInfo.InvariantCulture) + " mm";

    public static string Note(int strandsCut, int barsCut, bool reachesAnEdge, bool runsTheLength)
    {
        string strands = strandsCut switch
        {
            0 => "No strand cut",
            1 => "1 strand cut; it re-anchors from the block's face",
            _ => $"{strandsCut} strands cut; each re-anchors from the block's face",
        };
        // runsTheLength only counts when the block reaches an edge. An inner block reads the same
        // at any length.
        string across = reachesAnEdge
            ? runsTheLength ? "the full length: a slab cut to width" : "an edge block"
            : "an inner block: the sides beside it act together";
        string bars = barsCut switch
        {
            0 => null,
            1 => "1 bar cut and dropped",
            _ => $"{barsCut} bars cut and dropped",
        };
        // bars is null when no bar is cut, so that clause is dropped. For example, Note(2, 1,
        // true, false) gives "2 strands cut; each re-anchors from the block's face; 1 bar cut and
        // dropped; an edge block".
        return bars is null ? strands + "; " + across : $"{strands}; {bars}; {across}";
    }

}
