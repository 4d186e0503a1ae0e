/*
 * Builds the sentences the sawn-width feature shows the user: labels, the reasons a cut is
 * refused, and summaries of what a cut keeps and removes. The refusal and summary texts format
 * widths through the same number formatter as the picked profile sheet and pluralise counts
 * through one shared helper, so their wording stays consistent.
 */
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The sawn width's prose.
/// </summary>
public static class SawnWidthCopy
{
    public const string WidthLabel = "Width";
    public const string EdgeLabel = "Edge sawn";
    public const string Left = "Left";
    public const string Right = "Right";
    public const string OnlyThePublishedOutlineIsSawn =
        "Only the manufacturer's outline is sawn to width, and this outline differs from it.";

    public static string NarrowerThanAFittingSlab(double width_mm) =>
        $"A slab sawn to {Millimetres(width_mm)} mm is narrower than the {Millimetres(250)} mm EN 1168 §3.1 sets for a fitting slab.";

    public static string FewerThanTwoWebs(double width_mm, int webs) =>
        $"Sawn to {Millimetres(width_mm)} mm, the slab keeps {Count(webs, "web")}. " +
        $"EN 1168 §3.1 needs {2} for a fitting slab.";

    public static string NoCores(string designation) =>
        $"{designation} has no cores, so it has no webs for EN 1168 §3.1 to count as a fitting slab's.";

    public static string Remaining(int webs, int? strands, bool coreOpened,
        int patternStrandsTaken, string? rung)
    {
        // Strands are mentioned only when a count is known. For example, 3 webs, 2 strands and an
        // opened core give "3 webs and 2 strands left, with a core open along the sawn edge."
        var left = strands is { } s ? $"{Count(webs, "web")} and {Count(s, "strand")} left" : $"{Count(webs, "web")} left";
        var end = coreOpened ? $"{left}, with a core open along the sawn edge" : left;
        // The pattern sentence needs both a positive strand count and a named rung; otherwise the
        // text ends at the remaining count.
        return patternStrandsTaken <= 0 || rung is null
            ? end + "."
            : $"{end}. The saw took {patternStrandsTaken} of the {rung} pattern's strands.";
    }

    public static string Removed(
        IReadOnlyList<SawnPiece> pieces, Core.Services.CoordinateConvention convention)
    {
        ArgumentNullException.ThrowIfNull(pieces);

        // Positions are labelled with the letter of the horizontal display axis, so the text
        // matches the coordinate convention in use.
        var axis = DisplayAxes.For(convention).Horizontal.Letter;

        // One clause per fate and kind: the subject, where it was, and its positions.
        List<string> groups = [.. pieces
            .GroupBy(p => (p.Fate, p.Kind))
            .OrderBy(g => g.Key.Fate).ThenBy(g => g.Key.Kind)
            .Select(g =>
            {
                // Positions are sorted ascending and rounded to whole millimetres in the invariant
                // culture, so the output does not change with locale.
                var at = string.Join(", ",
                    g.Select(p => p.X_mm).Order()
                        .Select(x => x.ToString("0", System.Globalization.CultureInfo.InvariantCulture)));

                var subject = g.Count() == 1 ? $"the {Noun(g.Key.Kind)}" : $"the {g.Count()} {Noun(g.Key.Kind)}s";

                return $"{subject} {Where(g.Key.Fate)} at {axis} = {at} mm";
            })];

        // Three groups read "Sawing removed A, B and C.", with commas except before the last
        // group.
        return groups.Count == 1 ? $"Sawing removed {groups[0]}." : $"Sawing removed {string.Join(", ", groups[..^1])} and {groups[^1]}.";
    }

    // Active voice; "crosses" without the saw is ambiguous.
    private static string Where(SawnStrandFate fate) => fate switch
    {
        SawnStrandFate.InOffcut => "in the offcut",
        SawnStrandFate.SawnThrough => "the saw line crosses",
        SawnStrandFate.Kept => "kept",
    };

    private static string Noun(ElementKind kind) => kind switch
    {
        ElementKind.Rebar => "bar",
        ElementKind.Strand => "strand",
        ElementKind.Duct => "duct",
        ElementKind.Link => "link",
    };

    /// <summary>
    /// 1 gives "1 web"; 0 and 2 give "0 webs" and "2 webs".
    /// </summary>
    private static string Count(int n, string noun) => n == 1 ? "1 " + noun : $"{n} {noun}s";

    private static string Millimetres(double value_mm) => PickedProfileSheet.Number(value_mm);
}
