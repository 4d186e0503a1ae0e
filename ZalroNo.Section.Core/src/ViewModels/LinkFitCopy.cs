using System.Globalization;
using System.Linq;

using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The wording of a bar that lies outside its stirrup link, and the links of that notice.
/// </summary>
public static class LinkFitCopy
{
    /// <summary>
    /// The bars are moved so that the link they are with encloses them.
    /// </summary>
    public const string MoveTheBarsIn = "Move the bars in";

    /// <summary>
    /// The cover is enlarged to the protection the exposure class requires, so that the link
    /// which holds it encloses the bars where they are.
    /// </summary>
    public const string EnlargeTheLink = "Enlarge the link";

    /// <summary>
    /// The notice's whole line, naming a lone bar by its label and telling how far the crossing
    /// bars lie outside the link.
    /// </summary>
    /// <remarks>
    /// A bar may lie outside the link because its own radius reaches past it as drawn. Such a
    /// bar is told apart, and not silently: the user is owed the reason a link that plainly
    /// encloses its centre lines carries that notice.
    /// </remarks>
    public static string Line(
        System.Collections.Generic.IReadOnlyList<LinkCollision> collisions,
        PlacementPieceLabels labels)
    {
        // Only crossing bars contribute an overlap figure. Bars flagged LiesOutside are only
        // counted.
        var crossing = collisions.Where(c => !c.LiesOutside).ToList();
        int overhanging = collisions.Count - crossing.Count;

        // A lone bar is named by its label. With several bars, only counts are given.
        if (collisions.Count == 1)
        {
            string bar = labels.Of(collisions[0].BarId, ElementKind.Rebar).Text;
            return crossing.Count == 1
                ? $"{bar} crosses the link by {Amount(crossing)}"
                : $"{bar} lies outside the link";
        }

        if (overhanging == 0)
        {
            return $"{crossing.Count} bars cross the link by {Amount(crossing)}";
        }

        if (crossing.Count == 0)
        {
            return $"{overhanging} bars lie outside the link";
        }

        // For example, 3 crossing bars and 1 outside read "3 bars cross the link by 2.0 mm and 1
        // lies outside it".
        string crossingCount = crossing.Count == 1 ? "1 bar crosses" : $"{crossing.Count} bars cross";
        string overhangingCount = overhanging == 1 ? "1 lies" : $"{overhanging} lie";
        return $"{crossingCount} the link by {Amount(crossing)} and {overhangingCount} outside it";
    }

    /// <summary>
    /// How far the farthest of the crossing bars lies outside the link, the few that close
    /// together read once.
    /// </summary>
    private static string Amount(System.Collections.Generic.IReadOnlyList<LinkCollision> crossing)
    {
        // Every caller passes at least one crossing bar, so Max never sees an empty list.
        double worst = crossing.Max(c => c.Overlap_mm);

        // Less than a tenth is not a quantity worth the notice; one that is strictly numeric and
        // vanishes when rounded to tenths would read as a bar entered on the wrong face.
        if (worst < 0.05)
        {
            return "less than 0.1 mm";
        }

        // Overlaps are compared after rounding to tenths. 1.23 and 1.24 both read "1.2 mm", so
        // that figure stands alone, while 1.2 and 3.4 read "up to 3.4 mm".
        return crossing.Select(c => Millimetres(c.Overlap_mm)).Distinct().Count() == 1
            ? Millimetres(worst)
            : "up to " + Millimetres(worst);
    }

    /// <summary>
    /// Invariant culture keeps the decimal point as "." whatever the user's locale.
    /// </summary>
    private static string Millimetres(double value_mm) => $"{value_mm.ToString("F1", CultureInfo.InvariantCulture)} mm";
}
