/*
 * Explains how a design candidate differs from the current section when both carry the same layout
 * description but different layout keys. WhereTheSummaryReadsTheSame checks geometry, bar covers,
 * bar positions and stirrups in a fixed order and collects one phrase per difference found.
 * ProposalLayoutDifferenceCopy turns each difference into text with whole-millimetre values.
 * Values that round to the same whole millimetre count as unchanged.
 */
using System.Globalization;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Where a candidate differs from the section on file when its summary cannot say so by itself.
/// </summary>
public static class ProposalLayoutDifference
{
    /// <summary>
    /// <para>Where the candidate differs when its summary reads exactly like the current section
    /// but the layout keys differ, naming what actually changed, or <c>null</c> when nothing
    /// did.</para>
    /// <para>In order: the diameter of two circles, or else the width and height; for
    /// non-circular sections with bars, the bottom and top covers (read per face, or as one
    /// cover along b for centred faces); failing all that, the same bars at other positions;
    /// then, with stirrups on both, the link legs where both are closed links, or the links
    /// across where both are smeared sets.</para>
    /// </summary>
    public static string? WhereTheSummaryReadsTheSame(DesignCandidate proposal, DesignCandidate current)
    {
        // Only a matching description over a different key needs explaining; a different
        // description speaks for itself, and equal keys mean there is nothing to name.
        if (
            proposal.LayoutDescription != current.LayoutDescription
            || proposal.LayoutKey == current.LayoutKey
        )
            return null;
        var changes = new List<string>();
        // Diameter is compared only when both sections are circular; if just one is, the
        // comparison falls through to overall width and height.
        if (proposal.Geometry is CircularGeometryState c && current.Geometry is CircularGeometryState cc)
        {
            AddIfMoved(changes, ProposalLayoutDifferenceCopy.Diameter, c.Diameter, cc.Diameter);
        }
        else
        {
            AddIfMoved(
                changes,
                ProposalLayoutDifferenceCopy.Width,
                proposal.Geometry.OverallWidth,
                current.Geometry.OverallWidth
            );
            AddIfMoved(
                changes,
                ProposalLayoutDifferenceCopy.Height,
                proposal.Geometry.OverallHeight,
                current.Geometry.OverallHeight
            );
        }
        // Covers are read only when both candidates have bars, so the Min and Max in the cover
        // helpers always have bars to work on. Only the proposal is tested for being circular.
        if (
            proposal.Geometry is not CircularGeometryState
            && proposal.Reinforcement.Bars.Count > 0
            && current.Reinforcement.Bars.Count > 0
        )
        {
            // Bottom cover is measured up from y = 0 to the underside of the lowest bar: a bar at
            // Y = 50 with diameter 20 gives 40 mm.
            var proposalBottom = BottomCover_mm(proposal.Reinforcement);
            var currentBottom = BottomCover_mm(current.Reinforcement);
            // Top cover runs from the highest bar's top edge to the overall height: height 500
            // with a bar at Y = 450, diameter 20, gives 500 − 460 = 40 mm.
            var proposalTop = TopCover_mm(proposal.Geometry, proposal.Reinforcement);
            var currentTop = TopCover_mm(current.Geometry, current.Reinforcement);
            // Beams report each face separately. Compression members emit a single phrase covering
            // both faces whenever either face moved.
            changes.AddRange(
                proposal.Faces.Match<IEnumerable<string>>(
                    beam: () =>
                        [
                            .. Moved(
                                ProposalLayoutDifferenceCopy.BottomCover,
                                proposalBottom,
                                currentBottom
                            ),
                            .. Moved(ProposalLayoutDifferenceCopy.TopCover, proposalTop, currentTop),
                        ],
                    compressionMember: () =>
                        Moved(proposalBottom, currentBottom) || Moved(proposalTop, currentTop)
                            ? [
                                ProposalLayoutDifferenceCopy.CoverAlongB(
                                    proposalBottom,
                                    proposalTop,
                                    currentBottom,
                                    currentTop
                                ),
                            ]
                            : []
                )
            );
        }
        // The bar-position phrase is added only when no geometry or cover change was found.
        if (
            changes.Count == 0
            && DesignCandidate.KeyOverTheSameBars(proposal.Geometry, proposal.Reinforcement)
                != DesignCandidate.KeyOverTheSameBars(current.Geometry, current.Reinforcement)
        )
            changes.Add(ProposalLayoutDifferenceCopy.BarsAtOtherPositions);
        // Legs are compared only when both are closed links, and transverse spacing only when both
        // are smeared sets. Any other pairing adds nothing.
        if (proposal.Stirrups.IsEnabled && current.Stirrups.IsEnabled)
        {
            if (
                proposal.Stirrups is StirrupState.ClosedLink a
                && current.Stirrups is StirrupState.ClosedLink b
                && a.LegCount != b.LegCount
            )
                changes.Add(ProposalLayoutDifferenceCopy.LinkLegs(a.LegCount, b.LegCount));
            else if (
                proposal.Stirrups is StirrupState.SmearedLinks s
                && current.Stirrups is StirrupState.SmearedLinks t
                && Math.Round(s.TransverseSpacing) != Math.Round(t.TransverseSpacing)
            )
                changes.Add(ProposalLayoutDifferenceCopy.LinksAcross(s.TransverseSpacing, t.TransverseSpacing));
        }
        // All collected phrases are joined into one sentence; an empty list yields null.
        return changes.Count == 0 ? null : ProposalLayoutDifferenceCopy.SameBarsAsCurrent(changes);
    }

