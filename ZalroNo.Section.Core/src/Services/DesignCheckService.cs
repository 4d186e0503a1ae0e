using System.Collections.Immutable;
using ZalroNo.DesignCodes.Eurocode2;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Insights;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.Profiling;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Insights;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.UI.Models;
using Serilog;

namespace ZalroNo.Section.Core.Services;

public partial class DesignCheckService : IDesignCheckService, IStrutAngleProposer {

    /// <summary>
    /// This flag is passed to the engine and decides whether the fire rows join the catalogue. It
    /// is on unless the creator turns it off at construction.
    /// </summary>
    public bool ComputesFireRows { get; init; } = true;

    private readonly EC2BendingStrengthCalculator _bendingCalculator = new();

    /// <summary>
    /// This constructor sets no profiler, and the engine receives whatever _profiler then holds.
    /// </summary>
    public DesignCheckService(
        ISectionAnalysisService sectionAnalysisService,
        ICoordinateConventionSource conventionSource)
    {
        _sectionAnalysisService = sectionAnalysisService;
        _conventionSource = conventionSource;
    }

    /// <summary>The productive constructor — the tooling host constructs without a
    /// profiler.</summary>
    public DesignCheckService(
        ISectionAnalysisService sectionAnalysisService,
        ICoordinateConventionSource conventionSource,
        IDesignCheckProfiler profiler) : this(sectionAnalysisService, conventionSource)
    {
        _profiler = profiler;
    }

    /// <summary>
    /// The convention is read from the source on every access, so each run uses whatever convention
    /// is current at call time.
    /// </summary>
    private CoordinateConvention Convention => _conventionSource.Current;

    private SectionAxisLetters ConventionLetters =>
        DisplayAxes.For(Convention).Letters;

    internal static UnitsNet.Pressure ReinforcementFyk(ApplicationState state) =>
        UnitsNetExtensions.Megapascals(state.Steel.Grade.Fyk_MPa);

    /// <summary>
    /// Es is held in GPa and converted here, so 200 GPa reaches the checks as a pressure equal to
    /// 200 000 MPa.
    /// </summary>
    internal static UnitsNet.Pressure ReinforcementEs(ApplicationState state) =>
        UnitsNet.Pressure.FromGigapascals(state.Steel.Grade.Es_GPa.Value);

    internal static BondCondition ReinforcementBond(ApplicationState state) =>
        new(state.Steel.Grade.Bond, state.DesignCheckSettings.ProfiledBarBondSource);

    /// <summary>Runs every check: the profiled run of <see cref="CalculateAllChecks"/>.</summary>
    public virtual Task<DesignCheckRun> CalculateAllChecksAsync(
        DesignCheckSnapshot inputs, CancellationToken ct) => CalculateAllChecks(inputs, ct);

    /// The whole catalogue the engine runs for the section, including the fire rows
    /// when they are computed.
    private Task<(
            IReadOnlyList<DesignCheckResult> Results,
            RichResults Rich)>
        CheckEveryRowAsync(
            DesignCheckBasis basis,
            CancellationToken ct) {
        // The builder collects the rich results alongside the rows and is frozen once, after the
        // engine returns.
        var builder = new RichResultsBuilder();
        // The engine decides WHICH checks run, with the bending ranking this
        // service supplies; this service keeps only its orchestration.
        IReadOnlyList<DesignCheckResult> results = SectionCheckEngine.RunSection(
            basis.Engine,
            basis.FinalStage,
            BendingRankingOf(basis),
            ComputesFireRows,
            _profiler,
            builder,
            ct);
        // The engine runs synchronously on the caller's thread, and the returned task is already
        // complete. Only the token passed to the engine can stop the work early.
        return Task.FromResult((results, builder.ToImmutable()));
    }

    public DesignCheckRun ReapplyActivation(
        DesignCheckRun run,
        ImmutableSortedSet<DesignCheckType> deactivatedChecks)
    {
        // No check is recomputed here. Rows whose flag already matches are kept as the same
        // instances, and only the rows that change are copied with the new flag.
        var reactivated = run.Results
            .Select(r => {
                var shouldBeActive = !deactivatedChecks.Contains(r.CheckType);
                return r.IsActivated == shouldBeActive
                    ? r
                    : r with { IsActivated = shouldBeActive };
            })
            .ToImmutableList();

        // Insights follow the activation just like the checks do: a
        // switched-off check speaks no more.
        var newInputs = run.Inputs.WithActivation(deactivatedChecks);
        // The insights are rebuilt from the rich results stored on the run, so a toggle costs one
        // synthesis and no engine pass.
        var insights = BuildInsights(newInputs, reactivated, run.Rich);
        return run with { Inputs = newInputs, Results = reactivated, Insights = insights };
    }

