using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Writes a drawn section as the chromosome whose decode is that section — the starting point of
/// the design search.
/// </summary>
public static class SectionGenomeEncoder
{
    /// <summary>The first cover floor: nothing beyond the cover the code asks for.</summary>
    private const double NoCoverFloor_mm = 0.0;

    /// <summary>
    /// Tolerance for comparing lengths in millimetres; absorbs float round trips.
    /// </summary>
    private const double CoverTolerance_mm = 1e-6;

    /// <summary>
    /// The search space a drawn section is written into, or null when the shape has no search
    /// axes under these restrictions.
    /// </summary>
    public static SectionSearchSpace? TryEncode (GeometryState geometry, ReinforcementState reinforcement, StirrupState stirrups, DesignRestrictions restrictions, SectionDecodeContext context)
    {
        if (AxesFor(geometry, restrictions) is not { } wholeAxes)
            return null;
        return Build(geometry, reinforcement, stirrups, restrictions, context, wholeAxes);
    }

    /// <summary>
    /// The search space the drawn section is written into, inside the envelope its shape allows.
    /// </summary>
    /// <exception cref="NotSupportedException">A shape with no axes: the search would have nothing to move.</exception>
    public static SectionSearchSpace Encode (GeometryState geometry, ReinforcementState reinforcement, StirrupState stirrups, DesignRestrictions restrictions, SectionDecodeContext context)
    {
        return TryEncode(geometry, reinforcement, stirrups, restrictions, context)
            ?? throw new NotSupportedException(
                $"A {geometry.SectionType} under these restrictions has no search space to encode.");
    }

    /// <summary>
    /// Steps run in a fixed order. The link diameter comes first because the cover floors and the
    /// seed cover depend on it. The bias is chosen before the final seed, and the bounds are pinned
    /// only once the seed has been decoded.
    /// </summary>
    private static SectionSearchSpace Build (GeometryState geometry, ReinforcementState reinforcement, StirrupState stirrups, DesignRestrictions restrictions, SectionDecodeContext context, ImmutableArray<GeometryAxisDomain> axes)
    {
        var linkDiameter = SeedLinkDiameter(stirrups, context.MemberType);
        var coverFloors = CoverFloors(geometry, reinforcement, linkDiameter, context);
        // Cover floors are ascending and hold one or two entries, so this index is 0 or 1 and
        // always points at the thickest floor.
        var seedCover = coverFloors.Length - 1;
        // The cover the link asks for, never under the thickest cover floor.
        var cover_mm = Math.Max(context.Cover.ForStirrup(LinkGeneScale.Diameter_mm(linkDiameter) ?? LinkGeneScale.SmallestLink_mm), coverFloors[seedCover]);
        var snapped = GeometryFor(geometry, axes);
        // Bar runs are laid out on the snapped section, because that is the section the genome
        // decodes to. Drawn steel areas are still measured on the drawn geometry.
        var snappedGeometry = SectionGenomeBounds.Geometry(axes, snapped);
        // The run the bias is chosen on: the ring for a circle, the bottom row under its corner
        // floor for every other shape.
        var (rungs, floor) = snapped.Match<(BarRun, EdgeFloor)>(
            _ => (SectionBarRuns.Bottom(snappedGeometry, cover_mm), EdgeFloor.Corners(linkDiameter)),
            _ => (SectionBarRuns.Ring((CircularGeometryState) snappedGeometry, cover_mm), EdgeFloor.None),
            _ => (SectionBarRuns.Bottom(snappedGeometry, cover_mm), EdgeFloor.Corners(linkDiameter)),
            _ => (SectionBarRuns.Bottom(snappedGeometry, cover_mm), EdgeFloor.Corners(linkDiameter)),
            _ => (SectionBarRuns.Bottom(snappedGeometry, cover_mm), EdgeFloor.Corners(linkDiameter)),
            _ => (SectionBarRuns.Bottom(snappedGeometry, cover_mm), EdgeFloor.Corners(linkDiameter)));

        // The seed for a bias, on the thickest cover floor: ring steel for a circle, edge steel otherwise.
        SectionGenome EdgeSeeded (int seedBias) =>
            EdgeSeed(geometry, snappedGeometry, cover_mm, reinforcement, snapped, seedBias, linkDiameter, stirrups) with { Cover = seedCover };
        // The branch order follows the Match above, with the circle second in both.
        SectionGenome SeedGenome (int seedBias) => snapped.Match(
            _ => EdgeSeeded(seedBias),
            _ => RingSeed((CircularGeometryState) snappedGeometry, cover_mm, reinforcement, snapped, seedBias, linkDiameter, stirrups) with { Cover = seedCover },
            _ => EdgeSeeded(seedBias),
            _ => EdgeSeeded(seedBias),
            _ => EdgeSeeded(seedBias),
            _ => EdgeSeeded(seedBias));

        // The bias is chosen using the bottom rung seeded at bias 0, and the genome is then seeded
        // again at the chosen bias, so every rung is recomputed under it.
        var bias = Bias(rungs, floor, SeedGenome(0).BottomRungAboveTheFloor, reinforcement);
        var seed = SeedGenome(bias);
        // These bounds have no seed, so no gene is pinned yet and decoding the seed is not held
        // back by a restriction.
        var bounds = new SectionGenomeBounds(geometry.Shape, axes, coverFloors, Bounds(geometry.Shape, axes, coverFloors, restrictions, context.MemberType, seed: null));
        // The legs are written once the seed has been decoded, because how many the floor already
        // gives depends on the decoded section.
        var drawn = SectionGenomeDecoder.Decode(seed with { LinkLegs = LegsAboveTheFloor(stirrups, SectionGenomeDecoder.Decode(seed, bounds, context), context) }, bounds, context).Genome;
        // The final bounds pin every held gene to the value in the decoded genome, not the raw
        // seed, so the search starts exactly on a pinned point.
        return new SectionSearchSpace(drawn, new SectionGenomeBounds(geometry.Shape, axes, coverFloors, Bounds(geometry.Shape, axes, coverFloors, restrictions, context.MemberType, drawn)));
    }

