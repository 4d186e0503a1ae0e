/*
 * Turns a prepared check basis and the live application state into the two inputs the check engine
 * reads: a SectionCheckInput for one run, from For, and ProjectFacts for the project, from Facts.
 * For copies the basis across and adds its prestress, bond, split and long-term readings. Facts
 * reads member, material, cover, setting, link, fire and restraint facts off the state, and
 * WithLinks later swaps the link-driven subset for readings off another state. The costlier
 * readings are Lazy thunks that capture the state, annex and strand detailing they were given.
 * They run on first access, at most once per instance. Small private records let the engine call
 * back into the state on demand.
 */
using System.Collections.Immutable;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Loads;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.Core.Models.DesignChecks.Restraint;
using ZalroNo.Section.DesignCodes;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// Reads the live state into the inputs the check engine checks against: the plank's
/// geometry, its prestress and transfer state as one bundle, the load cases' splits,
/// and the check settings' per-check overrides. The costlier readings are built as
/// thunks, on first ask, rather than each time a fact is asked for.
/// </summary>
internal static class EngineInputs
{
    /// <summary>
    /// Most members copy straight from the basis. The prestress bundle is built eagerly when the
    /// basis carries artifacts. The bond, characteristic, loading-split, parabola and
    /// quasi-permanent readings wait behind Lazy thunks. PrestressInstant, Reach and EarlierCrack
    /// are set to fixed values whatever the basis holds. The Kind switch maps each basis kind to
    /// its engine twin and carries the characteristic reading across; it has no default arm, so a
    /// kind it does not name throws at run time.
    /// </summary>
    internal static SectionCheckInput For(DesignCheckBasis basis, ProjectFacts facts)
    {
        // The state comes off the basis once, and the thunks below capture this reference. They
        // therefore read the state the basis was built from, not whatever state a caller holds
        // when the thunk first runs.
        var state = basis.State;
        // A Lazy<T> built from only a factory uses the thread-safe ExecutionAndPublication mode,
        // so concurrent first asks run a factory once. A factory that throws has its exception
        // cached and rethrown on every later ask.
        return new SectionCheckInput
        {
            DesignCode = basis.DesignCode,
            LoadCases = basis.LoadCases,
            Ranked = basis.Ranked,
            ConcreteGrade = basis.ConcreteGrade,
            AxisLetters = basis.AxisLetters,
            Section = basis.Section,
            Stress = basis.Stress,
            BondReadings = new Lazy<BondBounds?>(() => basis.Bond is { } bond
                ? new BondBounds(bond.Within, bond.Lower.Engine, bond.Upper.Engine)
                : null),
            Prestress = basis.Prestress is { } artifacts ? PrestressOf(artifacts, state) : null,
            Kind = basis.Kind switch
            {
                DesignCheckBasis.BasisKind.Run => new SectionCheckInput.BasisKind.Run(),
                DesignCheckBasis.BasisKind.Bound => new SectionCheckInput.BasisKind.Bound(),
                DesignCheckBasis.BasisKind.Characteristic { Reading: var reading }
                    => new SectionCheckInput.BasisKind.Characteristic(reading)
            },
            PrestressInstant = new ZalroNo.Section.DesignCodes.Eurocode2.Prestress.PrestressInstant.AfterAllLosses(),
            CharacteristicReadings = new Lazy<CharacteristicBounds?>(() => basis.CharacteristicPrestress is { } prestress
                ? new CharacteristicBounds(prestress.RSup, prestress.Upper, prestress.AtUpper.Engine,
                    prestress.RInf, prestress.Lower, prestress.AtLower.Engine)
                : null),
            CaseOutcomes = basis.CaseOutcomes,
            SectionRefusal = basis.SectionRefusal,
            Reach = new SectionCheckInput.UltimateReach.EveryCase(),
            Project = facts,
            StrandBond = StrandBondOf(state.Prestressing, basis.ConcreteGrade),
            // Built on first ask, by the section's budget.
            LoadingSplits = new Lazy<System.Collections.Immutable.ImmutableDictionary<Guid, ZalroNo.Section.DesignCodes.Loads.LoadingConditionSplit>>(
                () => SplitsAcross(basis.LoadCases, state)),
            EarlierCrack = new EarlierCrack.None(),
            // Built on first ask, by the section's budget.
            DesignParabola = new Lazy<ZalroNo.Section.DomainObjects.StressStrainProfiles.ParabolicRectangularProfile>(
                () => SectionGeometryBuilder.DesignParabola(basis.ConcreteGrade, state.DesignCode)),
            QuasiPermanent = new Lazy<QuasiPermanentSection>(() => QuasiPermanentOf(basis, state))
        };
    }

    /// <summary>
    /// The quasi-permanent section: the section as built for a prestressed member, or
    /// when the run built none; otherwise the section rebuilt with the long-term modulus
    /// the creep coefficient gives, or a wait on that coefficient when it does not read.
    /// </summary>
    private static QuasiPermanentSection QuasiPermanentOf(DesignCheckBasis basis, ApplicationState state)
    {
        // Either test is enough: a section of the prestressed type, or the prestress flag on the
        // state. A null section also lands here, because with no section from the run there is
        // nothing to rebuild under a long-term modulus.
        var belongsToAPrestressedMember = basis.Section is null or PrestressedSection
            || state.Prestressing.IsPrestressed;
        if (belongsToAPrestressedMember) return new QuasiPermanentSection.AsBuilt();
        // The creep coefficient is read, not trusted: a phi below zero, or one that does
        // not read at all, leaves the quasi-permanent section waiting on it.
        var version = basis.DesignCode.Version;
        // Match sends a read coefficient to the first branch and a failure reason to the second. A
        // phi of exactly zero passes the test and still builds a long-term section. For example,
        // phi 2.0 goes to LongTermOf, while phi -0.5 becomes a Waiting reading with the fixed
        // negative message.
        return CreepPanelProjection.CreepCoefficientOf(state, version).Match<QuasiPermanentSection>(
            phi => phi.Value >= 0d
                ? LongTermOf(state, version, basis.Ecm, phi.Value)
                : new QuasiPermanentSection.Waiting(MissingInputReason.CreepCoefficient(
                    ZalroNo.Section.DesignCodes.Eurocode2.SLS.SlsStressWalkCopy.WaitsOnTheCreepCoefficient(
                        "The creep coefficient is negative."))),
            reason => new QuasiPermanentSection.Waiting(MissingInputReason.CreepCoefficient(
                ZalroNo.Section.DesignCodes.Eurocode2.SLS.SlsStressWalkCopy.WaitsOnTheCreepCoefficient(reason))));
    }