    /// <summary>
    /// Appends the phrase only when the two values differ after rounding.
    /// </summary>
    private static void AddIfMoved(
        List<string> changes,
        Func<double, double, string> phrase,
        double proposal_mm,
        double current_mm
    ) => changes.AddRange(Moved(phrase, proposal_mm, current_mm));

    private static IEnumerable<string> Moved(
        Func<double, double, string> phrase,
        double proposal_mm,
        double current_mm
    ) => Moved(proposal_mm, current_mm) ? [phrase(proposal_mm, current_mm)] : [];

    /// <summary>
    /// Math.Round rounds halves to even by default, so 10.5 and 10 both count as 10 and are treated
    /// as unmoved.
    /// </summary>
    private static bool Moved(double proposal_mm, double current_mm) =>
        Math.Round(proposal_mm) != Math.Round(current_mm);

    /// <summary>
    /// Subtracts the radius from each bar centre, so the result is the clear distance to the bar's
    /// edge rather than to its centre.
    /// </summary>
    private static double BottomCover_mm(ReinforcementState bars) =>
        bars.Bars.Min(b => b.Y - b.Diameter / 2d);

    private static double TopCover_mm(GeometryState geometry, ReinforcementState bars) =>
        geometry.OverallHeight - bars.Bars.Max(b => b.Y + b.Diameter / 2d);
}

public static class ProposalLayoutDifferenceCopy
{
    /// <summary>
    /// Used when only the bar positions behind the key changed.
    /// </summary>
    public const string BarsAtOtherPositions = "bars at other positions";

    /// <summary>
    /// For example, the phrases "width 300 mm (current 250 mm)" and "2 link legs (current 4)"
    /// become "Same bars as current, with width 300 mm (current 250 mm), 2 link legs (current 4).".
    /// </summary>
    public static string SameBarsAsCurrent(IReadOnlyList<string> changes) =>
        "Same bars as current, with " + string.Join(", ", changes) + ".";

    /// <summary>
    /// Formats with the invariant culture and rounds to whole millimetres, with a no-break space
    /// keeping each number on the same line as its unit.
    /// </summary>
    public static string Width(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"width {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");

    public static string Height(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"height {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");

    public static string Diameter(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"diameter {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");

    public static string BottomCover(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"bottom cover {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");

    public static string TopCover(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"top cover {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");

    /// <summary>
    /// Uses no culture argument of its own, because both numbers come already formatted by
    /// BothFaces with the invariant culture.
    /// </summary>
    public static string CoverAlongB(
        double proposalBottom_mm,
        double proposalTop_mm,
        double currentBottom_mm,
        double currentTop_mm
    ) =>
        $"cover at the faces along b {BothFaces(proposalBottom_mm, proposalTop_mm)}\u00A0mm (current {BothFaces(currentBottom_mm, currentTop_mm)}\u00A0mm)";

    /// <summary>
    /// Collapses to one value when the two faces round equal: 40.2 and 39.8 give "40", while 40 and
    /// 45 give "40 and 45".
    /// </summary>
    private static string BothFaces(double one_mm, double other_mm) =>
        Math.Round(one_mm) == Math.Round(other_mm)
            ? string.Create(CultureInfo.InvariantCulture, $"{one_mm:0}")
            : string.Create(CultureInfo.InvariantCulture, $"{one_mm:0} and {other_mm:0}");

    /// <summary>
    /// Leg counts are whole numbers, so they are printed as they are, without units.
    /// </summary>
    public static string LinkLegs(int proposal, int current) =>
        string.Create(CultureInfo.InvariantCulture, $"{proposal} link legs (current {current})");

    public static string LinksAcross(double proposal_mm, double current_mm) =>
        string.Create(CultureInfo.InvariantCulture, $"links across at {proposal_mm:0}\u00A0mm (current {current_mm:0}\u00A0mm)");
}