    /// <summary>
    /// A circle has one ring and no top or side rows. All the drawn area is set against the ring,
    /// and the caller overwrites Cover.
    /// </summary>
    private static SectionGenome RingSeed (CircularGeometryState geometry, double cover_mm, ReinforcementState reinforcement, GeometryGenes snapped, int bias, int linkDiameter, StirrupState stirrups)
    {
        var drawnArea = reinforcement.Bars.Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter));
        var ring = SectionBarRuns.Ring(geometry, cover_mm);
        return new SectionGenome
        {
            Geometry = snapped,
            BottomRungAboveTheFloor = SeedRung(ring, drawnArea, bias, EdgeFloor.None), // No edge gene to carry a corner floor, on any arrangement.
            TopRungAboveTheFloor = 0,
            SideRung = 0,
            Bias = bias,
            LinkDiameter = linkDiameter,
            LinkLegs = 0,
            LinkSpacing = LinkGeneScale.Nearest(LinkGeneScale.Spacings_mm, stirrups.Spacing),
            Cover = 0,
        };
    }

    /// <summary>
    /// The leg gene is left at 0 here. Cover is also overwritten by the caller with the thickest
    /// floor's index.
    /// </summary>
    private static SectionGenome EdgeSeed (GeometryState geometry, GeometryState snappedGeometry, double cover_mm, ReinforcementState reinforcement, GeometryGenes snapped, int bias, int linkDiameter, StirrupState stirrups)
    {
        var (bottomArea, topArea, middleArea) = DrawnSteel(geometry, reinforcement);
        var bottomRun = SectionBarRuns.Bottom(snappedGeometry, cover_mm);
        var topRun = SectionBarRuns.Top(snappedGeometry, cover_mm);
        var floor = EdgeFloor.Corners(linkDiameter);
        // Both rows share the bias and the corner floor, so the side run below is measured against
        // the same detail the genome will decode.
        var bottomRung = SeedRung(bottomRun, bottomArea, bias, floor);
        var topRung = SeedRung(topRun, topArea, bias, floor);
        // The side rows sit between the bars of the bottom and top rows, falling back to the cover
        // line where a row has no bars.
        var sideRun = SectionBarRuns.Sides(snappedGeometry, cover_mm, InnerFace(floor.Detail(bottomRun, bottomRung, bias), cover_mm, lowest: false), InnerFace(floor.Detail(topRun, topRung, bias), snappedGeometry.OverallHeight - cover_mm, lowest: true));
        return new SectionGenome
        {
            Geometry = snapped,
            BottomRungAboveTheFloor = bottomRung,
            TopRungAboveTheFloor = topRung,
            SideRung = SeedRung(sideRun, middleArea, bias, EdgeFloor.None),
            Bias = bias,
            LinkDiameter = linkDiameter,
            LinkLegs = 0, // Written once the seed has been decoded.
            LinkSpacing = LinkGeneScale.Nearest(LinkGeneScale.Spacings_mm, stirrups.Spacing),
            Cover = 0,
        };
    }

    /// <summary>
    /// The ascending cover floors to seed and search across: none, and — when every drawn bar sits
    /// clear of the concrete faces by more than the cover the code asks for — the drawn clearance.
    /// </summary>
    private static ImmutableArray<double> CoverFloors (GeometryState geometry, ReinforcementState reinforcement, int linkDiameter, SectionDecodeContext context)
    {
        // No steel, or no concrete surface to measure against: nothing to floor.
        if (reinforcement.Bars.Count == 0 || SectionConcreteSurface.For(geometry) is not { } surface)
            return new[] { 0.0 }.ToImmutableArray();

        // The least clearance any drawn bar keeps from the concrete faces.
        var smallestBar = reinforcement.Bars.Min(b => surface.Clearance_mm(b.X, b.Y, b.Diameter));
        // Without a link there is no link cover.
        var linkCover = LinkGeneScale.Diameter_mm(linkDiameter) is { } link ? context.Cover.ForStirrup(link) : 0.0;
        // This is the cover the code asks for: the larger of the outermost-bar cover and the link
        // cover.
        var drawn = Math.Max(context.Cover.ForOutermostBar(reinforcement.Bars.Max(b => b.Diameter)), linkCover);

        // The drawn clearance becomes a second floor only if it beats the required cover by more
        // than the tolerance. For example, with 45 mm drawn and 35 mm required, the floors are {0,
        // 45}.
        return (smallestBar > drawn + CoverTolerance_mm
            ? new[] { NoCoverFloor_mm, smallestBar }
            : new[] { NoCoverFloor_mm }).ToImmutableArray();
    }

    /// <summary>
    /// The axes the engine searches over, in the order the genome stores its dimensions, or null
    /// when the shape has none.
    /// </summary>
    private static ImmutableArray<GeometryAxisDomain>? AxesFor (GeometryState geometry, DesignRestrictions restrictions)
    {
        // Each domain is shaped by its restriction around the drawn value, so a held axis is
        // settled here, not in Bounds.
        GeometryAxisDomain Wide (string axis, double current) => GeometryAxisDomain.From(axis, restrictions.SectionWidth, current);
        GeometryAxisDomain Deep (string axis, double current) => GeometryAxisDomain.From(axis, restrictions.SectionHeight, current);
        // A flanged section: the flange width never narrower than the web, the flange thickness and
        // web width held, and the web depth read off the overall height.
        ImmutableArray<GeometryAxisDomain> Flanged (double flangeWidth, double flangeThickness, double webWidth, double webDepth) =>
        [
            Wide("b_f", flangeWidth).Where(b => b >= webWidth),
            GeometryAxisDomain.Of("h_f", [flangeThickness]),
            GeometryAxisDomain.Of("b_w", [webWidth]),
            Deep("h_w", flangeThickness + webDepth).Shifted("h_w", -flangeThickness).Where(d => d > 0),
        ];

        // The branches run in this order: rectangle, circle, T, inverted T, slab strip, I-girder,
        // hollow core, custom. The axis order in each branch is the order GeometryFor indexes by.
        return geometry.Match<ImmutableArray<GeometryAxisDomain>?>(
            g => ImmutableArray.Create(Wide("b", g.Width), Deep("h", g.Height)),
            g => ImmutableArray.Create(Wide("d", g.Diameter)),
            g => Flanged(g.FlangeWidth, g.FlangeThickness, g.WebWidth, g.WebDepth),
            g => Flanged(g.FlangeWidth, g.FlangeThickness, g.WebWidth, g.WebDepth),
            g => restrictions.SectionWidth is GeometryAxisRestriction.Searched
                ? null // A slab strip has no width axis to search.
                : ImmutableArray.Create(Deep("h", g.Height)),
            g => ImmutableArray.Create(GirderTypes(g, restrictions)),
            // A hollow core and a custom outline have no axes a search could move.
            _ => null,
            _ => null);
    }

    /// <summary>
    /// The girder types whose overall width and height each fit their restriction: inside a
    /// searched range, or equal to the drawn girder's where the axis is held.
    /// </summary>
    private static GeometryAxisDomain GirderTypes (IGirderGeometryState current, DesignRestrictions restrictions)
    {
        // A held axis accepts only a girder equal to the drawn one within the length tolerance. A
        // searched axis accepts any girder inside its inclusive range.
        bool Fits (GeometryAxisRestriction restriction, double value, double drawn) => restriction.Match(
            () => Math.Abs(value - drawn) < CoverTolerance_mm,
            s => value >= s.Min_mm && value <= s.Max_mm);

        // Girder types 1 to 6 are tried, and each is kept only if both overall dimensions fit.
        var fitting = Enumerable.Range(1, 6)
            .Select(IGirderGeometryState.Create)
            .Where(g => Fits(restrictions.SectionWidth, g.OverallWidth, current.OverallWidth)
                && Fits(restrictions.SectionHeight, g.OverallHeight, current.OverallHeight));
        return GeometryAxisDomain.Of("girder type", fitting.Select(g => (double) g.GirderType));
    }

    /// <summary>
    /// The drawn dimensions, each snapped to the nearest value its axis offers. A hollow core or a
    /// custom outline has no genome.
    /// </summary>
    private static GeometryGenes GeometryFor (GeometryState geometry, ImmutableArray<GeometryAxisDomain> axes) => geometry.Match<GeometryGenes>(
        g => new GeometryGenes.Rectangle(axes[0].Nearest(g.Width), axes[1].Nearest(g.Height)),
        g => new GeometryGenes.Circle(axes[0].Nearest(g.Diameter)),
        g => new GeometryGenes.TSection(axes[0].Nearest(g.FlangeWidth), axes[1].Nearest(g.FlangeThickness), axes[2].Nearest(g.WebWidth), axes[3].Nearest(g.WebDepth)),
        g => new GeometryGenes.InvertedT(axes[0].Nearest(g.FlangeWidth), axes[1].Nearest(g.FlangeThickness), axes[2].Nearest(g.WebWidth), axes[3].Nearest(g.WebDepth)),
        g => new GeometryGenes.SlabStrip(axes[0].Nearest(g.Height)),
        g => new GeometryGenes.IGirder(axes[0].Nearest(g.GirderType)),
        Unsupported<HollowCoreGeometryState, GeometryGenes>,
        Unsupported<CustomOutlineGeometryState, GeometryGenes>);

    /// <summary>
    /// The drawn bar area split into bottom, top and middle rows: a bar within one band of the
    /// lowest bar belongs to the bottom, within one band of the highest to the top, and the rest to
    /// the middle. Bars that all lie within one band are split at mid-height.
    /// </summary>
    private static (double Bottom, double Top, double Middle) DrawnSteel (GeometryState geometry, ReinforcementState reinforcement)
    {
        var bars = reinforcement.Bars;
        // Returning early also keeps the Min and Max calls below off an empty bar list.
        if (bars.Count == 0)
            return (0.0, 0.0, 0.0);

        // The band one row of bars occupies: the least centre spacing of the largest bar.
        var band = ReinforcementLayoutGenerator.MinCentreSpacing(bars.Max(b => b.Diameter));
        var lowest = bars.Min(b => b.Y);
        var depth = bars.Max(b => b.Y);
        // Bars spread no more than one band apart count as a single row. For example, with a 50 mm
        // band and bars at 40 and 80, the spread is 40, so they are split at mid-height instead.
        var oneRow = depth - lowest <= band;

        var totalArea = geometry.OverallHeight / 2; // Mid-height of the section.
        var bottomArea = 0.0;
        var topArea = 0.0;
        var middleArea = 0.0;
        // A bar within one band of both the lowest and the highest bar goes to whichever is
        // nearer. On a tie it goes to the bottom.
        foreach (var b in bars)
        {
            var area = ReinforcementBarCatalog.BarAreaMm2(b.Diameter);
            var offLowest = b.Y - lowest;
            var offDepth = depth - b.Y;
            if (oneRow)
            {
                if (b.Y < totalArea)
                    bottomArea += area;
                else
                    topArea += area;
            }
            else if (offLowest <= band && offLowest <= offDepth)
                bottomArea += area;
            else if (offDepth <= band)
                topArea += area;
            else
                middleArea += area;
        }

        return (bottomArea, topArea, middleArea);
    }

    /// <summary>
    /// The lowest rung above the floor whose detailed steel on the run holds the drawn area, or the
    /// highest the ladder allows; a clamped detail stops the climb.
    /// </summary>
    private static int SeedRung (BarRun run, double drawn_mm2, int bias, EdgeFloor floor)
    {
        // The gene counts rungs above the floor, so the floor's rung is subtracted, never going
        // below 0. For example, if the ladder says rung 5 and the floor is rung 2, the climb
        // starts at 3.
        var rung = Math.Max(0, SteelAreaLadder.RungSatisfiedBy(drawn_mm2) - floor.Rung);
        // The climb stops at the ladder's top. The ladder rung alone may not hold the drawn area
        // once detailed on the run.
        while (floor.Rung + rung < SteelAreaLadder.HighestRung)
        {
            var steel = floor.Detail(run, rung, bias);
            // A clamped detail will not grow with more rungs, so climbing further would not add
            // steel. The 1e-9 absorbs float error in the area sum.
            if (steel.IsClamped || steel.Area_mm2 >= drawn_mm2 - 1e-9)
                break;
            rung++;
        }
        return rung;
    }

    /// <summary>
    /// The height of a detailed row's innermost bars — the lowest when <paramref name="lowest" /> is
    /// set, the highest otherwise — or the fallback when the row has no bars.
    /// </summary>
    private static double InnerFace (EdgeSteel steel, double fallback_mm, bool lowest) => steel.Bars.IsEmpty
        ? fallback_mm
        : lowest ? steel.Bars.Min(b => b.Y) : steel.Bars.Max(b => b.Y);

    /// <summary>
    /// The bias, 0 or 1, whose detailed bar diameter on the run comes closest to the largest bar
    /// drawn in the bottom band; on a tie the lower bias wins.
    /// </summary>
    private static int Bias (BarRun run, EdgeFloor floor, int bottomGene, ReinforcementState reinforcement)
    {
        // Returning early also keeps the Max calls below off an empty bar list.
        if (reinforcement.Bars.Count == 0)
            return 0;

        var lowest = reinforcement.Bars.Min(b => b.Y);
        var band = ReinforcementLayoutGenerator.MinCentreSpacing(reinforcement.Bars.Max(b => b.Diameter));
        // The largest bar drawn in the bottom band.
        var drawnDiameter = reinforcement.Bars.Where(b => b.Y - lowest <= band).Max(b => b.Diameter);
        var bias = 0;
        var bestGap = double.PositiveInfinity;
        for (var candidate = 0; candidate <= 1; candidate++)
        {
            // A bias whose detail places no bars is skipped. If both are skipped, the bias stays
            // 0.
            if (floor.Detail(run, bottomGene, candidate).Diameter_mm is not { } diameter)
                continue;
            var gap = Math.Abs(diameter - drawnDiameter);
            // Using >= keeps the earlier, lower bias on an equal gap.
            if (gap >= bestGap)
                continue;
            bias = candidate;
            bestGap = gap;
        }

        return bias;
    }

    private static ImmutableArray<GeneBound> Bounds (SectionShape shape, ImmutableArray<GeometryAxisDomain> axes, ImmutableArray<double> coverFloors, DesignRestrictions restrictions, MemberType memberType, SectionGenome? seed)
    {
        // A gene whose axis is not free is pinned where the seed sits; before there is a seed it
        // spans its whole range.
        GeneBound Bound (string name, bool searched, int lower, int upper, Func<SectionGenome, int> pin) =>
            !searched && seed is not null ? new GeneBound(name, pin(seed), pin(seed)) : new GeneBound(name, lower, upper);
        GeneBound Rung (string name, bool searched, int upper, Func<SectionGenome, int> pin) => Bound(name, searched,
            0, upper, pin);
        GeneBound NoEdge (string name) => new(name, 0, 0);
        GeneBound Pinned (string name, int value) => new(name, value, value);

        var steelFree = restrictions.LongitudinalBars is AxisRestriction.Free;
        var stirrupsFree = restrictions.Stirrups is AxisRestriction.Free;
        var slab = shape is SectionShape.SlabStrip;
        var cage = MemberTypeCapabilities.HostsStirrupCage(memberType);

        // Without a stirrup cage the link genes are pinned at 0; a member that owes shear
        // reinforcement never drops below the first link.
        var linkFloor = MemberTypeCapabilities.OwesMinimumShearReinforcement(memberType) ? 1 : 0;

        // Genes are added in genome order: the axes, A_bot, A_top, A_side, bias, ø_link, legs, s,
        // cover. The decoder reads them by this position.
        var genes = new List<GeneBound>();
        // Axis genes are never pinned here. Their range is the axis itself, already shaped by the
        // restrictions.
        genes.AddRange(axes.Select(a => new GeneBound(a.Axis, 0, a.Upper)));
        genes.Add(Rung("A_bot", steelFree, SteelAreaLadder.HighestRung, g => g.BottomRungAboveTheFloor));
        // A slab strip has no top or side row, so those genes stay at 0.
        genes.Add(slab ? NoEdge("A_top") : Rung("A_top", steelFree, SteelAreaLadder.HighestRung, g => g.TopRungAboveTheFloor));
        genes.Add(slab ? NoEdge("A_side") : Rung("A_side", steelFree, SteelAreaLadder.HighestRung, g => g.SideRung));
        genes.Add(Rung("bias", steelFree, 1, g => g.Bias));
        genes.Add(cage ? Bound("ø_link", stirrupsFree, linkFloor, LinkGeneScale.LastLinkGene, g => g.LinkDiameter) : Pinned("ø_link", 0));
        // The upper bound of 2 matches the clamp in LegsAboveTheFloor.
        genes.Add(cage ? Rung("legs", stirrupsFree, 2, g => g.LinkLegs) : Pinned("legs", 0));
        genes.Add(cage ? Rung("s", stirrupsFree, LinkGeneScale.Spacings_mm.Length - 1, g => g.LinkSpacing) : Pinned("s", 0));
        // Cover moves with the longitudinal bars. Its range indexes the one or two cover floors.
        genes.Add(Rung("cover", steelFree, coverFloors.Length - 1, g => g.Cover));
        return genes.ToImmutableArray();
    }

    /// <summary>
    /// The link gene the seed writes: the catalogue entry nearest the drawn link where the member
    /// hosts a stirrup cage and either has links drawn or owes shear reinforcement, otherwise 0.
    /// </summary>
    private static int SeedLinkDiameter (StirrupState stirrups, MemberType memberType)
    {
        // Gene 0 means no link. A member that owes shear reinforcement gets a link even if none is
        // drawn.
        if (!MemberTypeCapabilities.HostsStirrupCage(memberType) || (!stirrups.IsEnabled && !MemberTypeCapabilities.OwesMinimumShearReinforcement(memberType)))
            return 0;
        // The drawn diameter is used even when stirrups are disabled but shear reinforcement is
        // owed.
        return LinkGeneScale.NearestLink(stirrups.Diameter);
    }

    /// <summary>
    /// The legs the seed's link gene encodes: how many more legs the drawn stirrups have than the
    /// section decoded at the floor, between 0 and 2; none where that section has no stirrups.
    /// </summary>
    private static int LegsAboveTheFloor (StirrupState stirrups, DecodedSection atTheFloor, SectionDecodeContext context) =>
        atTheFloor.Stirrups.IsEnabled
            ? Math.Clamp(LinkLegFloor.EnteredLegs(atTheFloor.Geometry, stirrups) - LinkLegFloor.EnteredLegs(atTheFloor.Geometry, atTheFloor.Stirrups), 0, 2)
            : 0;

    private static TResult Unsupported<TGeometry, TResult> (TGeometry geometry) where TGeometry : GeometryState
        => SectionBarRuns.Unsupported<TGeometry, TResult>(geometry);
}