    /// <summary>
    /// Rebuilds the section from a copy of the state whose concrete grade carries the creeping
    /// effective modulus as a user-supplied Ecm. It uses the same factory the run's section came
    /// from, and returns the section together with the stiffness that produced it.
    /// </summary>
    private static QuasiPermanentSection LongTermOf(
        ApplicationState state, ZalroNo.Section.DesignCodes.Eurocode2.Versions.IEurocode2Version version,
        UnitsNet.Pressure ecm, double phi)
    {
        var stiffness = ZalroNo.Section.DesignCodes.Eurocode2.SLS.ConcreteStiffness.Creeping(version, ecm, phi);
        // The override is stated in gigapascals, so the UnitsNet pressure is read through its
        // Gigapascals property. An effective modulus of 11 GPa goes in as 11.0.
        var concrete = state.Concrete.Grade with
        {
            EcmOverride = new ZalroNo.Section.DomainObjects.Materials.MaterialOverride<double>.UserSupplied(
                stiffness.EffectiveModulus.Value.Gigapascals)
        };
        // The nested with expressions make a shallow record copy with only the grade swapped. The
        // caller's state is left as it was, and the geometry, reinforcement and prestress of the
        // copy match the run's state.
        var build = state with { Concrete = state.Concrete with { Grade = concrete } };
        // When the factory gives no section, this throws InvalidOperationException rather than
        // returning a Waiting reading. That stops the quasi-permanent reading for the whole run
        // instead of degrading it.
        var section = ConcreteSectionFactory.BuildResult(build).Section
                      ?? throw new InvalidOperationException(
                          "The long-term section has the geometry of the section the run built, so it builds.");
        return new QuasiPermanentSection.LongTerm(section, stiffness);
    }

    /// <summary>
    /// The stage every member has completed when a run takes no transfer stage: its creep
    /// age is the resolved evaluation age, in days.
    /// </summary>
    internal static StageContext.Persistent FinalStage(ApplicationState state) =>
        new(CreepEvaluationAgeProjection.Resolve(
                state.CreepShrinkage, state.ExposureClassParameters, state.DesignCode)
            .Days);

    /// <summary>
    /// Carries the artifacts' sections, losses, loading, layers, bond and anchorage as they stand,
    /// and adds three readings off the state: the tendon reading, an on-demand builder for
    /// reduced-area sections, and the transfer stage with its resolved compression allowance. A
    /// topping of a kind other than Cast becomes null through the as cast.
    /// </summary>
    private static SectionPrestress PrestressOf(PrestressArtifacts a, ApplicationState state) => new()
    {
        FinalSection = a.FinalSection,
        TransferSection = a.TransferSection,
        TendonLosses = a.TendonLosses,
        ResolvedTransferLoading = a.ResolvedTransferLoading,
        StrandLayers = a.StrandLayers,
        Bond = a.Bond,
        Anchorage = a.Anchorage,
        Topping = a.Topping as SectionTopping.Cast,
        Tendons = TendonsOf(state),
        ReducedTendonArea = new ReducedTendonAreaOf(SectionBuildInputs.From(state), a),
        Transfer = new StageContext.Transfer(
            a.TransferBasis, ResolveTransferCompressionAllowance(state))
    };

    // One slab section at a reduced tendon share, placed the way the final section is; the
    // slab alone and the composite are built on request only.
    private sealed record ReducedTendonAreaOf(SectionBuildInputs Inputs, PrestressArtifacts Artifacts)
        : IReducedTendonArea
    {
        /// <summary>
        /// Each call assembles a new slab-alone section for the given share, and nothing is cached
        /// between calls. The inputs were captured when the prestress bundle was made, so a state
        /// change after that is not seen.
        /// </summary>
        public PrestressedSection SlabAlone(double tendonAreaShare, CancellationToken ct)
            => PrestressedSectionAssembler.ReducedTendonAreaSection(Inputs, Artifacts, tendonAreaShare, ct);

        /// <summary>
        /// Like SlabAlone, but the assembler builds the composite section. The same captured inputs
        /// and artifacts are reused, so both sections at one share agree on placement.
        /// </summary>
        public PrestressedSection Composite(double tendonAreaShare, CancellationToken ct)
            => PrestressedSectionAssembler.ReducedTendonAreaComposite(Inputs, Artifacts, tendonAreaShare, ct);
    }

