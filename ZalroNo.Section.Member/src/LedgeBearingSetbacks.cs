namespace ZalroNo.Section.Member;

/// <summary>
/// The distance a ledge line's slab sits back from its member's end on each side — the bearing
/// arrangement the drawing dimensions in the plan view (hea34041): the left setback from the
/// left end and the right from the right, matching the walls' offsets from the member ends.
/// Null where the drawing states none, so the detail equations omit that side's share; the
/// palette reports the members it could not pin down rather than rendering from a guess.
/// </summary>
public sealed record LedgeBearingSetbacks(double? Left_mm, double? Right_mm);

/// <summary>
/// The slab spans a ledge line carries — the span of the hollow cored floor or roof slab that
/// bears on its shelf (hea34174).
/// Null where a load stated none for that side.
/// </summary>
public sealed record LedgeSlabSpans(double? Left_m, double? Right_m)
{
    /// <summary>No load stated a slab span on either side.</summary>
    public static LedgeSlabSpans NotStated { get; } = new(null, null);

    /// <summary>
    /// The longer slab span bearing on each side, over the loads that actually bear there.
    /// A load carrying no span is a load the drawings said nothing of, so where any load
    /// bearing on a side carries no span, that side's span is left unstated rather than taken
    /// from its neighbour's number.
    /// </summary>
    public static LedgeSlabSpans Longest(IEnumerable<MemberLoad> loads)
    {
        // The loads are materialised once because they are filtered twice, once for each side.
        List<MemberLoad.LedgeLine> ledges = loads.OfType<MemberLoad.LedgeLine>().ToList();

        // A side counts only the ledges carrying a nonzero downward load on that side. A ledge
        // that loads only the right side does not leave the left span unstated.
        return new(
            Longest(ledges.Where(load => load.LeftDownward_kNPerM != 0).Select(load => load.SlabSpans.Left_m)),
            Longest(ledges.Where(load => load.RightDownward_kNPerM != 0).Select(load => load.SlabSpans.Right_m)));
    }

    private static double? Longest(IEnumerable<double?> spans)
    {
        List<double?> all = spans.ToList();
        // The result is null when nothing bears on the side, or when any bearing load has no span.
        // For example, spans 6.0 and 7.5 give 7.5, while 6.0 and null give null.
        return all.Count > 0 && all.All(span => span is not null) ? all.Max() : null;
    }
}
