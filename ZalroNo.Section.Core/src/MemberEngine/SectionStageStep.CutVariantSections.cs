/*
 * Models a pretensioned member's cut variant through its stages, and rebuilds a cast topping for
 * checks and composite sections. VariantTopping gives its concrete pieces a material aged to a
 * stage's properties. MemberReducedTendonArea passes the slab-alone section through and rebuilds
 * topping pieces on top of it for the composite case. CutVariant gathers the build, materials,
 * tendon levels, cut plan and stage chain, and maps each stage to a prestressed section and a
 * stage context. Per-level tendon data sits in parallel arrays reached through an id-to-position
 * map.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Member;
using NetTopologySuite.Geometries;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    /// <summary>
    /// Inputs serves twice: ForChecks reads its design code for ageing, and MemberReducedTendonArea
    /// rebuilds the composite plate from it.
    /// </summary>
    private sealed record VariantTopping(
        LaterConcrete Concrete,
        StructuralToppingState State,
        ImmutableArray<CPGeom> Pieces,
        ImmutableArray<ImmutableArray<SectionPoint>> Loops,
        ImmutableArray<FrameBar> Mesh,
        SectionBuildInputs Inputs,
        bool LinksCrossTheInterface)
    {
        /// <summary>
        /// Builds one aged concrete for the stage, then swaps it into every concrete piece;
        /// shrinkage is reported as not computable, since the member stage state carries it.
        /// </summary>
        public SectionTopping.Cast ForChecks(StageConcrete atStage, bool useMatureResistance)
        {
            // The stage strength, tensile strength and modulus values are read as megapascals, so
            // they must already be in MPa.
            var aged = PrestressConcreteAgeing.MaterialOfTheAge(
                Inputs, Inputs.DesignCode.CreateDesignCode(),
                Pressure.FromMegapascals(atStage.Strength.Value),
                Pressure.FromMegapascals(atStage.TensileStrength.Value),
                Pressure.FromMegapascals(atStage.Modulus.Value));

            CPGeom Resisting(CPGeom piece)
            {
                // Pieces of any other material, such as steel, keep their own material unchanged.
                if (piece.Material is not Concrete original) return piece;

                // With mature resistance, the stiffness and strengths follow the stage age, but
                // the ultimate stress-strain profile stays that of the piece's own concrete.
                var stiffness = useMatureResistance ? aged with
                {
                    UltimateStressStrainProfile = original.UltimateStressStrainProfile
                } : aged;

                return new CPGeom(piece.Polygon, stiffness);
            }

            // AsImmutableArray wraps the freshly built array without copying it; nothing else
            // holds that array.
            return new SectionTopping.Cast(
                ImmutableCollectionsMarshal.AsImmutableArray(Pieces.Select(Resisting).ToArray()),
                State,
                new ToppingShrinkage.NotComputable(MissingInputReason.ToppingCastingAge(
                    "Topping creep and shrinkage are carried by the member stage state.")))
            {
                // The flag is copied from the record, so checks see whether links cross the
                // topping interface.
                LinksCrossTheInterface = LinksCrossTheInterface
            };
        }
    }

    /// <summary>
    /// Slab-alone requests go straight to the wrapped source. Composite requests cast a rebuilt
    /// topping plate onto the slab-alone section for the same share.
    /// </summary>
    private sealed record MemberReducedTendonArea(
        IReducedTendonArea Slab, VariantTopping Topping, ConcreteBody Body) : IReducedTendonArea
    {
        public PrestressedSection SlabAlone(double share, CancellationToken ct) =>
            Slab.SlabAlone(share, ct);

        public PrestressedSection Composite(double share, CancellationToken ct)
        {
            var inputs = Topping.Inputs;
            // A new design code is created on each call, only to read its national annex for the
            // accidental partial factors.
            var partial = AccidentalPartialFactors.Of(inputs.DesignCode.CreateDesignCode().NationalAnnex);
            var plate = SectionGeometryBuilder.BuildMemberToppingPieces(inputs, Body, Topping.State, partial);

            // Only the composite section of the cast topped section is returned.
            return ToppedSection.Cast(Slab.SlabAlone(share, ct), plate).Composite;
        }
    }

    private sealed partial class CutVariant
    {
        /// <summary>
        /// levelY_m, levelArea_m2, levelStress_MPa and released are indexed by level position, and
        /// levelOf maps a tendon id to that position. An id missing from levelOf makes the lookups
        /// throw.
        /// </summary>
        public required SectionBuildResult build;
        public required SectionBuildInputs inputs;
        public required Material finalConcrete;
        public required Eurocode2DesignCode designCode;
        public required PrestressingSteelGrade grade;
        public required Dictionary<Guid, Pressure> sigmaP0;
        public required CancellationToken ct;
        public required ApplicationState state;
        public required double s;
        public required TransferBasis transferBasis;
        public required MemberDefinition member;
        public required ImmutableArray<double> levelY_m;
        public required ImmutableArray<double> levelArea_m2;
        public required ImmutableArray<double> levelStress_MPa;
        public required double transferAge_days;
        public required StepExpr heatCuringLoss;
        public required ImmutableArray<CalcValue<Pressure>> released;
        public required ImmutableDictionary<Guid, int> levelOf;
        /// <summary>
        /// The full variant's layers are the source of each cut layer's transmission lengths.
        /// </summary>
        public required CutVariant full;
        public required ImmutableArray<StrandLayer> layers;
        public required CutPlan plan;
        public required CutSection cut;
        public required SectionPrestress prestress;

        /// <summary>
        /// From 28 days on, the build's final section is reused when artifacts exist. Otherwise the
        /// final concrete is aged to the given age and a pretensioned section is assembled under
        /// prestress alone. For example, age 35 with artifacts returns FinalSection, and age 3
        /// assembles a new section. sigmaP0 must hold every tendon id the assembler asks for.
        /// </summary>
        public PrestressedSection SectionAt(double age_days)
        {
            if (age_days >= 28.0
                && build.Artifacts is { } a) return a.FinalSection;
            var (stage, _) = PrestressConcreteAgeing.MaterialAtAge(
                inputs, finalConcrete, designCode, age_days);
            return PrestressedSectionAssembler.PretensionedStage(
                inputs, stage, id => EC2PrestressingSteel.Create(grade, sigmaP0[id]),
                new PrestressStatedUnder.PrestressAlone(), ct);
        }

        /// <summary>
        /// The stage strength is taken at the stage's start age from the concrete grade, s and the
        /// transfer basis.
        /// </summary>
        public Expr Strength(Stage stage) => StageStrength.At(
            state.Concrete.Grade, s, transferBasis, member.StageChain[stage].StartAge_days).Expr;

        /// <summary>
        /// Only position i is read; the tendon uses the level's initial stress, half the member
        /// length, and no heat-curing expression.
        /// </summary>
        private TendonLayer TransferLayer(TendonLevel _, int i) => Tendon(
            grade, levelY_m[i], levelArea_m2[i], levelStress_MPa[i], member.Length_m / 2, null);

        /// <summary>
        /// The release stress comes from the relaxation class and the transfer age, minus the
        /// evaluated heat-curing loss (zero when there is none). For example, 1300 MPa at release
        /// with a 50 MPa loss gives 1250 MPa.
        /// </summary>
        private TendonLayer ReleasedLayer(TendonLevel _, int i) => Tendon(
            grade, levelY_m[i], levelArea_m2[i],
            SectionStageStep.AtRelease_MPa(grade, state.Prestressing.RelaxationClass, transferAge_days, levelStress_MPa[i])
            - (heatCuringLoss?.Evaluate() ?? 0.0),
            member.Length_m / 2, heatCuringLoss);

        // Each level's steel is at its own released stress.
        public CalcValue<Pressure> ReleasedStress(Guid id) => released[levelOf[id]];

        /// <summary>
        /// The area is in square metres, taken from the level that holds the tendon.
        /// </summary>
        public double NetArea(Guid id) => levelArea_m2[levelOf[id]];

        // The cut's layers keep their placements; only their transmission lengths are taken
        // from the full build's layer carrying the same strand.
        public StrandLayer WithCastTransmissionLengths(StrandLayer layer) => layer with
        {
            TransmissionLengths = full.Layers.Single(
                source => source.TendonIds.Contains(layer.TendonIds[0])).TransmissionLengths
        };

        /// <summary>
        /// Only SigmaPm0 is replaced in the losses, with the released stress of the tendon's level.
        /// </summary>
        public TendonLossReport WithReleasedStress(TendonLossReport tendon) => tendon with
        {
            Losses = tendon.Losses with { SigmaPm0 = released[levelOf[tendon.TendonId]] }
        };

        /// <summary>
        /// X is converted from millimetres to metres; y and area come from position i.
        /// </summary>
        public FrameStrand FrameStrand(TendonLevel level, int i) =>
            new(level.X_mm / 1000.0, levelY_m[i], levelArea_m2[i]);

        // Each level's transmission length is the lower end of its layer's range.
        public double TransmissionLength_m(TendonLevel level) =>
            layers.Single(layer => layer.TendonIds.Contains(level.Id)).TransmissionLengths.Lower.Value.Meters;

        /// <summary>
        /// The level's X is passed to the plan in millimetres.
        /// </summary>
        public double Across_m(TendonLevel level) => plan.AcrossOf(cut, level.X_mm);

        /// <summary>
        /// Transfer prefers the build's transfer section and otherwise ages to the transfer age.
        /// Both final stages use 28 days, so they reuse FinalSection when artifacts exist. A Stage
        /// value outside these arms throws a SwitchExpressionException.
        /// </summary>
        public PrestressedSection SectionOf(Stage stage) => stage switch
        {
            Stage.Transfer => build.Artifacts?.TransferSection ?? SectionAt(transferAge_days),
            Stage.Storage => SectionAt(member.StageChain[stage].StartAge_days),
            Stage.Transport => SectionAt(member.StageChain[stage].StartAge_days),
            Stage.Erection => SectionAt(member.StageChain[stage].StartAge_days),
            Stage.FinalShort => SectionAt(28.0),
            Stage.FinalLong => SectionAt(28.0)
        };

        /// <summary>
        /// Storage, transport and erection are transient at their start age with their strength.
        /// FinalShort is persistent at its start age, while FinalLong uses the age at which its
        /// stage ends.
        /// </summary>
        public StageContext ContextOf(Stage stage) => stage switch
        {
            Stage.Transfer => prestress.Transfer,
            Stage.Storage => new StageContext.Transient(member.StageChain[stage].StartAge_days, Strength(stage)),
            Stage.Transport => new StageContext.Transient(member.StageChain[stage].StartAge_days, Strength(stage)),
            Stage.Erection => new StageContext.Transient(member.StageChain[stage].StartAge_days, Strength(stage)),
            Stage.FinalShort => new StageContext.Persistent(member.StageChain[stage].StartAge_days),
            Stage.FinalLong => new StageContext.Persistent(member.StageChain.EndOf(stage).Age_days)
        };

        /// <summary>
        /// The shell comes first as the solid region, followed by one void region per hole.
        /// </summary>
        private static IEnumerable<ConcreteRegion> Regions(VoidedOutline outline) =>
            new ConcreteRegion[] { new ConcreteRegion.SolidPolygon(Vertices(outline.Polygon.Shell)) }
                .Concat(outline.Polygon.Holes.Select<LinearRing, ConcreteRegion>(
                    hole => new ConcreteRegion.VoidPolygon(Vertices(hole))));

        /// <summary>
        /// The centroid is in metres, the area in square metres and the modulus in megapascals.
        /// </summary>
        private static FrameBar Bar(RebarGeometry bar) =>
            new(bar.Centroid.X.Meters, bar.Centroid.Y.Meters, bar.Area.SquareMeters, bar.Material.ElasticModulus.Megapascals);

        private static RebarLayer LayerOf(FrameBar bar) => bar.Layer;

        /// <summary>
        /// Levels store millimetres and square millimetres, so the values are divided by 1000 and
        /// 1e6.
        /// </summary>
        private static double LevelYOf_m(TendonLevel level) => level.Y_mm / 1000.0;

        private static double LevelAreaOf_m2(TendonLevel level) => level.Area_mm2 / 1e6;

        private static double LevelStress_MPa(TendonLevel level) => level.InitialStress_MPa;

        /// <summary>
        /// Pairs a level's id with its position, the shape that an id-to-position map is built
        /// from.
        /// </summary>
        private static KeyValuePair<Guid, int> LevelIndex(TendonLevel level, int i) =>
            KeyValuePair.Create(level.Id, i);

        /// <summary>
        /// A circular void is rejected, because only polygon vertices can be returned.
        /// </summary>
        private static ImmutableArray<SectionPoint> RegionVertices(ConcreteRegion region) => region switch
        {
            ConcreteRegion.SolidPolygon solid => solid.Vertices,
            ConcreteRegion.VoidPolygon hollow => hollow.Vertices,
            ConcreteRegion.VoidCircle => throw new InvalidOperationException(
                "A member's profile reaches its stage step as polygons only.")
        };

        /// <summary>
        /// The coordinates go from millimetres to metres and the area from mm² to m²; the tendon id
        /// is dropped.
        /// </summary>
        private static FrameStrand PlacedStrand((double, double, double, Guid) placement) =>
            new(placement.Item1 / 1000.0, placement.Item2 / 1000.0, placement.Item3 / 1e6);

        private static Guid LevelId(TendonLevel level) => level.Id;

        /// <summary>
        /// The id is kept with the metre coordinates, and the area is dropped.
        /// </summary>
        private static (double, double, Guid) PlacedPoint((double, double, double, Guid) placement) =>
            (placement.Item1 / 1000.0, placement.Item2 / 1000.0, placement.Item4);
    }
}