    /// <summary>
    /// Reads settings and cheap facts eagerly. Covers, tendon spacing, plank, stirrups on both
    /// axes, fire section, link cage, outer legs, web-flange, drying notional size and detailing
    /// are Lazy thunks capturing state, annex and strand detailing. The uncracked-shear flag
    /// becomes a single-span or an off kind. Fire is off when IsOn is false; otherwise it is
    /// classed when a class is set, and NoClass when none is. Multi-leg closed links need the
    /// closed-link kind, enabled links and more than two legs, so three legs count and two do not.
    /// The link-driven members are built the same way WithLinks rebuilds them, so a new link fact
    /// belongs in both places.
    /// </summary>
    internal static ProjectFacts Facts(
        this ApplicationState state,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex nationalAnnex,
        StrandDetailing strandDetailing) => new()
    {
        MemberType = state.MemberType,
        Shape = state.Geometry.Shape,
        IsPrestressed = state.Prestressing.IsPrestressed,
        SectionHeight_mm = DesignCheckService.GetSectionHeight(state),
        HasReinforcement = state.HasReinforcement(),
        BarsInTheLinksBend = BarSeat.RestingInTheBends(state),
        ReinforcementFyk = DesignCheckService.ReinforcementFyk(state),
        ReinforcementEs = DesignCheckService.ReinforcementEs(state),
        ReinforcementBond = DesignCheckService.ReinforcementBond(state),
        CementClass = state.CreepShrinkage.CementClass,
        MaxAggregateSize_mm = state.Concrete.MaxAggregateSize_mm,
        Creep = CreepOf(state),
        CreepLoadingAge_days = state.CreepShrinkage.t0_days,
        Exposure = ExposureOf(state.ExposureClassParameters, nationalAnnex),
        CrackWidthMemberType = DeriveCrackWidthMemberType(state),
        CrackWidthCovers = new Lazy<CrackWidthCoverReading>(
            () => CoverAdequacyService.CrackWidthCovers(state, nationalAnnex)),
        Cover = new Lazy<CoverReading>(() => CoverAdequacyService.Read(state, nationalAnnex, strandDetailing)),
        TendonSpacing = new Lazy<TendonSpacingReading?>(() => TendonSpacingOf(state, strandDetailing)),
        TestEvidence = StrandPatternStandings.TestedLayout(state.Prestressing),
        SpallingAtRelease = new SpallingAtRelease.Checked(),
        SlabLayers = state.SlabReinforcement.Layers,
        Plank = new Lazy<HollowCorePlank?>(() => state.Geometry is HollowCoreGeometryState plank
            ? PlankOf(plank, state.Prestressing, state.Reinforcement)
            : null),
        Settings = SettingsOf(state.DesignCheckSettings),
        UlsLoadPath = state.DesignCheckSettings.UlsFailureLoadPath,
        UncrackedShear = state.DesignCheckSettings.AllowUncrackedShear
            ? new UncrackedShear.SingleSpanAssumed()
            : new UncrackedShear.Off(),
        BeyondMidDepthCracking = state.DesignCheckSettings.BeyondMidDepthCracking,
        CrackWidthStrainLevel = state.DesignCheckSettings.CrackWidthStrainLevel,
        HollowCoreWebShearMethod = state.DesignCheckSettings.HollowCoreWebShearMethod,
        MinimumEccentricity = state.DesignCheckSettings.MinimumEccentricityMode,
        CotTheta = state.DesignCheckSettings.CotTheta,
        ShearAggregate = state.Concrete.ShearAggregate(),
        LinkDuctility = DesignCheckService.LinkDuctilityOf(state),
        DistanceFromMemberEnd = state.Prestressing.DistanceFromMemberEnd_mm is { } fromEnd
            ? UnitsNet.Length.FromMillimeters(fromEnd)
            : null,
        HollowCoreDepth = HollowCoreDepthFor(state),
        Topping = ShearToppingFor(state),
        StirrupsY = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
            DesignCheckService.BuildProvidedStirrupsForAxis(state,
                ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearAxis.Vy)),
        StirrupsX = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
            DesignCheckService.BuildProvidedStirrupsForAxis(state,
                ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearAxis.Vx)),
        MultiLegClosedLinks = state.Stirrups is StirrupState.ClosedLink split
                              && state.Stirrups.IsEnabled && split.LegCount > 2,
        GrossArea_mm2 = state.Geometry.Area_mm2,
        PublishedResistance = new PublishedResistanceOf(state),
        Fire = state.Fire switch
        {
            { IsOn: false } => new FireDesign.Off(),
            { Class: { } fireClass } => new FireDesign.Classed(fireClass),
            { } => new FireDesign.NoClass()
        },
        FireSection = new Lazy<FireSectionReading>(() => DesignCheckService.FireSectionOf(state)),
        WallSteel = DesignCheckService.WallSteelOf(state),
        LinkCage = new Lazy<LinkCageReading>(() => DesignCheckService.LinkCageOf(state)),
        OuterLinkHorizontalLegs = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
            DesignCheckService.OuterLinkHorizontalLegs(state)),
        EvaluateLongitudinalChordAdequacy = state.DesignCheckSettings.EvaluateLongitudinalChordAdequacy,
        CotThetaF = state.DesignCheckSettings.CotThetaF,
        WebFlange = new Lazy<WebFlangeReading>(() => WebFlangeOf(state)),
        TotalBarArea_mm2 = state.Reinforcement.TotalBarArea_mm2,
        SlabThroughTension = new SlabThroughTensionOf(state.SlabReinforcement.Layers),
        Tensioning = TensioningOf(state.Prestressing.System),
        Restraint = RestraintOf(state.DesignCheckSettings.Restraint),
        ChecksRestraintCracking = state.DesignCheckSettings.ChecksRestraintCracking,
        RelativeHumidity = state.CreepShrinkage.RH,
        DryingNotionalSize_mm = new Lazy<double>(() => ZalroNo.DesignCodes.Eurocode2.Durability.DryingExposureCalculator.NotionalSize_mm(
            state.Geometry.Area_mm2,
            ZalroNo.DesignCodes.Eurocode2.Durability.DryingExposureCalculator.EffectiveExposedPerimeter_mm(
                state.CreepShrinkage.DryingExposure, state.Geometry))),
        Detailing = new Lazy<DetailingReading>(() => DetailingOf(state, nationalAnnex))
    };

    /// <summary>
    /// The facts with their link-driven readings taken afresh off the given state: the
    /// bars resting in the link bends, the flange's transverse bars, the link cage, the
    /// outer links' horizontal legs, the link ductility, the provided stirrups on both
    /// axes, the multi-leg flag and the detailing.
    /// </summary>
    internal static ProjectFacts WithLinks(
        ProjectFacts facts,
        ApplicationState state,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex nationalAnnex)
    {
        // Returns a copy of the facts in which only these members are replaced, each built from
        // the given state exactly as Facts builds it. Every other fact carries over from the
        // original, including lazy ones that may already have run. The new thunks start
        // unevaluated, so they read the new state on first ask.
        return facts with
        {
            BarsInTheLinksBend = BarSeat.RestingInTheBends(state),
            WebFlange = new Lazy<WebFlangeReading>(() => WebFlangeOf(state)),
            LinkCage = new Lazy<LinkCageReading>(() => DesignCheckService.LinkCageOf(state)),
            OuterLinkHorizontalLegs = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
                DesignCheckService.OuterLinkHorizontalLegs(state)),
            LinkDuctility = DesignCheckService.LinkDuctilityOf(state),
            StirrupsY = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
                DesignCheckService.BuildProvidedStirrupsForAxis(state,
                    ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearAxis.Vy)),
            StirrupsX = new Lazy<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ProvidedShearReinforcement>(() =>
                DesignCheckService.BuildProvidedStirrupsForAxis(state,
                    ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearAxis.Vx)),
            MultiLegClosedLinks = state.Stirrups is StirrupState.ClosedLink split
                                  && state.Stirrups.IsEnabled && split.LegCount > 2,
            Detailing = new Lazy<DetailingReading>(() => DetailingOf(state, nationalAnnex))
        };
    }

    /// <summary>
    /// Maps the three tendon systems one to one. Any other system throws, naming its runtime type.
    /// TendonsOf and the project facts both go through this mapping.
    /// </summary>
    internal static TendonTensioning TensioningOf(this TendonSystem system) => system switch
    {
        TendonSystem.PreTensioned => new TendonTensioning.PreTensioned(),
        TendonSystem.PostTensionedBonded => new TendonTensioning.PostTensionedBonded(),
        TendonSystem.PostTensionedUnbonded => new TendonTensioning.PostTensionedUnbonded(),
        var other => throw new InvalidOperationException($"Unhandled tendon system '{other.GetType().Name}'.")
    };

    /// <summary>
    /// A member's transfer compression allowance resolved through its own stored choice:
    /// a pre-tensioned member takes the increase when the project setting asserts it,
    /// post-tensioned members take the standard allowance.
    /// </summary>
    private static ZalroNo.Section.DesignCodes.Eurocode2.Prestress.TransferCompressionAllowance ResolveTransferCompressionAllowance(
        ApplicationState state) => state.Prestressing.System switch
    {
        TendonSystem.PreTensioned => state.DesignCheckSettings.AllowPretensionedTransferCompressionIncrease
            ? new ZalroNo.Section.DesignCodes.Eurocode2.Prestress.TransferCompressionAllowance.PretensionedIncreaseAsserted()
            : new ZalroNo.Section.DesignCodes.Eurocode2.Prestress.TransferCompressionAllowance.Standard(),
        TendonSystem.PostTensionedBonded or TendonSystem.PostTensionedUnbonded
            => new ZalroNo.Section.DesignCodes.Eurocode2.Prestress.TransferCompressionAllowance.Standard(),
        var other => throw new InvalidOperationException($"Unhandled tendon system '{other.GetType().Name}'.")
    };

    /// <summary>
    /// The member's own crack-width member type, from what it is prestressed with
    /// (<b>7.3.2</b>): pre-tensioned is member 2, post-tensioned unbonded is member 1 —
    /// the unbonded tendon moving with the concrete like a reinforcing bar — and
    /// post-tensioned bonded is member 2 like its pre-tensioned brother.
    /// </summary>
    private static ZalroNo.Section.DesignCodes.Eurocode2.SLS.CrackWidthMemberType DeriveCrackWidthMemberType(ApplicationState state)
    {
        // An unprestressed member returns None before the system is looked at, so its stored
        // tendon system cannot reach the throwing arm.
        if (!state.Prestressing.IsPrestressed) return ZalroNo.Section.DesignCodes.Eurocode2.SLS.CrackWidthMemberType.None;
        // Both bonded systems map to the bonded-tendon type. The unbonded post-tensioned system
        // gets None, the same value an unprestressed member gets.
        return state.Prestressing.System switch
        {
            TendonSystem.PreTensioned => ZalroNo.Section.DesignCodes.Eurocode2.SLS.CrackWidthMemberType.PrestressedBondedTendons,
            TendonSystem.PostTensionedBonded => ZalroNo.Section.DesignCodes.Eurocode2.SLS.CrackWidthMemberType.PrestressedBondedTendons,
            TendonSystem.PostTensionedUnbonded => ZalroNo.Section.DesignCodes.Eurocode2.SLS.CrackWidthMemberType.None,
            var other => throw new InvalidOperationException($"Unhandled tendon system '{other.GetType().Name}'.")
        };
    }

    /// <summary>
    /// The drawn height of a hollow-core plank, or none.
    /// </summary>
    private static UnitsNet.Length? HollowCoreDepthFor(ApplicationState state) =>
        state.Geometry is HollowCoreGeometryState plank
            ? UnitsNet.Length.FromMillimeters(plank.OverallHeight)
            : null;

    /// <summary>
    /// The topping the shear reinforcement ratio is reckoned over: a slab strip's cast
    /// topping over the strip's width, or a hollow-core unit's own topping; no other
    /// shape carries one.
    /// </summary>
    private static ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearTopping? ShearToppingFor(ApplicationState state) =>
        state.Geometry.Match<ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearTopping?>(
            _ => null,
            _ => null,
            _ => null,
            _ => null,
            strip => strip.Topping is { } cast
                ? new ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearTopping.OnASlabStrip(
                    UnitsNet.Length.FromMillimeters(cast.Thickness_mm), UnitsNet.Length.FromMillimeters(strip.Width))
                : null,
            _ => null,
            plank => plank.Topping is { } cast
                ? new ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearTopping.OnAHollowCoreUnit(
                    UnitsNet.Length.FromMillimeters(cast.Thickness_mm))
                : null,
            _ => null);

    /// <summary>
    /// The per-bar detailing projection: every measured bar with its position and
    /// diameter, the default diameter, the section's laps and its links.
    /// </summary>
    private static DetailingReading DetailingOf(
        ApplicationState state,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex nationalAnnex)
    {
        // Bars are copied into a new array, so the reading holds the bar list as it stood at this
        // call. Laps take the shared None value when the state has none, and are otherwise passed
        // as first/second pairs. The links reading follows the stirrup kind: a closed link also
        // carries leg count and column zone, while smeared links do not.
        return new DetailingReading
        {
            Bars = state.Reinforcement.Bars.Select(b => new DetailingBar(b.Id, b.X, b.Y, b.Diameter)).ToArray(),
            DefaultBarDiameter_mm = state.Reinforcement.DefaultDiameter,
            Laps = state.Reinforcement.Laps.IsEmpty
                ? ZalroNo.Section.DesignCodes.Eurocode2.Detailing.SectionLaps.None
                : ZalroNo.Section.DesignCodes.Eurocode2.Detailing.SectionLaps.Of(state.Reinforcement.Laps.Select(lap => (lap.First, lap.Second))),
            Links = state.Stirrups.Match<LinksReading>(
                link => new LinksReading.ClosedLink
                {
                    IsEnabled = link.IsEnabled,
                    Diameter_mm = link.Diameter,
                    Spacing_mm = link.Spacing,
                    BendDiameter_mm = link.BendDiameter,
                    LegCount = link.LegCount,
                    ColumnZone = link.ColumnZone
                },
                links => new LinksReading.SmearedLinks
                {
                    IsEnabled = links.IsEnabled,
                    Diameter_mm = links.Diameter,
                    Spacing_mm = links.Spacing,
                    BendDiameter_mm = links.BendDiameter
                }),
            // The link steel the provided-quantity reading carries: the cage's own grade, never the main reinforcement's.
            LinkFyk = DesignCheckService.LinkGradeFykOf(state),
            // The cage the stirrup entity lays, read once, as a lazy thunk.
            PlacedCage = new Lazy<PlacedLinkCage?>(() =>
            {
                // A state with no placed cage gives a null reading. Otherwise only the cage's
                // transverse leg span is kept.
                var cage = DesignCheckService.PlacedCage(state);
                return cage is null ? null : new PlacedLinkCage(cage.TransverseLegSpan_mm);
            }),
            SectionWidth_mm = DesignCheckService.GetSectionWidth(state),
            HasMeasurableCoverElement = state.HasMeasurableCoverElement(),
            HasCapacityReinforcement = state.HasCapacityReinforcement(),
            MaxMomentOrConcentratedLoadRegion = state.DesignCheckSettings.MaxMomentOrConcentratedLoadRegion,
            NominalCover = new RequiredNominalCoverOf(
                state.ExposureClassParameters, nationalAnnex),
            ColumnBarRestraint = new ColumnBarRestraintOf(state),
            Wall = new Lazy<WallReading>(() => WallOf(state)),
            // The concrete body's outline in the member's own mm coordinates, polygon or traced: one topic a sweep of the checks asks once together, where one per check would trace the same custom curve again apiece.
            GrossOutline = new Lazy<NetTopologySuite.Geometries.Geometry>(
                () => SectionConcreteSurface.OutlineOf(state.Geometry)),
            PlacementRefusesTheSection = new Lazy<bool>(() => PlacementRefusesTheSection(state)),
            // Every layer's minimum clear spacing, under k1.
            SlabMinClearSpacing = new Lazy<(
                double Required_mm,
                double Outermost_mm, double Innermost_mm, double Centre_mm,
                ZalroNo.Section.DesignCodes.Eurocode2.Detailing.BarLayerRelation Relation)?>(
                () => SlabReinforcementLayerProjection.GoverningMinClearSpacing(
                    state.SlabReinforcement.Layers, state.Concrete.MaxAggregateSize_mm,
                    nationalAnnex.BarClearSpacingK1))
        };
    }

    /// <summary>
    /// Whether the buildability walk finds any fault with the section's placement.
    /// </summary>
    private static bool PlacementRefusesTheSection(ApplicationState state)
    {
        // The state is projected through SectionBuildInputs, and five of its parts go to the
        // buildability walk: member type, reinforcement, prestressing, slab reinforcement and
        // geometry. A single fault in the returned collection is enough to make this true.
        var inputs = SectionBuildInputs.From(state);
        return ReinforcementValidityProvider.ComputeBuildability(inputs.MemberType,
            inputs.Reinforcement, inputs.Prestressing, inputs.SlabReinforcement, inputs.Geometry).Count > 0;
    }

    /// <summary>
    /// The null-conditional makes the whole reading null when WallOutline.Of finds no wall outline
    /// in the geometry. A rectangular wall reads its faces from the bars, and a slab strip reads
    /// them from its layers.
    /// </summary>
    private static WallReading? WallOf(ApplicationState state) =>
        DesignCheckService.WallOutline.Of(state.Geometry)?.Match(
            r => RectangularWallFaces(r, state.Reinforcement.Bars),
            strip => SlabStripFaces(strip, state.SlabReinforcement.Layers));

    private static WallReading SlabStripFaces(
        SlabStripGeometryState strip, IReadOnlyList<SlabReinforcementLayer> all)
    {
        // Layers are assigned to this face by FaceOf from their depth and the strip height. Area
        // sums their per-metre areas, and spacing is the largest layer spacing. The nullable cast
        // makes Max return null for a face with no layer instead of throwing, so an empty face
        // reads as area 0 with null spacing.
        WallFace Face(SlabFace face)
        {
            var layers = all.Where(l =>
                SlabReinforcementLayerProjection.FaceOf(l.Depth_Y_mm, strip.Height) == face).ToList();
            return new WallFace(layers.Sum(l => l.AsPerMetre_mm2),
                layers.Max(l => (double?)l.Spacing_mm));
        }

        // The faces are listed bottom first, then top, with the strip height standing as the wall
        // thickness.
        return new WallReading(strip.Height, [Face(SlabFace.Bottom), Face(SlabFace.Top)]);
    }

    private static WallReading RectangularWallFaces(
        RectangularGeometryState rectangle, IReadOnlyList<ReinforcementBarState> bars)
    {
        // The longer side is the wall's length. A 1000 by 200 rectangle is horizontal, so its
        // thickness is 200 and bars are split by Y. A square is not horizontal and splits by X.
        var horizontal = rectangle.Width > rectangle.Height;
        var thickness = Math.Min(rectangle.Width, rectangle.Height);
        // Across the thickness and along the length, whichever way the wall stands.
        double across(ReinforcementBarState b) => horizontal ? b.Y : b.X;
        double along(ReinforcementBarState b) => horizontal ? b.X : b.Y;

        WallFace Face(Func<ReinforcementBarState, bool> on)
        {
            // Positions along the length are sorted so that neighbouring differences give the
            // gaps, and the largest gap is the face's spacing. Bars at 0, 150 and 350 give gaps of
            // 150 and 200, so the spacing is 200. With one bar or none, Zip yields no pairs and
            // Max over nullable doubles gives null.
            var rows = bars.Where(on).Select(along).Order().ToList();
            // Area sums the catalogue area of every bar on the face, looked up by diameter. The
            // same filter runs again here, so area and spacing cover the same bars.
            return new WallFace(bars.Where(on).Sum(b => ReinforcementBarCatalog.BarAreaMm2(b.Diameter)),
                rows.Zip(rows.Skip(1), (a, b) => (double?)(b - a)).Max());
        }

        // Each bar's raw coordinate across the wall is compared with half the thickness. Below it
        // the bar goes to the first face; at or above it, to the second. With thickness 200, a bar
        // at 100 goes to the second face.
        return new WallReading(thickness,
        [
            Face(b => across(b) < thickness / 2d),
            Face(b => across(b) >= thickness / 2d)
        ]);
    }

    /// <summary>
    /// Maps each restraint condition to its engine reading field by field. The edge mechanism's end
    /// factors are optional and map through EndOf only when present, while an end-restrained
    /// condition carries them as a matter of course. Neither switch has a default arm, so an
    /// unnamed condition or edge kind throws at run time.
    /// </summary>
    private static RestraintReading RestraintOf(RestraintCondition condition) => condition switch
    {
        RestraintCondition.None => new RestraintReading.None(),
        RestraintCondition.EdgeMechanism edge => new RestraintReading.EdgeMechanism
        {
            EarlyAgeCrackingAge_days = edge.EarlyAgeCrackingAge_days,
            T1_degC = edge.T1_degC,
            Edge = edge.Edge switch
            {
                EdgeFactors.EnEdge en => new RestraintEdgeReading.EnEdge(en.R_ax),
                EdgeFactors.CiriaEdge ciria => new RestraintEdgeReading.CiriaEdge(
                    ciria.R1, ciria.R2, ciria.R3, ciria.Aggregate)
            },
            T2_degC = edge.T2_degC,
            End = edge.EndMechanismFactors is { } end ? EndOf(end) : null
        },
        RestraintCondition.EndRestrained ends => new RestraintReading.EndRestrained
        {
            EarlyAgeCrackingAge_days = ends.EarlyAgeCrackingAge_days,
            T1_degC = ends.T1_degC,
            End = EndOf(ends.End)
        },
        RestraintCondition.InternallyRestrained internally => new RestraintReading.InternallyRestrained
        {
            EarlyAgeCrackingAge_days = internally.EarlyAgeCrackingAge_days,
            T1_degC = internally.T1_degC,
            DeltaT_degC = internally.Internal.DeltaT_degC,
            Aggregate = internally.Internal.Aggregate
        }
    };

    /// <summary>
    /// An EN end carries no values. A CIRIA end carries its restraint factor, either known with its
    /// value or unknown, together with its aggregate.
    /// </summary>
    private static RestraintEndReading EndOf(EndFactors end) => end switch
    {
        EndFactors.EnEnd => new RestraintEndReading.EnEnd(),
        EndFactors.CiriaEnd ciria => new RestraintEndReading.CiriaEnd(ciria.Restraint switch
        {
            EndRestraintFactor.Known known => new EndRestraintFactorReading.Known(known.R_end),
            EndRestraintFactor.Unknown => new EndRestraintFactorReading.Unknown()
        }, ciria.Aggregate)
    };

    /// <summary>
    /// The creep basis the run checks under: a computed coefficient, with losses for a
    /// prestressed member whose losses are computed, or the stated one.
    /// </summary>
    private static CreepBasis CreepOf(ApplicationState state)
    {
        // With automatic creep on, the basis splits on whether losses are computed. With it off,
        // the stated basis is used whatever the prestress.
        if (state.CreepShrinkage.IsCreepAutoCalculation)
        {
            var prestressing = state.Prestressing;
            // Both conditions must hold for ComputedWithLosses. A prestressed member with losses
            // not marked Computed, or an unprestressed member, gets plain Computed.
            return prestressing is { IsPrestressed: true, Losses: LossDetermination.Computed }
                ? new CreepBasis.ComputedWithLosses()
                : new CreepBasis.Computed();
        }
        return new CreepBasis.Stated();
    }

    /// <summary>
    /// One loading condition split per case, keyed by the case, over the basic loads
    /// looked up once for the run.
    /// </summary>
    private static System.Collections.Immutable.ImmutableDictionary<
        Guid, ZalroNo.Section.DesignCodes.Loads.LoadingConditionSplit> SplitsAcross(
        IEnumerable<LoadCombinationState> cases, ApplicationState state)
    {
        // Basic loads are keyed by id once, so each case's split looks them up without scanning
        // the list again. ToDictionary throws if two basic loads share an id.
        var loads = state.BasicLoads.Items.ToDictionary(b => b.Id);
        // ToImmutableDictionary likewise throws if two load cases share an id. Each case's split
        // is built eagerly here once the Lazy in For runs.
        return cases.ToImmutableDictionary(
            lc => lc.Id,
            lc => LoadingConditionSplitOf.Of(lc, loads, state.MemberType));
    }

    internal static ExposureReading ExposureOf(
        this ExposureClassParametersState parameters,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex nationalAnnex)
    {
        // The durability input is derived once and used both for the annex's crack safety factor
        // lookup and in the returned reading.
        var durability = parameters.ToDurabilityInput();
        // The manual crack-width control is set to the exposure-class kind whether or not the
        // parameters are automatic.
        var control = new ManualMaxCrackWidthControl.ExposureClassSettings();
        // A stated zeta needs the parameters to be manual and to carry a manual factor. The
        // annex's own factor and its reference are then read now and carried alongside it. In
        // automatic mode, or with no manual factor, the reading defers to the annex without
        // calling it here.
        CrackSafetyFactorReading zeta = parameters is { IsAutomatic: false, ManualZetaFactor: { } manualZeta }
            ? new CrackSafetyFactorReading.Stated(
                manualZeta,
                new AnnexCrackSafetyFactor(
                    nationalAnnex.GetCrackSafetyFactor(parameters.ExposureClass, durability),
                    nationalAnnex.CrackSafetyFactorReference))
            : new CrackSafetyFactorReading.FromTheAnnex();

        return new ExposureReading(
            parameters.ExposureClass,
            parameters.FreezeThawClass,
            parameters.IsAutomatic,
            parameters.ManualMaxCrackWidth_mm,
            durability,
            control,
            zeta);
    }

    /// <summary>
    /// Three checks take per-check overrides here: crack width, decompression and minimum
    /// crack-control reinforcement. The deactivated list passes through as stored.
    /// </summary>
    private static CheckSettings SettingsOf(DesignCheckSettingsState settings) => new(
        Deactivated: settings.DeactivatedChecks,
        CrackWidth: settings.Overrides(OverridableCheck.CrackWidth),
        Decompression: settings.Overrides(OverridableCheck.Decompression),
        MinReinforcementCrackControl: settings.Overrides(OverridableCheck.MinReinforcementCrackControl));

    private static TendonSpacingReading? TendonSpacingOf(ApplicationState state, StrandDetailing strandDetailing)
    {
        // An unprestressed member gives null. The rule depends only on the tendon system, and the
        // supplier case returns before the layout is examined, so that case cannot reach the
        // throwing arm.
        var p = state.Prestressing;
        if (!p.IsPrestressed) return null;
        var spacingRule = TendonSpacingProjection.Rule(p.System);
        // Where the strands are left to the supplier, the check reads the supplier's positions.
        if (state.LeavesItsStrandsToTheSupplier(strandDetailing)) return new TendonSpacingReading.SuppliersPositions(spacingRule);
        // A discrete layout reads the placed strand disks. A smeared slab reads the governing
        // tendon spacing, which takes the maximum aggregate size into account. Any other layout
        // throws, naming its runtime type.
        return p.Layout switch
        {
            DiscreteStrands discrete => new TendonSpacingReading.Discrete(spacingRule, TendonSpacingProjection.Disks(p)),
            SmearedSlabStrands => new TendonSpacingReading.SmearedSlab(spacingRule,
                TendonSpacingProjection.GoverningSlabTendonSpacing(p, state.Concrete.MaxAggregateSize_mm)),
            var unknown => throw new InvalidOperationException($"Unhandled prestress layout '{unknown.GetType().Name}'.")
        };
    }

    private static TendonReading TendonsOf(ApplicationState state)
    {
        var p = state.Prestressing;
        // GradeByName resolves the stored strand grade name, and both characteristic strengths
        // below come from it in MPa.
        var grade = EC2PrestressingSteel.GradeByName(p.StrandGrade);
        // The premises give the sources of the initial stress and of the strength at transfer,
        // carried as they are into the reading.
        var premises = PrestressPremises.For(p);
        // The tendons are placed across the section's overall width.
        var width_mm = state.Geometry.OverallWidth;
        return new TendonReading
        {
            Tensioning = TensioningOf(p.System),
            Fpk = UnitsNet.Pressure.FromMegapascals(grade.Fpk_MPa),
            Fp01k = UnitsNet.Pressure.FromMegapascals(grade.Fp01k_MPa),
            InitialStressSource = premises.InitialStress,
            StrengthAtTransferSource = premises.StrengthAtTransfer,
            ReleaseTensileStrength_MPa = p.ReleaseTensileStrength_MPa,
            Placements = PlacementsOf(p, width_mm),
            Levels = LevelsOf(p, width_mm)
        };
    }

    private static System.Collections.Immutable.ImmutableArray<PlacedTendon> PlacementsOf(PrestressingState p, double width_mm)
    {
        // A discrete layout has one strand diameter; a smeared slab layout has one per layer.
        Func<Guid, double> nominalStrandDiameterOf_mm = p.Layout.Match<Func<Guid, double>>(
            discrete => _ => discrete.IndividualStrandDiameter_mm,
            smeared => layerId => smeared.Layers.Single(layer => layer.Id == layerId).Diameter_mm);
        // Each tendon's outline radius is half the occupied width that StrandFootprint gives for
        // the system and that strand's diameter, so an occupied width of 15.2 gives 7.6. For a
        // smeared layout the diameter comes from Single on the layer id, which throws if the id
        // matches no layer or more than one.
        return p.Layout.ResolvePlacements(width_mm)
            .Select(tendon =>
            {
                // Half the strand's occupied width is the wall half-width the placement carries.
                var (occupiedWidth_mm, _) = ReinforcementOccupancy.StrandFootprint(p.System, nominalStrandDiameterOf_mm(tendon.StrandId));
                return new PlacedTendon(
                    tendon.StrandId, tendon.X, tendon.Y,
                    tendon.Area_mm2, OutlineRadius_mm: occupiedWidth_mm / 2d);
            }).ToImmutableArray();
    }

    /// <summary>
    /// One named entry per tendon level; a discrete layout names each arranged tendon
    /// package and a slab names its strand layers.
    /// </summary>
    private static System.Collections.Immutable.ImmutableArray<NamedTendon> LevelsOf(
        PrestressingState prestressing, double width_mm) =>
        prestressing.Layout.TendonLevels(width_mm)
            .Select(level => new NamedTendon(level.Id, level.Name)).ToImmutableArray();

    /// <summary>
    /// The carried plank's own walks, read once: its outline, full height and width, its
    /// area expression, its placed strands, its strength read off the prestressing steel,
    /// and the bars its reinforcement carries — each one's position and area read while
    /// the live state is to hand.
    /// </summary>
    internal static HollowCorePlank PlankOf(
        this HollowCoreGeometryState plank, PrestressingState prestressing, ReinforcementState reinforcement)
    {
        // Placements and levels are resolved at the plank's own overall width, not the state's
        // geometry width. The bars are copied into an array of fire bars with catalogue areas, so
        // the plank holds them as they stood at this call.
        var grade = EC2PrestressingSteel.GradeByName(prestressing.StrandGrade);
        return new HollowCorePlank(
            new ZalroNo.Section.DomainObjects.Geometry.ConcreteBody.Whole(plank.Resolve()),
            plank.OverallHeight, plank.OverallWidth, plank.AreaExpr,
            PlacementsOf(prestressing, plank.OverallWidth), LevelsOf(prestressing, plank.OverallWidth),
            UnitsNet.Pressure.FromMegapascals(grade.Fpk_MPa),
            UnitsNet.Pressure.FromMegapascals(grade.Fp01k_MPa),
            CutOpensACore(plank))
        { Bars = reinforcement.Bars.Select(b => new FireBar(b.X, b.Y,
            ZalroNo.DesignCodes.Reinforcement.ReinforcementBarCatalog.BarAreaMm2(b.Diameter)))
              .ToImmutableArray() };
    }

    /// <summary>
    /// Whether the citation's cut opens a core — the count the fitting's chart banks on,
    /// read once and carried to where the reduced-height probes are taken without the
    /// live state.
    /// </summary>
    private static bool CutOpensACore(HollowCoreGeometryState plank)
    {
        // Two lookups must both succeed, a citation with a cut and then a cited profile, and a
        // missing one returns false. The fitting slab is built from profile and cut. Only a slab
        // with one or more opened cores gives true, and a null slab gives false.
        var cut = GeometryOriginStandings.CitationOf(plank)?.Cut;
        if (cut is null) return false;
        var profile = GeometryOriginStandings.CitedProfile(plank);
        if (profile is null) return false;
        return ZalroNo.Section.PrefabCatalog.FittingSlab.Of(profile, cut).SlabOrNull is { CoresOpened: > 0 };
    }

    private sealed record RequiredNominalCoverOf(
        ExposureClassParametersState Parameters,
        ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.IEurocode2NationalAnnex NationalAnnex)
        : IRequiredNominalCover
    {
        /// <summary>
        /// The exposure parameters and annex are held so the engine can ask for the required cover
        /// at any outermost diameter later. A null diameter is passed on unchanged to the cover
        /// service.
        /// </summary>
        public double Required_mm(double? outermostDiameter_mm) =>
            CoverAdequacyService.GetRequiredNominalCover_mm(Parameters, NationalAnnex, outermostDiameter_mm);
    }

    private sealed record ColumnBarRestraintOf(ApplicationState State) : IColumnBarRestraint
    {
        /// <summary>
        /// The compressed bars are found for the given section, member type, eccentricity mode and
        /// ULS cases. Their farthest distance from a held bar is then measured against the placed
        /// cage with the given leg count. A state without a placed cage throws
        /// UnreachableException.
        /// </summary>
        public double FarthestFromAHeldBar_mm(
            ZalroNo.Section.Analysis.ConcreteSection section, int legs,
            IEnumerable<ZalroNo.Section.DesignCodes.Checks.IDesignCase> ulsCases) =>
            ColumnBarRestraint.FarthestFromAHeldBar_mm(
                State.Reinforcement.Bars,
                ColumnBarRestraint.CompressedBars(
                    section, State.Reinforcement.Bars, State.MemberType,
                    State.DesignCheckSettings.MinimumEccentricityMode, ulsCases),
                DesignCheckService.PlacedCage(State)
                    ?? throw new System.Diagnostics.UnreachableException(
                        "A column's links row measures only a placed cage."),
                legs);
    }

    private sealed record SlabThroughTensionOf(IReadOnlyList<SlabReinforcementLayer> Layers)
        : ISlabLayerThroughTension
    {
        /// <summary>
        /// The stored layers and the engine's section, height, tension face and depth rule go
        /// straight to the projection. Its nullable primary and other layer pair is returned as
        /// given.
        /// </summary>
        public ((double Near_mm, double Far_mm, double AsPerMetre_mm2, double Spacing_mm)
            Primary, (double Near_mm, double Far_mm, double AsPerMetre_mm2, double Spacing_mm) Other)?
            CrackControl(
                ZalroNo.Section.Analysis.ConcreteSection section, double sectionHeight_mm,
                ZalroNo.Section.Analysis.TensionFace tensionFace,
                ZalroNo.Section.DesignCodes.Eurocode2.SLS.EffectiveTensionDepthRule depthRule) =>
            SlabReinforcementLayerProjection.ThroughTensionCrackControl(
                Layers, section, sectionHeight_mm, tensionFace, depthRule);
    }

    private sealed record PublishedResistanceOf(ApplicationState State) : IPublishedResistance
    {
        /// <summary>
        /// Both comparisons run against the state captured when the facts were built. The engine
        /// passes in its own computed value, here the shear capacity result.
        /// </summary>
        public PublishedResistanceComparison ForShear(
            ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength.ShearCapacityResult ours) =>
            PublishedResistanceProjection.ForShear(State, ours);

        /// <summary>
        /// For moment, the computed torque value and the ULS design actions are both handed to the
        /// projection along with the captured state.
        /// </summary>
        public PublishedResistanceComparison ForMoment(
            ZalroNo.Section.DomainObjects.Expressions.CalcValue<UnitsNet.Torque> ours,
            ZalroNo.Section.DesignCodes.Loads.UlsDesignActions actions) =>
            PublishedResistanceProjection.ForMoment(State, ours, actions);
    }

    /// <summary>
    /// Junctions come from the geometry. The transverse bars are null when FlangeBarsOf gives none;
    /// otherwise the bar area by diameter, spacing, yield strength, diameter and label become
    /// UnitsNet quantities.
    /// </summary>
    private static WebFlangeReading WebFlangeOf(ApplicationState state)
    {
        // The flange's own transverse bars, read straight to the junction formula's symbols.
        var barsRaw = StirrupState.FlangeBarsOf(state.Stirrups);
        return new WebFlangeReading
        {
            Junctions = JunctionsOf(state.Geometry),
            TransverseBars = barsRaw is not null
                ? new FlangeTransverseBars(
                    UnitsNet.Area.FromSquareMillimeters(
                        ZalroNo.DesignCodes.Reinforcement.ReinforcementBarCatalog.BarAreaMm2(barsRaw.Diameter)),
                    UnitsNet.Length.FromMillimeters(barsRaw.Spacing),
                    UnitsNet.Pressure.FromMegapascals(barsRaw.Grade.Fyk_MPa),
                    UnitsNet.Length.FromMillimeters(barsRaw.Diameter), barsRaw.Label)
                : null
        };
    }

    /// <summary>
    /// A section's web-to-flange junctions: a T's one flange above its web, an inverted
    /// T's one flange below, a girder's top and bottom flanges; a rectangle, circle, slab
    /// strip or hollow-core unit declares none, and a custom outline is traced.
    /// </summary>
    internal static FlangeJunctions JunctionsOf(GeometryState geometry) => geometry.Match<FlangeJunctions>(
        _ => new FlangeJunctions.Declared([]),
        _ => new FlangeJunctions.Declared([]),
        t => new FlangeJunctions.Declared([new FlangeJunction("flange",
            Mm(t.FlangeWidth), Mm(t.WebWidth), Mm(t.FlangeThickness),
            Mm(t.WebDepth), Mm(t.WebDepth + t.FlangeThickness),
            FlangeIsAtTop: true, Mm((t.FlangeWidth - t.WebWidth) / 2d), Mm((t.FlangeWidth - t.WebWidth) / 2d))]),
        t => new FlangeJunctions.Declared([new FlangeJunction("flange",
            Mm(t.FlangeWidth), Mm(t.WebWidth), Mm(t.FlangeThickness),
            UnitsNet.Length.Zero, Mm(t.FlangeThickness),
            FlangeIsAtTop: false, Mm(t.LeftLedge), Mm(t.LeftLedge))]),
        _ => new FlangeJunctions.Declared([]),
        i =>
        {
            // A girder's dimensions come from the table for its girder type, and the overall width
            // is the one value read off the state. Heights in every junction are measured up from
            // the bottom: a T's flange spans web depth to web depth plus thickness, and an
            // inverted T's spans zero to thickness.
            var (topFlangeWidth, bottomFlangeWidth, webWidth, topFlangeDepth,
                upperTaperDepth, webDepth, lowerTaperDepth, bottomFlangeDepth) =
                IGirderGeometryState.GetDimensions(i.GirderType);
            // Both flanges share the outer ledge measured from the web to the overall width.
            var outerLedge_mm = Mm(i.OverallWidth / 2d - webWidth / 2d);
            // The top flange's underside is the sum of everything below it. A bottom flange of
            // 150, lower taper 100, web 500 and upper taper 50 give 800, so a 100 top flange spans
            // 800 to 900.
            var belowTopFlange = bottomFlangeDepth + lowerTaperDepth + webDepth + upperTaperDepth;
            // Each girder flange's last value is half its width beyond the web. A 1000 flange on a
            // 300 web gives 350, computed the same way as both of a T's final values. The bottom
            // flange starts at zero.
            return new FlangeJunctions.Declared([
                new FlangeJunction("top flange", Mm(topFlangeWidth), Mm(webWidth), Mm(topFlangeDepth),
                    Mm(belowTopFlange), Mm(belowTopFlange + topFlangeDepth), FlangeIsAtTop: true, outerLedge_mm,
                    Mm((topFlangeWidth - webWidth) / 2d)),
                new FlangeJunction("bottom flange", Mm(bottomFlangeWidth), Mm(webWidth), Mm(bottomFlangeDepth),
                    UnitsNet.Length.Zero, Mm(bottomFlangeDepth), FlangeIsAtTop: false, outerLedge_mm,
                    Mm((bottomFlangeWidth - webWidth) / 2d))
            ]);
        },
        _ => new FlangeJunctions.Declared([]),
        _ => new FlangeJunctions.Traced());

    private static UnitsNet.Length Mm(double millimetres) =>
        UnitsNet.Length.FromMillimeters(millimetres);

    /// <summary>
    /// The bond factor depends on whether the system is pre-tensioned and on fck. A discrete layout
    /// uses its single strand diameter, while a smeared slab uses its smallest layer diameter, so
    /// layers of 9.3 and 12.5 give 9.3. A smeared layout with no layers gives null.
    /// </summary>
    private static StrandBond StrandBondOf(PrestressingState prestressing, ZalroNo.Section.DomainObjects.Materials.ConcreteGrade grade) =>
        prestressing.Layout.Match(
            discrete => new StrandBond(
                ZalroNo.Section.DesignCodes.Eurocode2.SLS.EC2CrackWidthCalculator.xi_bond_strands(
                    prestressing.System is TendonSystem.PreTensioned, grade.Fck_MPa),
                discrete.IndividualStrandDiameter_mm),
            smeared => smeared.Layers.Count == 0 ? null : new StrandBond(
                ZalroNo.Section.DesignCodes.Eurocode2.SLS.EC2CrackWidthCalculator.xi_bond_strands(
                    prestressing.System is TendonSystem.PreTensioned, grade.Fck_MPa),
                smeared.Layers.Min(layer => layer.Diameter_mm)));
}
