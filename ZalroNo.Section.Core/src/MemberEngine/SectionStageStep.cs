using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using ZalroNo.Section.Member;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Eurocode2Isolated = ZalroNo.Section.DesignCodes.Eurocode2.EC2Formulas;
using ZalroNo.Section.DesignCodes.Fire;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// One step of a member's stage chain: the slab's cut variants along the member, the concrete and the
/// topping at every loading stage, and the readings taken from a solved stage's checks.
/// </summary>
internal sealed partial class SectionStageStep : ISectionStep<SectionStageState>
{
    const int Strips = 200;

    readonly double _length_m;
    readonly double _transferAge_days;
    readonly PrestressingSteelGrade _grade;
    readonly RelaxationClass _relaxationClass;
    readonly StepExpr _heatCuringLoss;

    readonly CutPlan _plan;
    readonly ImmutableDictionary<CutCovering, CutVariant> _variants;
    readonly CutVariant _slab;

    /// <summary>
    /// Entries are dropped along with the state they are keyed on, so a peak section never outlives
    /// its state.
    /// </summary>
    readonly ConditionalWeakTable<SectionStageState, PrestressedSection> _peakSections = [];
    readonly ImmutableDictionary<CutCovering, ImmutableArray<DebondingBoundary>> _debondedVariants;
    readonly PerStage<StageConcrete> _concreteIn;
    readonly PerStage<StageConcrete> _toppingIn;
    readonly PerStage<double> _startAge_days;
    readonly FinalBearings _finalBearings;
    readonly PerStage<bool> _checkedAtUltimate;
    readonly PatternScreen _screen;
    readonly StepRows _rows;
    readonly FlangeStations _flangeStations;

    const double SettledAnchorage_m = 0.0005;
    const int AnchorageSettlingSteps = 8;
    const double UpperTransmissionFactor = 1.2;
    const double SamePlace_m = 1e-06;
    const double SamePlace_mm = 1d;
    const double SameWidth_mm = 0.5;
    const int KeptPanelEndStations = 512;

    SectionStageStep(
        SectionFacts facts,
        double length_m,
        double transferAge_days,
        PrestressingSteelGrade grade,
        RelaxationClass relaxationClass,
        StepExpr heatCuringLoss,
        CutPlan plan,
        ImmutableDictionary<CutCovering, CutVariant> variants,
        ImmutableDictionary<CutCovering, ImmutableArray<DebondingBoundary>> debondedVariants,
        PerStage<StageConcrete> concreteIn,
        PerStage<StageConcrete> toppingIn,
        PerStage<double> startAge_days,
        FinalBearings finalBearings,
        PerStage<bool> checkedAtUltimate,
        PatternScreen screen,
        StepRows rows)
    {
        Facts = facts;
        _length_m = length_m;
        _transferAge_days = transferAge_days;
        _grade = grade;
        _relaxationClass = relaxationClass;
        _heatCuringLoss = heatCuringLoss;
        _plan = plan;
        _variants = variants;
        // This throws if the plan's slab covering has no variant. Both this and Assemble rely on
        // it being one of the plan's sections.
        _slab = variants[plan.SlabCovering];
        _debondedVariants = debondedVariants;
        _concreteIn = concreteIn;
        _toppingIn = toppingIn;
        _startAge_days = startAge_days;
        _finalBearings = finalBearings;
        _checkedAtUltimate = checkedAtUltimate;
        _screen = screen;
        _rows = rows;
        // Rows without shared data get fresh flange stations that no other step sees.
        _flangeStations = rows.Shared?.FlangeStations ?? new FlangeStations();
    }

    public SectionFacts Facts { get; }

    public SectionCheckInput Template => _slab.Template;

    /// <summary>The compressive strength the chain holds at <paramref name="stage"/>, for the laboratory.</summary>
    internal CalcExpr StrengthAt(Stage stage) => _concreteIn[stage].Strength;