    /// <summary>
    /// Synthesizes the design insights for the given results. A synthesizer throw is
    /// logged and swallowed (losing the insights, not the panel). Ordering is the
    /// synthesizer's.
    /// </summary>
    private ImmutableList<DesignInsight> BuildInsights(
        DesignCheckBasis basis,
        IReadOnlyList<DesignCheckResult> results,
        RichResults rich)
    {
        try {
            return DesignInsightSynthesizer.Synthesize(
                basis.Section,
                basis.State,
                results,
                rich,
                basis.DesignCode.NationalAnnex,
                basis.ConcreteGrade.Fck_MPa.Megapascals(),
                ReinforcementFyk(basis.State));
        }
        catch (System.Exception ex) {
            Log.Warning(ex, "Design-insight synthesis threw; returning no insights for this run.");
            return ImmutableList<DesignInsight>.Empty;
        }
    }

    // Helper methods to get width and height from AppState
    internal static double GetSectionWidth(ApplicationState state) => state.Geometry.WebWidth_mm;

    /// <summary>
    /// The height is the overall height while the width is the web width. For a flanged section the
    /// two therefore do not describe the same bounding box.
    /// </summary>
    internal static double GetSectionHeight(ApplicationState state) => state.Geometry.OverallHeight;

    // Helper to get effective crack width
    internal static AllowableCrackWidth GetEffectiveMaxCrackWidth(ApplicationState state,
        IEurocode2NationalAnnex nationalAnnex) =>
        SectionCheckEngine.GetEffectiveMaxCrackWidth(
            state.ExposureClassParameters.ExposureOf(nationalAnnex),
            nationalAnnex,
            CoverAdequacyService.CrackWidthCovers(state, nationalAnnex));

    /// <summary>
    /// This overload takes the exposure parameters and the cover reading directly, for callers that
    /// hold no full ApplicationState.
    /// </summary>
    internal static AllowableCrackWidth GetEffectiveMaxCrackWidth(
        ExposureClassParametersState ecParams,
        IEurocode2NationalAnnex nationalAnnex,
        CrackWidthCoverReading covers) =>
        SectionCheckEngine.GetEffectiveMaxCrackWidth(
            ecParams.ExposureOf(nationalAnnex), nationalAnnex, covers);

    internal static ExposureCrackWidthRequirement AutomaticCrackWidthRequirement(
        ApplicationState state,
        IEurocode2NationalAnnex nationalAnnex)
        => SectionCheckEngine.AutomaticCrackWidthRequirement(
            state.Facts(nationalAnnex, new StrandDetailing.Checked()),
            nationalAnnex);

    private IEnumerable<CalculationStep> GetDetailingCalculationSteps(
        DesignCheckType checkType,
        DesignCheckBasis basis)
    {
        // Only the cover row carries derivation steps; every other check type yields an empty
        // sequence. Because this is an iterator, nothing is read until the caller enumerates
        // it.
        if (checkType != DesignCheckType.DetailingCover)
            yield break;
        if (!basis.State.HasMeasurableCoverElement()) yield break;

        // Summary-row steps run on the engine's cover reading, so the rows number
        // what the check said.
        CoverAdequacyResult? result = basis.Engine.Project.Cover.Value switch
        {
            CoverReading.EveryItem every => every.Result,
            CoverReading.AllButTheStrands allButTheStrands => allButTheStrands.Result,
            CoverReading.OnlyStrands => null,
            _ => throw new ArgumentOutOfRangeException()
        };
        // An OnlyStrands reading has no bar cover result, so the cover row shows no derivation
        // steps.
        if (result is null) yield break;
        // A NotVerified verdict has no derivation to number, so no steps are shown.
        if (result.Verdict is CoverVerdict.NotVerified) yield break;

        foreach (var step in CoverAdequacyDisplay.DerivationSteps(result))
            yield return step;
    }

    internal List<DesignCheckResult> CalculateSurfaceFreeChecks(DesignCheckSnapshot inputs)
    {
        var basis = DesignCheckBasis.From(inputs, ConventionLetters);
        var builder = new RichResultsBuilder();
        var engineInput = basis.Engine;
        // The surface-free rows are the shared detailing rows plus the longitudinal-chord row.
        var detailing = SectionCheckEngine.CalculateDetailingChecks(basis.Engine, builder);
        // The rich results collected in this builder are dropped. The chord check runs with no
        // cancellation, so once started it always runs to completion.
        return SectionCheckEngine.WithheldWhileTheCatalogLacksTheSection(
                engineInput,
                [
                    .. detailing,
                    SectionCheckEngine.CalculateLongitudinalChordAdequacyCheck(
                        basis.Engine, builder, CancellationToken.None)
                ]);
    }

