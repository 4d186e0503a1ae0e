/*
 * Builds the short range labels for the bar and stirrup axes whose restriction is Free. It encodes
 * the current section into genome bounds and reads the extremes of those bounds back as millimetre
 * sizes and spacings. For checks the criteria, the restrictions and the design preconditions, then
 * passes one shared bounds object to BarsNote and StirrupsNote. Each note is null when its axis is
 * not Free or its range is empty.
 */
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The fixed steel axes' in-use range: what a "Use fixed axis" check covers as the optimiser samples the restriction window.
/// </summary>
public static class ReinforcementAxisLadder
{
    public static ReinforcementAxisNotes For(ApplicationState? state, DesignCriteria? criteria)
    {
        if (criteria is null)
        {
            return ReinforcementAxisNotes.None;
        }

        // A note is built only for an axis whose restriction is Free; the two flags also decide
        // which of the two notes are computed.
        var bars = criteria.Restrictions.LongitudinalBars is AxisRestriction.Free;
        var links = criteria.Restrictions.Stirrups is AxisRestriction.Free;

        if (!bars && !links)
        {
            return ReinforcementAxisNotes.None;
        }

        // A non-null precondition result yields no notes; past this check state is used with the
        // null-forgiving operator.
        if (DesignProposalService.CheckPreconditions(state) is not null)
        {
            return ReinforcementAxisNotes.None;
        }

        var context = DesignContext.Resolve(state!, criteria);
        var bounds = Bounds(state!, criteria, context);
        return new ReinforcementAxisNotes(
            bars ? BarsNote(state!, context, bounds) : null,
            links ? StirrupsNote(bounds) : null);
    }

    private static string? BarsNote(ApplicationState state, DesignContext context, SectionGenomeBounds bounds)
    {
        var barCover_mm = context.BarCover.ForStirrup(state.Stirrups.Diameter);
        var run = SectionBarRuns.Bottom(state.Geometry, barCover_mm);
        var interior = bounds.BottomRung;
        var floor = EdgeFloor.Corners(bounds.LinkDiameter.Lower);
        // When the corner floor's rung is 0, gene 0 is skipped at the low end, so a BottomRung of
        // 0..3 starts at 1, and a BottomRung of 0..0 returns null below.
        var first = floor.Rung == 0 ? Math.Max(interior.Lower, 1) : interior.Lower;

        if (first > interior.Upper)
        {
            return null;
        }

        var edges = new List<EdgeSteel>();

        // Only the extremes are sampled: the lowest gene with the thinnest link and the highest
        // gene with the thickest link, each at bias 0 and 1. Empty details are dropped, and the
        // note spans the smallest to the largest bar diameter left.
        edges.AddRange(Details(run, floor, first));
        edges.AddRange(Details(run, EdgeFloor.Corners(bounds.LinkDiameter.Upper), interior.Upper));

        var details = edges.ToArray();
        return details.Length == 0 ? null : Diameter(details.Min(d => d.Diameter_mm!.Value), details.Max(d => d.Diameter_mm!.Value));
    }

    private static string? StirrupsNote(SectionGenomeBounds bounds)
    {
        var diameters = bounds.LinkDiameter;
        // As with bars, gene 0 is never a stirrup size, so a 0..0 diameter range gives null.
        var lowest = Math.Max(diameters.Lower, 1);

        if (lowest > diameters.Upper)
        {
            return null;
        }

        var spacings = bounds.LinkSpacing;
        var min_mm = LinkGeneScale.Diameter_mm(lowest)!.Value;
        var max_mm = LinkGeneScale.Diameter_mm(diameters.Upper)!.Value;

        return Diameter(min_mm, max_mm) + ", c/c " + Span(LinkGeneScale.Spacings_mm[spacings.Lower], LinkGeneScale.Spacings_mm[spacings.Upper]);
    }

    private static SectionGenomeBounds Bounds(ApplicationState state, DesignCriteria criteria, DesignContext context)
    {
        var decodeContext = SectionDecodeContext.For(state, context.BarCover);
        return SectionGenomeEncoder.Encode(state.Geometry, state.Reinforcement, state.Stirrups, criteria.Restrictions, decodeContext).Bounds;
    }

    private static IEnumerable<EdgeSteel> Details(BarRun.Row run, EdgeFloor floor, int gene) =>
        Enumerable.Range(0, 2).Select(bias => floor.Detail(run, gene, bias)).Where(d => d.Bars.Length > 0);

    /// <summary>
    /// Equal ends collapse to one size, so 12 and 12 give Ø12, and 8 and 12 give Ø8-Ø12.
    /// </summary>
    private static string Diameter(double min, double max) =>
        min.Equals(max) ? "Ø" + Format(min) : "Ø" + Format(min) + "-Ø" + Format(max);

    private static string Span(double min, double max) =>
        min.Equals(max) ? Format(min) : Format(min) + "-" + Format(max);

    private static string Format(double mm) => mm.ToString("0");
}