    /// <summary>The chain built from <paramref name="profile"/> and <paramref name="member"/>, screened for
    /// the patterns that can govern, with every strand detail checked. <paramref name="ct"/> stops it
    /// mid-build; a member whose build is refused throws, with the refusal's reasons as its message.</summary>
    public static SectionStageStep For(
        ApplicationState profile, MemberDefinition member, CancellationToken ct)
    {
        var build = Build(
            profile, member, new PatternScreen.ThatCanGovern(), new StrandDetailing.Checked(), ct);

        // Any other build outcome falls through this switch and throws.
        return build switch
        {
            SectionStepBuild.Built built => built.Step,
            SectionStepBuild.Refused refused => throw new InvalidOperationException(string.Join(" ", refused.Reasons))
        };
    }

    /// <summary>The chain built from <paramref name="profile"/> and <paramref name="member"/>,
    /// <em>screened</em> by <paramref name="screen"/>.</summary>
    /// <returns>
    /// The built chain, or the causes its plan was refused at — a topping with no time to harden, a
    /// refused cut plan, or a topping mesh that does not fit.
    /// </returns>
    internal static SectionStepBuild Build(
        ApplicationState profile,
        MemberDefinition member,
        PatternScreen screen,
        StrandDetailing strandDetailing,
        CancellationToken ct,
        StepRows? rows = null)
    {
        // Without rows given, every row is kept.
        rows ??= new StepRows.Every();

        var stageChain = member.StageChain;

        // A cast topping needs the final-use stage to start later than the stage it is placed in.
        // Equal start ages leave it no time to harden, so the build is refused before any cut plan
        // is made.
        if (member.Topping is MemberTopping.Cast
            && stageChain[Stage.FinalShort].StartAge_days == stageChain[Stage.Erection].StartAge_days)
        {
            return new SectionStepBuild.Refused(
            [
                MemberCopy.ToppingHasNoTimeToHarden(stageChain[Stage.Erection].StartAge_days),
            ]);
        }

        // Any other record type at the transfer stage stops the build here, because its basis is
        // needed for the prestress.
        var transfer = member.StageChain[Stage.Transfer] as StageRecord.AtTransfer
                       ?? throw new InvalidOperationException(
                           "The transfer stage always starts at transfer.");
        var transferBasis = transfer.Basis;

        // The member's own cement class wins when its creep and shrinkage come from its inputs.
        // Otherwise the profile's class is used, and it is written back into the state below.
        var slabCement = (member.CreepShrinkage as CreepShrinkageInput.FromInputs)?.CementClass
                         ?? profile.CreepShrinkage.CementClass;
        var s = Eurocode2Isolated.s_time_development(slabCement);

        // The slab at transfer; the topping goes in only at its placing.
        var withGeometry = profile.Geometry is HollowCoreGeometryState geometry && geometry.Topping is not null
            ? profile.WithGeometry(geometry with { Topping = null })
            : profile;

        // The slab is analysed on its own here: the member's transfer basis, no distance from the
        // end, no transfer loading, and simply supported whatever the profile says.
        var withoutTopping = withGeometry with
        {
            Prestressing = profile.Prestressing with
            {
                TransferBasis = transferBasis,
                DistanceFromMemberEnd_mm = null,
                TransferLoading = new TransferLoading.None()
            },
            CreepShrinkage = profile.CreepShrinkage with { CementClass = slabCement },
            Member = withGeometry.Member with { SupportCondition = SupportCondition.SimplySupported }
        };

        // This switch has no default arm, so any fire case other than these two throws.
        var fire = member.Fire switch
        {
            MemberFire.NotRequired => new FireState { IsOn = false },
            MemberFire.Classed classed => new FireState
            {
                IsOn = true, Class = classed.Class, Exposure = classed.Exposure
            }
        };

        var state = withoutTopping with { Fire = fire };

        // The guarded Planned case must stay above the unguarded one. Otherwise every plan would
        // be built without its mesh being checked.
        switch (CutPlan.Of(state, member.Length_m, member.Blocks))
        {
            case CutPlanning.Refused refused:
                return new SectionStepBuild.Refused(refused.Reasons);

            case CutPlanning.Planned { Plan: var plan } when
                ToppingMeshFault(member.Topping, plan) is { } fault:

                return new SectionStepBuild.Refused([fault]);

            case CutPlanning.Planned { Plan: var plan }:
                // The member's debonding replaces the plan's own before the variants are
                // assembled.
                return new SectionStepBuild.Built(Assemble(
                    state, member, transferBasis, s,
                    plan with { StrandDebonding = member.StrandDebonding }, screen, strandDetailing, rows, ct));

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>The fault of the mesh <paramref name="topping"/> is cast with, checked against every hole of
    /// every section the plan names, or <see langword="null"/> when it fits them all
    /// (<see cref="Services.ToppingMeshFit.FaultOf"/>). Only a cast topping with a mesh has one to check.</summary>
    static string? ToppingMeshFault(MemberTopping topping, CutPlan plan)
    {
        // A precast topping, or a cast one without a mesh, has nothing to check.
        if (topping is not MemberTopping.Cast { Mesh: { } designed } cast)
        {
            return null;
        }

        var mesh = MeshState(designed);

        foreach (var block in plan.Sections.Values)
        {
            foreach (var hole in block.Body.Outlines)
            {
                // Thickness and hole width go in as millimetres. The first hole that does not fit
                // decides, and later sections are not looked at.
                var ties = global::ZalroNo.Section.Core.Services.ToppingMeshFit.FaultOf(
                    mesh, cast.Thickness_m * 1000d, hole.Polygon.EnvelopeInternal.Width * 1000d);

                if (ties is not null)
                {
                    return ties;
                }
            }
        }

        return null;
    }

    /// <summary>The designer's mesh, in the state's own type.</summary>
    static ToppingMeshState MeshState(MemberToppingMesh mesh) => new()
    {
        Diameter_mm = mesh.Diameter_mm,
        Spacing_mm = mesh.Spacing_mm,
        Cover_mm = mesh.Cover_mm
    };

    static SectionStageStep Assemble(
        ApplicationState state,
        MemberDefinition member,
        TransferBasis transferBasis,
        double s,
        CutPlan plan,
        PatternScreen screen,
        StrandDetailing strandDetailing,
        StepRows rows,
        CancellationToken ct)
    {
        var grade = EC2PrestressingSteel.GradeByName(state.Prestressing.StrandGrade);
        var heatCuringLoss = HeatCuringLoss(member.HeatCuring, grade);

        // The variants, their debonding and the stage concrete are built through one scope over
        // this build's values.
        var scope = new VariantScope
        {
            plan = plan, member = member, transferBasis = transferBasis, s = s, grade = grade,
            strandDetailing = strandDetailing, ct = ct, state = state,
        };
        var variants = plan.Sections.ToImmutableDictionary(pair => pair.Key, scope.BuildVariant);

        var slab = variants[plan.SlabCovering];
        // Only coverings with a debonded strand get boundaries, one per face where a strand's
        // debonding starts or ends.
        var debondedVariants = variants
            .Where(scope.HasDebonding)
            .ToImmutableDictionary(static pair => pair.Key, scope.BoundariesOf);
        var slabInputs = SectionBuildInputs.From(slab.Section.State);
        scope.slabInputs = slabInputs;

        // Both the creep and the shrinkage need a notional size, so a slab with no drying
        // perimeter stops the build.
        if (PrestressConcreteAgeing.DryingNotionalSize(slabInputs) is not { } h_mm)
        {
            throw new SectionConstructionException(
                "The member has no drying perimeter, so shrinkage and creep have no notional size. Expose a face to the air.");
        }

        var slabSection = new SectionFacts(
            height_m: slab.Height_m,
            width_m: slab.Width_m,
            concreteArea_m2: slab.Area_m2,
            notionalSize_m: h_mm / 1000d,
            concrete: state.Concrete.Grade,
            strandLayers: ImmutableCollectionsMarshal.AsImmutableArray(slab.Layers.Select(LengthsOf).ToArray()),
            nominalToRealWidthOffset_m: GeometryOriginStandings.CitedProfile(state.Geometry) is { } cited
                ? cited.NominalToRealWidthOffset_mm / 1000d
                : 0,
            jointAllowance_m: GeometryOriginStandings.CitedProfile(state.Geometry) is { } joined
                ? joined.JointAllowance_mm / 1000d
                : 0,
            cuts: member.Blocks.IsEmpty
                ? new SectionCuts.NotTaken()
                : CutsOf(plan, member, variants, slab))
        {
            IsBeam = state.MemberType == MemberType.Beam,

            IsSlabStrip = state.Geometry is SlabStripGeometryState,
            HeatCuring = member.HeatCuring,

            DebondedLayers = ImmutableCollectionsMarshal.AsImmutableArray(slab.Layers.SelectMany(
                scope.DebondedLengthsOf).ToArray()),

            // The ledges of an inverted T and where the slabs bear on them; none for any other geometry.
            LedgeBearings = state.Geometry is InvertedTGeometryState inverted
                ? new LedgeBearings(
                    webWidth_mm: inverted.WebWidth,
                    leftProjection_mm: inverted.LeftLedge,
                    rightProjection_mm: inverted.RightLedge,
                    setbacks: member.LedgeBearingSetbacks,
                    slabSpans: LedgeSlabSpans.Longest(member.Loads))
                : null,

            // The largest core of a hollow-core plank; zero where there is no plank.
            LargestCoreArea_m2 = slab.Template.Project.Plank.Value?.Body.LargestCoreArea.SquareMeters ?? 0,

            Topping = member.Topping is MemberTopping.Cast cast
                ? ToppingFactsOf(cast, member, plan, variants, slabInputs)
                : null,

            HeldWhileTheSlabsArePlaced = ImmutableCollectionsMarshal.AsImmutableArray(
                Stages.InOrder.Where(member.IsHeldWhileTheSlabsArePlacedIn).ToArray())
        };

        scope.ecm_MPa = slab.Template.Ecm.Megapascals;

        // The slab's concrete at each stage's start age.
        PerStage<StageConcrete> concreteIn = PerStage.Of(scope.ConcreteAt);

        // The topping's concrete, where a cast topping acts with the slab.
        PerStage<StageConcrete> toppingIn = PerStage.Of(scope.ToppingAt);

        // Each stage's start age is read straight from the member's chain.
        PerStage<double> startAge_days = PerStage.Of(scope.StartAge);

        return new SectionStageStep(
            slabSection,
            member.Length_m,
            transferBasis.AgeAtTransfer_days,
            grade,
            state.Prestressing.RelaxationClass,
            heatCuringLoss,
            plan,
            variants,
            debondedVariants,
            concreteIn,
            toppingIn,
            startAge_days,
            member.FinalBearings,
            PerStage.Of(member.IsCheckedAtUltimateIn),
            screen,
            rows);
    }

    /// <summary>The slab's variant at <paramref name="x_m"/>: the covering's own, or, where the covering has
    /// debonded strands, the variant of the last debonding boundary at or before the station — the one at
    /// the boundary itself, or the one after it.</summary>
    CutVariant VariantAt(double x_m)
    {
        var covering = CutBlocks.CoveringAt(_plan.Blocks, x_m);

        if (!_debondedVariants.TryGetValue(covering, out var boundaries))
        {
            return _variants[covering];
        }

        // Last throws when no boundary lies at or before x_m. So every station asked for inside a
        // debonded covering needs a boundary at or before it.
        var face = boundaries.Last(face => face.X_m <= x_m);

        // Only an exact match takes the variant at the boundary itself. Any station past it takes
        // the variant after it.
        return x_m == face.X_m ? face.At : face.After;
    }

    /// <summary>The facts of the topping <paramref name="cast"/>: its notional size, drying on the sides it
    /// leaves to the air, and its load runs, each with the width and the offset of its own block.</summary>
    static ToppingFacts ToppingFactsOf(
        MemberTopping.Cast cast,
        MemberDefinition member,
        CutPlan plan,
        ImmutableDictionary<CutCovering, CutVariant> variants,
        SectionBuildInputs slabInputs)
    {
        // The topping's own sides, where the drying settings leave them.
        var toppingDrying = slabInputs.CreepShrinkage.DryingExposure;
        // The topping dries only laterally and never through its top. An AllSides setting counts
        // its bottom, left and right as exposed, and otherwise each side keeps its own flag.
        var exposure = toppingDrying with
        {
            Mode = DryingExposureMode.BySides,
            TopExposed = false,
            BottomExposed = toppingDrying.Mode is DryingExposureMode.AllSidesExposed || toppingDrying.BottomExposed,
            LeftExposed = toppingDrying.Mode is DryingExposureMode.AllSidesExposed || toppingDrying.LeftExposed,
            RightExposed = toppingDrying.Mode is DryingExposureMode.AllSidesExposed || toppingDrying.RightExposed
        };

        if (PrestressConcreteAgeing.DryingNotionalSize(slabInputs with
            {
                CreepShrinkage = slabInputs.CreepShrinkage with { DryingExposure = exposure }
            }) is not { } h_mm)
        {
            throw new SectionConstructionException(
                "The member has no drying perimeter, so shrinkage and creep have no notional size. Expose a face to the air.");
        }

        return new ToppingFacts(cast, h_mm / 1000d)
        {
            Runs = ImmutableCollectionsMarshal.AsImmutableArray(CutBlocks.Runs(member.Length_m, member.Blocks)
                .Select(run =>
                {
                    var block = variants[run.Covering];

                    // Where the block's holes lie across its width, weighted by their widths.
                    var holes = block.Section.Body.Outlines
                        .Select(static outline => outline.Polygon.EnvelopeInternal)
                        .ToArray();
                    // This is the sum of each hole's width times its centre, divided by the
                    // holes' total width, in millimetres; a block with no holes gives 0. Two 0.2 m
                    // holes centred at 0.3 m and 0.9 m in a 1.2 m block give 1000 × (0.06 + 0.18)
                    // / 0.4 = 600.
                    var holesTotalWidth_m = holes.Sum(static box => box.Width);
                    var holesWidth_mm = holesTotalWidth_m > 0
                        ? 1000 * holes.Sum(static box => box.Width * (box.MinX + box.MaxX) / 2) / holesTotalWidth_m
                        : 0;

                    // The run's offset is the plan's across position for that value, measured from
                    // the block's own centroid.
                    return new ToppingLoadRun(
                        run.From_m, run.To_m, block.Width_m,
                        plan.AcrossOf(block.Section, holesWidth_mm) - block.CentroidAcross_m);
                })
                .ToArray())
        };
    }

    /// <summary>
    /// Transmission lengths are taken in metres, lower then upper. Anchorage is always taken on the
    /// member's prestress.
    /// </summary>
    static StrandLayerLengths LengthsOf(StrandLayer layer) => new(
        layer.TransmissionLengths.Lower.Value.Meters,
        layer.TransmissionLengths.Upper.Value.Meters,
        new AnchorageLength.OnTheMembersPrestress());

    /// <summary>The design shear strength's own d at the check's governing face — read back off what the
    /// check computed there, never reconstructed; <see langword="null"/> where the check gave none.</summary>
    public double? ShearEffectiveDepth_m(StageOutcome<SectionStageState>.Solved atTheFace)
    {
        // Only the first shear-strength row is read. A row that is neither Fit nor Unfit gives no
        // depth, and neither does a result without a capacity d.
        if (atTheFace.Checks.FirstOrDefault(static row => row.CheckType == DesignCheckType.UlsShear) is
            {
                Status: DesignCheckStatus.Pass or DesignCheckStatus.Fail,
                Popup: ShearDesignResult
                {
                    Capacity.D: { } d
                }
            })
        {
            // The capacity's d is in millimetres, so 240 becomes 0.24 m.
            return d.Evaluate() / 1000;
        }

        return null;
    }

    /// <summary>Every end-anchorage check the solved stage ran, reduced to one decision: <see langword="true"/> when
    /// it found the end fit.
    /// <see langword="null"/> when it ran none — the code supplies nothing, so neither does this.</summary>
    public bool? EndAnchorageHolds(StageOutcome<SectionStageState>.Solved solved)
    {
        var rows = solved.Checks
            .Where(static row => row.CheckType == DesignCheckType.MemberEndAnchorage)
            .ToArray();

        // An empty list means no end-anchorage row ran, so no decision is given.
        if (rows is null or [])
        {
            return null;
        }

        // Vacuous and Interference rows count as holding. Any other status on any row makes the
        // whole end fail.
        return rows.All(static row => row.Status
            is DesignCheckStatus.Pass
            or DesignCheckStatus.Vacuous
            or DesignCheckStatus.Interference);
    }
}