    /// Is there a ULS load case carrying shear or torsion for which the shear gates
    /// find no converged lever arm on one of its arms?
    internal bool WithholdsALeverCase(
        DesignCheckSnapshot inputs,
        CancellationToken ct = default)
    {
        var basis = DesignCheckBasis.From(inputs, ConventionLetters);
        // Without a section there are no design actions to test, so nothing counts as withheld.
        if (basis.Section is not { } section) return false;
        var gates = SectionCheckEngine.ShearGatesFor(basis.Engine);
        var memberType = basis.State.MemberType;
        var minimumEccentricityMode =
            basis.State.DesignCheckSettings.MinimumEccentricityMode;
        // Only ULS cases that carry shear or torsion are tested. Any stops at the first arm whose
        // lever arm did not converge.
        return basis.LoadCases
            .Where(lc => lc.LimitState == LimitState.ULS)
            .Select(lc => UlsDesignActions.For(lc, section, memberType, minimumEccentricityMode))
            .Where(a => a.CarriesShear() || a.CarriesTorsion())
            .Any(a => a.Arms.Any(
                arm => gates.LeverArm(arm, ct) is ShearLeverArm.NotConverged));
    }

    /// Only a wall section reads the wall fire exposure.
    public static bool ReadsWallFireExposure(GeometryState geometry)
        => IsWallSection(geometry);

    /// <summary>
    /// A section is treated as a wall exactly when a wall outline can be read from its geometry.
    /// The same test picks the rectangular-wall fire outline below.
    /// </summary>
    private static bool IsWallSection(GeometryState geometry)
        => WallOutline.Of(geometry) is not null;

    /// The one case the resistance is computed against, held in
    /// <see cref="SectionCheckEngine.CompressionMemberCase{C}"/>.
    public static LoadCombinationState? CompressionMemberCase(
        ForceRegimeBasis regime,
        GeometryState geometry,
        IEnumerable<LoadCombinationState> ulsCases)
        => SectionCheckEngine.CompressionMemberCase(
            regime, IsWallSection(geometry), ulsCases);

    /// Reads the engine's fire section off the shared <see cref="ApplicationState"/>,
    /// computed per state.
    internal static FireSectionReading FireSectionOf(ApplicationState state)
    {
        var geometry = state.Geometry;
        var prestressing = state.Prestressing;
        // The Match arms are positional, one per geometry kind. The girder arm discards its
        // argument, and the final arm covers custom outlines.
        return new FireSectionReading
        {
            Outline = geometry.Match<FireOutline>(
                rectangle => IsWallSection(geometry)
                    ? new FireOutline.RectangularWall(
                        rectangle.Width,
                        rectangle.Height)
                    : new FireOutline.Rectangle(
                        rectangle.Width,
                        rectangle.Height),
                circle => new FireOutline.Circle(circle.Diameter),
                tSection => new FireOutline.TSection(
                    tSection.FlangeWidth,
                    tSection.WebWidth,
                    tSection.WebDepth,
                    tSection.OverallHeight,
                    tSection.Area_mm2),
                invertedT => new FireOutline.InvertedT(
                    invertedT.FlangeWidth,
                    invertedT.FlangeThickness,
                    invertedT.WebWidth,
                    invertedT.WebDepth,
                    invertedT.LeftLedge),
                slabStrip => new FireOutline.SlabStrip(slabStrip.Height),
                // The fire reading carries nothing of a girder's profile.
                _ => new FireOutline.IGirder(),
                plank => new FireOutline.HollowCore(plank.PlankOf(prestressing, state.Reinforcement)),
                _ => new FireOutline.CustomOutline()),
            Support = state.Member.SupportCondition,
            Exposure = state.Fire.Exposure,
            Bracing = state.Member.Bracing,
            BucklingLengthInFire_m = state.Member.BucklingLengthInFire_m,
            WallExposure = state.Member.WallExposure,
            // Bar areas come from the catalogue by diameter. A 20 mm bar, for example, gives about
            // 314 mm² (π·20²/4).
            Bars = state.Reinforcement.Bars
                .Select(b => new FireBar(b.X, b.Y, ReinforcementBarCatalog.BarAreaMm2(b.Diameter)))
                .ToList(),
            // Tendon positions are resolved against the overall width, not the web width used by
            // GetSectionWidth.
            Tendons = prestressing.Layout
                .ResolvePlacements(geometry.OverallWidth)
                .Select(p => new FireBar(p.X, p.Y, p.Area_mm2))
                .ToList(),
            // SlabTendons is an empty list, never null, unless the layout is smeared slab strands.
            SlabTendons = prestressing.Layout is SmearedSlabStrands slab
                ? slab.Layers.Select(l => new SlabFireTendonLayer(
                    l.Depth_Y_mm, l.ApPerMetre_mm2)).ToList()
                : [],
            Tensioning = prestressing.System.TensioningOf(),
            StrandGrade = prestressing.StrandGrade,
        };
    }
}
