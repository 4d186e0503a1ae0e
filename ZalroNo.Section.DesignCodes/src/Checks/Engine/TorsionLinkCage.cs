using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// How a <see cref="LinkCageReading">link cage</see> relates to the section it sits
/// in – which is what decides whether the torsion is taken on the link's own
/// sub-section or split between the rectangles (EC2 §6.4.4.2(1)).
/// </summary>
/// <remarks>
/// <para>
/// A link that closes round one of the section's rectangles takes the torsion through
/// that rectangle alone (EC2 §6.3.2(1)). With no link cage, the torsion is shared out
/// in proportion to the stiffness of the parts. Two cases are deliberately NOT given
/// to one rectangle either: a cage wider than every rectangle it crosses has no single
/// side to be put on, and a cage covering several sub-sections in EQUAL measure
/// projects on none of them more than on another, so there is no <i>larger</i>
/// fraction to take it on.
/// </para>
/// </remarks>
internal abstract record TorsionLinkCage
{
    /// <summary>Positional slack for the comparison against a rectangle's corners.</summary>
    private const double ToleranceMm = 1e-6;

    /// <summary>
    /// How much bigger one of a cage's two covered fractions may be than the other
    /// before the cage counts as covering more of one rectangle than of another.
    /// See <see cref="EnclosesSeveralRectanglesEqually" />.
    /// </summary>
    private const double CoveredFractionTolerance = 1E-9;

    /// <summary>
    /// The private constructor keeps the cases closed to the nested records, so the switch in
    /// Distribution covers every one of them.
    /// </summary>
    private TorsionLinkCage()
    {
    }

    /// <summary>
    /// How the torsion is dealt out between the sub-sections – the caller carries
    /// this <b>on</b> the result, never beside it.
    /// </summary>
    public TorqueDistribution Distribution => this switch
    {
        Closes(ClosedLink Link) => new TorqueDistribution.WholeOn(Link.SubSectionIndex),
        NoClosedLink => new TorqueDistribution.ByStiffness(),
        WiderThanEveryRectangleItCrosses => new TorqueDistribution.ByStiffnessCageRefused(
            new CageRefusal.WiderThanEveryRectangleItCrosses()),
        EnclosesSeveralRectanglesEqually => new TorqueDistribution.ByStiffnessCageRefused(
            new CageRefusal.EnclosesSeveralRectanglesEqually()),
    };

    /// <summary>The distribution to take for <paramref name="cage" /> on <paramref name="geometry" />.</summary>
    public static TorqueDistribution DistributionFor(LinkCageReading? cage, SectionTorsionGeometry geometry)
        => For(cage, geometry).Distribution;

    /// <summary>Classifies <paramref name="cage" /> as it sits in <paramref name="geometry" />.</summary>
    public static TorsionLinkCage For(LinkCageReading? cage, SectionTorsionGeometry geometry) => cage switch
    {
        LinkCageReading reading => Around(reading, geometry),
        null => new NoClosedLink(),
    };

    /// <summary>
    /// Who the link cage closes, when it really does close one of them.
    ///
    /// A cage that holds EVERY one of them – even sitting squarely round each of two
    /// equal rectangles, overlapping both exactly – is not one of them, and is never
    /// read as one: a torsion moment wholly on one rectangle where torsion may be
    /// taken by stiffness is not something the engine ever does.
    /// </summary>
    private static TorsionLinkCage Around(LinkCageReading cage, SectionTorsionGeometry geometry)
    {
        OuterLinkLeg reading = cage.OuterLeg;
        ImmutableArray<TorsionSubSectionGeometry> rectangles = geometry.SubSections;

        // With a single rectangle there is nothing to share out, so no position test is made: any
        // cage is taken on rectangle 0, wherever it sits.
        if (rectangles.Length == 1)
        {
            return new Closes(new ClosedLink(reading, SubSectionIndex: 0));
        }

        // Sorted most-covered first, so the first entry is the largest fraction. OrderByDescending
        // is stable, so equal fractions keep their index order.
        List<(int Index, double FractionCovered)> covered = HoldingBothVerticalLegs(cage, geometry);

        // The order of the arms matters. The equal-measure arm must come before the general one,
        // or a tie would go to whichever rectangle has the lower index. Only the top two fractions
        // are compared, because a third can be no larger than the second. For example, 0.5 and 0.5
        // differ by 0, which is within tolerance, so the cage is refused; 0.6 and 0.5 close on the
        // 0.6 rectangle.
        return covered switch
        {
            [] => new WiderThanEveryRectangleItCrosses(),

            // SEVERAL of them in equal measure – the torsion goes back with the
            // stiffness over the whole section, as when no link cage is read at all.
            [_, _, ..] when covered[0].FractionCovered - covered[1].FractionCovered <= CoveredFractionTolerance =>
                new EnclosesSeveralRectanglesEqually(),

            // Every other cage that holds a rectangle's two vertical legs. Of the
            // rectangles it holds, it takes the torsion on the one it covers the
            // most of.
            [var first, ..] => new Closes(new ClosedLink(reading, first.Index)),
        };
    }

