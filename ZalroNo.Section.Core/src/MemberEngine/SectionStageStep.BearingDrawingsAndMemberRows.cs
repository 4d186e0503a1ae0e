using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.Member;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// The member's bearing-length check at one end, its reaction per design case taken as the
    /// shear jump over the support.
    /// </summary>
    private DesignCheckResult Bearing(
        SectionInput<SectionStageState> input,
        CutVariant variant,
        SectionCheckInput run,
        Section.Member.Support support,
        BearingSupport bearing,
        string end,
        ImmutableArray<MemberDesignCase> cases,
        CancellationToken ct)
    {
        // The reaction is the absolute jump in shear across the support. For example, VJustLeft
        // -120 kN and VJustRight 80 kN give 200 kN. Actions are read by the same index as cases,
        // so the two must line up one to one. A repeated design case Id makes
        // ToImmutableDictionary throw.
        ImmutableDictionary<Guid, Force> reactions =
            cases.Select((designCase, i) => KeyValuePair.Create(designCase.Id,
                    Force.FromKilonewtons(Math.Abs(input.Actions[i].Forces.VJustRight_kN - input.Actions[i].Forces.VJustLeft_kN))))
                .ToImmutableDictionary();

        StageSupports position = input.Record.Supports;
        double provided = ProvidedBearing_m(support);

        // The span is the distance between the left and right support positions, separate from the
        // member's full length.
        BearingGeometry geometry = new(
            Length.FromMeters(variant.Width_m),
            Length.FromMeters(position.Right.X_m - position.Left.X_m),
            Length.FromMeters(_length_m),
            Expr.Var("a_prov", Length.FromMeters(provided), LengthUnit.Millimeter) with { Label = "provided bearing length" });

        return SectionCheckEngine.MemberBearingLength(run, RichResultsBuilder.ForMemberChecks(), bearing, end, reactions, geometry, ct);
    }

    /// <summary>
    /// The slab's strands, moved into the cut's frame, that the cut does not hold within a
    /// millimetre, in metres.
    /// </summary>
    private static ImmutableArray<FrameStrand> AbsentStrands(CutSection slab, CutSection cut)
    {
        List<(double X_mm, double Y_mm, double PArea_mm2, Guid Id)> present =
            [.. cut.State.Prestressing.Layout.ResolvePlacements(cut.Outline.Geometry.OverallWidth)];

        // Slab placements are moved into the cut's frame. For example, a slab strand at 700 mm
        // with cut shift 600 and slab shift 0 lands at 1300 mm.
        double shift_mm = cut.ShiftX_mm - slab.ShiftX_mm;
        return slab.State.Prestressing.Layout.ResolvePlacements(slab.Outline.Geometry.OverallWidth)
            .Select(placement => (X_mm: placement.X + shift_mm, Y_mm: placement.Y, PArea_mm2: placement.Area_mm2))
            .Where(placement => !present.Any(kept =>
                Math.Abs(kept.X_mm - placement.X_mm) < 1 && Math.Abs(kept.Y_mm - placement.Y_mm) < 1))
            .Select(placement => new FrameStrand(placement.X_mm / 1000.0, placement.Y_mm / 1000.0, placement.PArea_mm2 / 1e6))
            .ToArray().AsImmutableArray();
    }

    /// <summary>The slab's void loops in the cut's frame; none where the cut is the slab itself.</summary>
    private static ImmutableArray<ImmutableArray<SectionPoint>> SlabLoops(CutSection slab, CutSection cut)
    {
        // This is reference identity, not value equality, so only the slab object itself yields no
        // loops.
        if (ReferenceEquals(slab, cut))
        {
            return [];
        }

        // Hole coordinates are in metres and only X is shifted.
        double shift_m = (cut.ShiftX_mm - slab.ShiftX_mm) / 1000.0;
        return slab.Body.Outlines.SelectMany(outline => outline.Polygon.Holes)
            .Select(hole => hole.Coordinates.Select(
                    c => new SectionPoint(c.X + shift_m, c.Y)).ToArray().AsImmutableArray())
            .ToArray().AsImmutableArray();
    }

    private static PrestressedSection Restranded(
        CutVariant variant,
        PrestressedSection section,
        Func<Guid, SteelStrand> strandOf,
        PrestressStatedUnder statedUnder)
        => section.WithStrands(strand => strandOf(variant.TendonAt(strand)), statedUnder);

    /// <summary>
    /// The slab's section values at the stranded stage, with the composite section where the
    /// slab carries a topping.
    /// </summary>
    public SectionValues Values()
    {
        PrestressedSection girder = _slab.SectionIn[Stage.Transfer];
        return SectionValues.Of(girder, _slab.Topping is null ? null : ToppedSection.Cast(
            girder,
            _slab.Topping.Pieces).Composite);
    }

    public SectionDrawings Drawings() => new(_plan.Blocks,
        _variants.ToImmutableDictionary(pair => pair.Key, pair => DrawingOf(pair.Value.Section, _slab.Section)));

    /// <summary>
    /// One covering's drawing: the cut's concrete outline, its strands and its bars. Where a
    /// whole cut is narrower than the slab and both are voided outlines, the cut is drawn in the
    /// slab's frame, shifted by the difference of their offsets.
    /// </summary>
    private static SectionDrawing DrawingOf(CutSection cut, CutSection slab)
    {
        GeometryState geometry = cut.State.Geometry;
        // This is slab minus cut, the opposite sign to AbsentStrands, because here the cut is
        // moved into the slab's frame.
        double shift_mm = slab.ShiftX_mm - cut.ShiftX_mm;
        // The 0.5 mm margin keeps widths that differ only by rounding from counting as narrower.
        bool girderExposed = geometry.OverallWidth < slab.State.Geometry.OverallWidth - 0.5;
        bool carried = cut.Body is ConcreteBody.Whole && girderExposed
            && geometry is VoidedOutlineGeometryState && slab.State.Geometry is VoidedOutlineGeometryState;
        double visual = carried ? shift_mm : 0;

        ImmutableArray<StrandDisplayData> strands = cut.State.Prestressing.Layout.ResolvePlacements(geometry.OverallWidth)
            .Select(placement => new StrandDisplayData(placement.X + visual, placement.Y, placement.Area_mm2))
            .ToArray().AsImmutableArray();
        // The carried arm must stay ahead of the plain Whole arm, which would otherwise catch
        // every whole body.
        SectionDrawing drawing = cut.Body switch
        {
            ConcreteBody.Whole when carried && geometry is VoidedOutlineGeometryState voided
                => new SectionDrawing.Pieces(slab.State.Geometry, [Outline_mm(voided.Resolve(), shift_mm)], strands),
            ConcreteBody.Whole => new SectionDrawing.Whole(geometry, strands),
            ConcreteBody.Pieces pieces
                => new SectionDrawing.Pieces(geometry, pieces.Outlines.Select(outline => Outline_mm(outline, 0)).ToArray().AsImmutableArray(), strands)
        };
        // Bars take the same visual offset as the strands, so both stay aligned with the drawn
        // outline.
        return drawing with
        {
            Bars = SectionPreviewOf.Bars(cut.State.Reinforcement)
                .Select(bar => bar with { X = bar.X + visual }).ToArray().AsImmutableArray()
        };
    }

    private static SectionOutlineInput.Polygon Outline_mm(VoidedOutline outline, double offset_mm)
        => new(
            Ring_mm(outline.Polygon.Shell, offset_mm),
            [.. outline.Polygon.Holes.Select(hole => Ring_mm(hole, offset_mm))]);

    /// <summary>
    /// A ring's last coordinate repeats its first, so it is dropped. Coordinates go from metres to
    /// millimetres and then take the offset, so 0.6 m with a 300 mm offset gives 900 mm.
    /// </summary>
    private static IReadOnlyList<Point2D> Ring_mm(NetTopologySuite.Geometries.LineString ring, double offset_mm)
        => ring.Coordinates.Take(ring.Coordinates.Length - 1)
            .Select(c => new Point2D(c.X * 1000 + offset_mm, c.Y * 1000)).ToArray();

    /// <summary>The deflection limit rows for this member, read against the slab's template and the section height.</summary>
    public ImmutableArray<DesignCheckResult> Deflection(FinalDeflections deflections, DeflectionLimits limits)
        => MemberDeflectionLimit.Rows(deflections, limits, _slab.Template, Facts.Height_m);

    /// <summary>
    /// The checks that run once for the member over the slab and every other covering. The
    /// link spacing row is dropped where the links vary; with a topping every row is disclosed
    /// as a topped-slab reading.
    /// </summary>
    public ImmutableArray<DesignCheckResult> OncePerMember()
    {
        SectionCheckInput template = _slab.Template;
        // The slab's template always comes first. Other coverings are added only when they are not
        // the slab object itself.
        List<SectionCheckInput> alternatives =
        [
            _slab.Template,
            .. _variants.Values.Where(variant => !ReferenceEquals(variant, _slab)).Select(variant => variant.Template)
        ];
        // The link spacing row is removed only where the slab's links vary. Every other row is
        // kept.
        List<DesignCheckResult> oncePerMember = [
            .. SectionCheckEngine.RunOncePerMember(
                template, alternatives, RichResultsBuilder.ForMemberChecks())
                .Where(row => !_slab.LinksVary || row.CheckType != DesignCheckType.DetailingStirrups)];
        // Without a topping the rows pass through unchanged. With one, each row is disclosed as a
        // topped-slab reading.
        return Facts.Topping is null
            ? oncePerMember.ToArray().AsImmutableArray()
            : [.. oncePerMember.Select(ToppedSlabReading.Disclosed)];
    }

    /// <summary>
    /// One cut's cast topping: its concrete and steel pieces built on the cut's body, the
    /// later-cast concrete with its reference creep modulus, and the bars its layers hold.
    /// </summary>
    /// <param name="cut">The cut the topping is built on.</param>
    /// <param name="cast">The cast topping's thickness, materials and mesh.</param>
    private static VariantTopping ToppingOn(
        SectionBuildInputs inputs, CutSection cut, MemberTopping.Cast cast, Section.Member.MemberDefinition member)
    {
        // Thickness goes from metres to millimetres, and the casting age is the start age of the
        // topped stage.
        StructuralToppingState input = new()
        {
            Thickness_mm = cast.Thickness_m * 1000,
            Grade = cast.Concrete,
            CastingAge_days = member.StageChain[Stage.Erection].StartAge_days,
            Roughness = cast.Roughness,
            Mesh = cast.Mesh is { } mesh ? MeshState(mesh) : null
        };

        IReadOnlyList<CPGeom> pieces = SectionGeometryBuilder.BuildMemberToppingPieces(
            inputs, cut.Body, input, factors: null);
        CPGeom[] concrete = pieces.Where(piece => piece.Material is Concrete).ToArray();
        double modulus_MPa = inputs.DesignCode.CreateDesignCode().Version.SecantModulus(cast.Concrete)
            .Value.Megapascals;
        // The creep solve's reference modulus is 1.05 times the topping's secant modulus. For
        // example, 33000 MPa gives 34650 MPa.
        CalcExpr emc = new(
            Expr.Step(new SymbolDef("E", "c,t,ref", true), 1.05 * MaterialExprs.EcmLeaf(modulus_MPa, new OwningConcrete.Topping()),
                    "Reference modulus of the creep solve", UnitConversion.Megapascals)
                with
                {
                    EurocodeRef = "EC2 3.1.4(2)"
                },
            1);

        // Only pieces whose material is a bar become frame bars. Position and area are in metres,
        // the modulus in megapascals.
        ImmutableArray<FrameBar> bars = [.. pieces
            .Where(piece => piece.Material is SteelBar)
            .Select(bar => new FrameBar(
                bar.Centroid.X.Meters, bar.Centroid.Y.Meters,
                bar.Area.SquareMeters, bar.Material.ElasticModulus.Megapascals))];
        // The topping acts with the slab from final short on.
        LaterConcrete frame = new LaterConcrete(
            Stages.ChainOrdinal(Stage.FinalShort),
            [.. concrete.Select(
                    piece => new ConcreteRegion.SolidPolygon(Vertices(piece.Polygon.Shell)))],
            [.. bars.Select(bar => bar.Layer)],
            emc,
            Strips);

        return new VariantTopping(
            frame,
            input,
            pieces.ToArray().AsImmutableArray(),
            concrete.Select(piece => Vertices(piece.Polygon.Shell)).ToArray().AsImmutableArray(),
            bars,
            inputs,
            cast.LinksCrossTheInterface);
    }

    /// <summary>
    /// The bonded length of each of the variant's tendon levels at a position along the member;
    /// every level must have one.
    /// </summary>
    private ImmutableArray<double> BondedLengthsAt(CutVariant variant, double x_m)
        => variant.LevelIds.Select((id, i) =>
                _plan.BondedLength_m(x_m, variant.LevelAcross_m[i], id)
                ?? throw new InvalidOperationException(
                    "The section a block leaves holds only the strands the block does not cut."))
            .ToArray().AsImmutableArray();

    /// <summary>
    /// The bond builder for one stage's checked tendons: the strand stage restrands the section
    /// through the cut's tendons, and each level's stress is its checked tendon's.
    /// </summary>
    private SectionBondBuilder StageBondBuilder(
        CutVariant variant,
        PrestressedSection section,
        ImmutableDictionary<Guid, Pressure> stressPerLevel,
        PrestressStatedUnder statedUnder,
        ImmutableArray<TendonLayerState> checkedTendons,
        ImmutableArray<StrandLayer> layers)
    {
        // The restrand callback ignores its second argument and always restrands from the same
        // section and statement basis.
        StrandStage stage = new(
            section, stressPerLevel,
            (restrand, _) => Restranded(variant, section, restrand, statedUnder));
        // Stresses are read by the index of LevelIds, so checkedTendons must hold one entry per
        // level in the same order.
        ImmutableDictionary<Guid, CalcValue<Pressure>> stress =
            variant.LevelIds.Select((id, i) => KeyValuePair.Create(id, checkedTendons[i].Stress))
                .ToImmutableDictionary();
        return new SectionBondBuilder(layers, _grade, stage, stage, stress);
    }
}