    /// <summary>
    /// The rectangles the cage's two vertical legs hold, with the fraction of each
    /// one the cage sits over – most-covered first.
    /// </summary>
    private static List<(int Index, double FractionCovered)> HoldingBothVerticalLegs(
        LinkCageReading cage, SectionTorsionGeometry geometry) =>
        Enumerable.Range(0, geometry.SubSections.Length)
            .Select(i => (Index: i, Rectangle: geometry.SubSections[i].Rectangle))
            .Where(sub => HoldsBothVerticalLegs(sub.Rectangle, cage))
            .Select(sub => (sub.Index, FractionCovered: FractionCovered(sub.Rectangle, cage)))
            .OrderByDescending(sub => sub.FractionCovered)
            .ToList();

    /// <summary>
    /// Whether the cage's two vertical legs both lie within <paramref name="rectangle" />'s
    /// width, with the cage overlapping its height.
    /// </summary>
    private static bool HoldsBothVerticalLegs(
        TorsionSubSection rectangle, LinkCageReading cage) =>
        cage.Left >= rectangle.MinX.Millimeters - ToleranceMm &&
        cage.Left + cage.Width <= rectangle.MaxX.Millimeters + ToleranceMm &&
        cage.Bottom < rectangle.MaxY.Millimeters &&
        cage.Bottom + cage.Height > rectangle.MinY.Millimeters;

    /// <summary>
    /// The fraction of <paramref name="rectangle" /> the cage sits over: its width
    /// over the rectangle's, times the share of the rectangle's height it overlaps.
    /// </summary>
    private static double FractionCovered(
        TorsionSubSection rectangle, LinkCageReading cage)
    {
        // HoldsBothVerticalLegs requires a strict overlap on height, so this is always positive
        // here. Clipping to the rectangle's top and bottom keeps the height share at most 1.
        double overlap = Math.Min(cage.Bottom + cage.Height, rectangle.MaxY.Millimeters) -
                         Math.Max(cage.Bottom, rectangle.MinY.Millimeters);

        // For example, a 200 mm wide cage in a 300 mm rectangle, overlapping 400 of its 500 mm
        // height, gives 200/300 × 400/500 ≈ 0.533. The width share can exceed 1 only by
        // ToleranceMm, because the legs must lie within the width.
        return cage.Width / rectangle.Width.Millimeters * overlap / rectangle.Height.Millimeters;
    }

    /// <summary>
    /// Torsion with no link cage is taken by <b>stiffness</b> over the WHOLE section –
    /// EC2 Eq. 6.31, which is what EC2 says to do when no adequate link is provided.
    /// </summary>
    public sealed record NoClosedLink : TorsionLinkCage;

    /// <summary>
    /// The link cage closes one of the rectangles, and the torsion is taken ALL
    /// on that rectangle (EC2 §6.3.2(1)).
    /// </summary>
    public sealed record Closes(ClosedLink Link) : TorsionLinkCage;

    /// <summary>
    /// No rectangle is wide enough to hold the cage's two vertical legs: its left and
    /// right legs each sit inside a DIFFERENT rectangle.
    /// </summary>
    /// <remarks>
    /// See <see cref="CageRefusal.WiderThanEveryRectangleItCrosses" />: these are not
    /// the transverse rectangles 6.4.4.2(1) Figure 6.28(b) describes, whose two
    /// vertical legs lie in a web and its flange.
    /// </remarks>
    public sealed record WiderThanEveryRectangleItCrosses : TorsionLinkCage;

    /// <summary>
    /// The cage holds the two vertical legs of SEVERAL rectangles, in equal measure:
    /// it projects no further over one of them than over another, so neither is the
    /// one it is taken on, and there is no <i>larger</i> coverage to take it on.
    /// </summary>
    /// <remarks>
    /// See <see cref="CageRefusal.EnclosesSeveralRectanglesEqually" />.
    /// </remarks>
    public sealed record EnclosesSeveralRectanglesEqually : TorsionLinkCage;
}
