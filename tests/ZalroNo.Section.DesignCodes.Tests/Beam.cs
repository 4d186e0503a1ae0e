/*
 * Builds the reinforced-beam fixture and runs the whole check catalogue on it. A caller passes
 * load cases, and optionally a function that edits the default project facts. Input evaluates
 * elastic stresses for every serviceability case and gathers the engine input, and Run hands it to
 * SectionCheckEngine.RunSection. Row and Ratio then let a test pick one result row and read its
 * utilisation. The section is built once behind a Lazy and shared by every test. Facts gives the
 * engine a plain beam: not prestressed, no links in the detailing, fire design off.
 */
using System.Collections.Immutable;
using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.DesignCodes.Eurocode2.Materials;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Checks.Profiling;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.DesignCodes.Tests;

/// <summary>One load case: its forces in kN and kNm.</summary>
internal sealed record Case(string Name, LimitState LimitState, double N_kN = 0, double Mx_kNm = 0, double Vy_kN = 0,
    double T_kNm = 0, double My_kNm = 0, double Vx_kN = 0) : IDesignCase, IForceComponents
{
    /// <summary>
    /// A new Guid is drawn for each constructed case. A `with` copy keeps the same Id, but two
    /// cases built separately with equal forces get different Ids and so do not compare equal.
    /// Input keys its stress dictionaries by this Id.
    /// </summary>
    public Guid Id { get; } = Guid.NewGuid();
    /// <summary>
    /// The record supplies its own force components, so the kN and kNm values above are the forces
    /// the engine reads.
    /// </summary>
    public IForceComponents Forces => this;
    public bool IsFireCombination { get; init; }
    /// <summary>
    /// A new AtTheSection value is made on each read.
    /// </summary>
    public TensileShiftSource TensileShift => new TensileShiftSource.AtTheSection();
}

/// <summary>
/// A 300 × 500 mm C30/37 beam with 3 Ø20 B500B bars (942 mm²) at 50 mm above the soffit (d = 450 mm), built as
/// ZalroNo.Section.Analysis's own tests build it (f_cd = 30/1.5 = 20 MPa, E_c = 33 GPa, E_s = 200 GPa), and the engine's input around it
/// as ZalroNo.Section.Core's EngineInputs.For/Facts fill it for a reinforced beam under the general annex. Runs the catalogue through
/// SectionCheckEngine.RunSection the way ZalroNo.Section.Core's DesignCheckService.CheckEveryRowAsync calls it.
/// </summary>
internal static class Beam
{
    /// <summary>
    /// Millimetres. The bar centroids sit at Cover + BarDiameter/2 = 40 + 10 = 50 mm above the
    /// soffit, which gives d = 500 − 50 = 450 mm.
    /// </summary>
    public const double B = 300, H = 500, Cover = 40, BarDiameter = 20;

    /// <summary>
    /// Fcd(30, 1.0, 1.5) is 30·1.0/1.5 = 20 MPa. The 0.8 and 1.0 of the rectangular block are the
    /// factors the bending test uses, 0.8·x·b·fcd.
    /// </summary>
    private static readonly Material Concrete = StandardMaterials.Concrete.Create(
        StandardMaterials.Concrete.Named("C30/37")!, Ec2_2004StressBlock.Fcd(Pressure.FromMegapascals(30), 1.0, 1.5),
        new ConcreteUlsBlock.Rectangular(0.8, 1.0, 0, new ConcreteUlsBlock.ParabolaRectangle(0.002, 0.0035, 2)),
        Pressure.FromGigapascals(33));

    /// <summary>
    /// Three bars of 314.16 mm² (π·20²/4) with 40 mm cover at the bottom and sides, for 942.5 mm²
    /// in all. The steel uses γs = 1.15.
    /// </summary>
    public static readonly Lazy<ConcreteSection> Section = new(() => new ConcreteSection(SectionFactory.CreateRectangularSection(
        Concrete,
        StandardMaterials.Reinforcement.Create(new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default),
            ColdWorkedCompressionSource.En1992, 1.15),
        new RectangularSectionConfig { Width = Length.FromMillimeters(B), Height = Length.FromMillimeters(H) },
        bottomReinforcement: ReinforcementConfig.WithBottomCover(3, Area.FromSquareMillimeters(314.16), Length.FromMillimeters(B),
            Length.FromMillimeters(Cover), Length.FromMillimeters(Cover)))));

    /// <summary>Ø8 two-leg links at the given spacing (A_sw = 2·50.27 = 100.5 mm², f_ywk = 500 MPa).</summary>
    public static ProvidedShearReinforcement Links(double spacing_mm) => new(
        Area.FromSquareMillimeters(2 * Math.PI * 8 * 8 / 4), Length.FromMillimeters(spacing_mm), Pressure.FromMegapascals(500),
        Length.FromMillimeters(B - 2 * Cover - 8));

    /// <summary>
    /// The default beam at the code-derived C30/37 grade (fck = 30).
    /// </summary>
    public static IReadOnlyList<DesignCheckResult> Run(IReadOnlyList<Case> cases, Func<ProjectFacts, ProjectFacts>? facts = null) =>
        Run(Section.Value, ConcreteGrade.CodeDerived("C30/37", 30), cases, facts);

    /// <summary>The engine's input for <paramref name="section"/> as ZalroNo.Section.Core's EngineInputs.For builds it, and the run.</summary>
    public static IReadOnlyList<DesignCheckResult> Run(ConcreteSection section, ConcreteGrade grade, IReadOnlyList<Case> cases,
        Func<ProjectFacts, ProjectFacts>? facts) =>
        SectionCheckEngine.RunSection(Input(section, grade, cases, facts), new StageContext.Persistent(28), new BendingRanking.ExactSolves(),
            computesFireRows: false, new NoProfiler(), new RichResultsBuilder(), CancellationToken.None);

    /// <summary>
    /// Exposed so tests can call single engine methods, such as MemberBearingLength or
    /// RunRowsTheLinksResist, on the same input.
    /// </summary>
    public static SectionCheckInput Input(IReadOnlyList<Case> cases) =>
        Input(Section.Value, ConcreteGrade.CodeDerived("C30/37", 30), cases, null);

    /// <summary>
    /// The facts function runs after Facts builds the defaults. A caller's `with` edits therefore
    /// replace defaults, and they also decide the member type used for the design actions below.
    /// </summary>
    private static SectionCheckInput Input(ConcreteSection section, ConcreteGrade grade, IReadOnlyList<Case> cases,
        Func<ProjectFacts, ProjectFacts>? facts)
    {
        var code = Eurocode2DesignCode.CreateGeneral();
        // A null function leaves the default facts unchanged.
        var project = (facts ?? (f => f))(Facts(code.NationalAnnex, section));
        var memberType = project.MemberType;
        // Only cases outside ULS, EQU and ACC get an elastic stress field. With a single ULS case
        // both dictionaries come out empty, and a serviceability row then reports its combination
        // as missing input.
        var outcomes = cases.Where(c => c.LimitState is not (LimitState.ULS or LimitState.EQU or LimitState.ACC))
            .ToImmutableDictionary(c => c.Id, c =>
            {
                // Turns the case forces into design actions for the member type. A hollow-core
                // override therefore changes what is evaluated here as well.
                var a = DesignActions.For(c, memberType);
                // Cast to the base type so the dictionary's value type is SlsCaseOutcome, as
                // CaseOutcomes expects.
                return (SlsCaseOutcome)new SlsCaseOutcome.Evaluated(section.CalculateStresses(a.N, a.Mx, a.My));
            });
        // Every ranked case is checked at the after-all-losses prestress instant. Bond,
        // characteristic and loading-split readings resolve to null.
        return new SectionCheckInput
        {
            DesignCode = code,
            LoadCases = cases,
            Ranked = new RankedCases.Every(),
            ConcreteGrade = grade,
            AxisLetters = new SectionAxisLetters("y", "z"),
            Section = section,
            Stress = outcomes.ToImmutableDictionary(kv => kv.Key, kv => ((SlsCaseOutcome.Evaluated)kv.Value).Field),
            CaseOutcomes = outcomes,
            Prestress = null!,
            SectionRefusal = null,
            Kind = new SectionCheckInput.BasisKind.Run(),
            PrestressInstant = new PrestressInstant.AfterAllLosses(),
            BondReadings = new Lazy<BondBounds?>(() => null),
            CharacteristicReadings = new Lazy<CharacteristicBounds?>(() => null),
            Project = project,
            StrandBond = null!,
            LoadingSplits = new Lazy<ImmutableDictionary<Guid, LoadingConditionSplit>?>(() => null),
            EarlierCrack = new EarlierCrack.None(),
            DesignParabola = new Lazy<ZalroNo.Section.DomainObjects.StressStrainProfiles.ParabolicRectangularProfile?>(() => null),
            QuasiPermanent = new Lazy<QuasiPermanentSection?>(() => new QuasiPermanentSection.AsBuilt()),
            Reach = new SectionCheckInput.UltimateReach.EveryCase(),
        };
    }

    /// <summary>
    /// Also used by HollowCore through Run, which edits the result with `with`.
    /// </summary>
    public static ProjectFacts Facts(IEurocode2NationalAnnex annex, ConcreteSection section)
    {
        // One detailing bar per lumped bar at its centroid in millimetres, each with a new Guid
        // per call. The same array feeds the detailing and fire readings.
        var bars = section.LumpedReinforcementGeometries
            .Select(b => new DetailingBar(Guid.NewGuid(), b.Centroid.X.Millimeters, b.Centroid.Y.Millimeters, BarDiameter)).ToArray();
        // One default durability input is shared by the cover calculation and the exposure
        // reading, so both read the same values.
        var durability = new DurabilityInputParameters();
        // The governing cover for the 40 mm, Ø20 bottom bars in XC1 under the given annex. It is
        // wrapped into the Cover reading below.
        var cover = CoverAdequacyCalculator.ComputeGoverning(
            [new CoverElement(Length.FromMillimeters(Cover), Length.FromMillimeters(BarDiameter), "bottom bars")],
            ExposureClass.XC1, durability, annex);
        // The drying notional size works out to 2·300·500/(2·(300 + 500)) = 187.5 mm. TotalBarArea
        // is 3·314.16 = 942.48 mm². CotTheta = 2.5 is the value the link-shear hand calculation
        // uses.
        return new ProjectFacts
        {
            MemberType = MemberType.Beam,
            Shape = SectionShape.Rectangular,
            IsPrestressed = false,
            SectionHeight_mm = H,
            HasReinforcement = true,
            BarsInTheLinksBend = new HashSet<Guid>(),
            ReinforcementFyk = Pressure.FromMegapascals(500),
            ReinforcementEs = Pressure.FromGigapascals(200),
            ReinforcementBond = new BondCondition(BondType.HighBond, ProfiledBarBondSource.En1992),
            CementClass = CementClass.Normal,
            MaxAggregateSize_mm = 16,
            Creep = new CreepBasis.Stated(),
            CreepLoadingAge_days = 28,
            Exposure = new ExposureReading(ExposureClass.XC1, null, true, null, durability,
                new ManualMaxCrackWidthControl.ExposureClassSettings(), new CrackSafetyFactorReading.FromTheAnnex()),
            CrackWidthMemberType = CrackWidthMemberType.None,
            CrackWidthCovers = new Lazy<CrackWidthCoverReading>(() =>
                new CrackWidthCoverReading.Measured(new MemberNominalCovers(Length.FromMillimeters(Cover), null))),
            Cover = new Lazy<CoverReading>(() => new CoverReading.EveryItem(cover)),
            TendonSpacing = new Lazy<TendonSpacingReading>(() => null!),
            TestEvidence = null!,
            SpallingAtRelease = new SpallingAtRelease.Checked(),
            SlabLayers = [],
            Plank = new Lazy<HollowCorePlank>(() => null!),
            Settings = new CheckSettings(ImmutableSortedSet<DesignCheckType>.Empty, CheckOverrides.Default, CheckOverrides.Default, CheckOverrides.Default),
            UlsLoadPath = UlsLoadPath.Proportional,
            BeyondMidDepthCracking = BeyondMidDepthCracking.DeterminedNotPossible,
            CrackWidthStrainLevel = CrackWidthStrainLevel.Reinforcement,
            HollowCoreWebShearMethod = HollowCoreWebShearMethod.En1168Simplified,
            MinimumEccentricity = MinimumEccentricityMode.NotApplied,
            CotTheta = 2.5,
            UncrackedShear = new UncrackedShear.Off(),
            ShearAggregate = new ShearAggregate(Length.FromMillimeters(16), false),
            LinkDuctility = new DuctilityClass.B(),
            DistanceFromMemberEnd = null,
            HollowCoreDepth = null,
            Topping = null!,
            StirrupsY = new Lazy<ProvidedShearReinforcement>(() => null!),
            StirrupsX = new Lazy<ProvidedShearReinforcement>(() => null!),
            MultiLegClosedLinks = false,
            GrossArea_mm2 = B * H,
            PublishedResistance = null!,
            Fire = new FireDesign.Off(),
            FireSection = new Lazy<FireSectionReading>(() => new FireSectionReading
            {
                Outline = new FireOutline.Rectangle(B, H),
                Support = SupportCondition.SimplySupported,
                Exposure = BeamFireExposure.ThreeSides,
                Bracing = null,
                BucklingLengthInFire_m = null,
                WallExposure = null,
                Bars = bars.Select(b => new FireBar(b.X, b.Y, Math.PI * BarDiameter * BarDiameter / 4)).ToList(),
                Tendons = [],
                SlabTendons = [],
                Tensioning = new TendonTensioning.PreTensioned(),
                StrandGrade = "Y1860S",
            }),
            WallSteel = new TorsionWallSteel.Stated(new WallSteelGrade(Pressure.FromMegapascals(500), Pressure.FromGigapascals(200)),
                new WallSteelGrade(Pressure.FromMegapascals(500), Pressure.FromGigapascals(200))),
            LinkCage = new Lazy<LinkCageReading>(() => null!),
            OuterLinkHorizontalLegs = new Lazy<ProvidedShearReinforcement>(() => null!),
            EvaluateLongitudinalChordAdequacy = false,
            CotThetaF = 2.0,
            WebFlange = new Lazy<WebFlangeReading>(() => new WebFlangeReading
            {
                Junctions = new FlangeJunctions.Declared([]),
                TransverseBars = null!,
            }),
            TotalBarArea_mm2 = 3 * 314.16,
            SlabThroughTension = null!,
            Tensioning = new TendonTensioning.PreTensioned(),
            Restraint = new RestraintReading.None(),
            ChecksRestraintCracking = false,
            RelativeHumidity = 50,
            DryingNotionalSize_mm = new Lazy<double>(() => 2 * B * H / (2 * (B + H))),
            Detailing = new Lazy<DetailingReading>(() => new DetailingReading
            {
                Bars = bars,
                DefaultBarDiameter_mm = BarDiameter,
                Laps = SectionLaps.None,
                Links = new LinksReading.ClosedLink
                {
                    IsEnabled = false, Diameter_mm = 8, Spacing_mm = 200, BendDiameter_mm = 32, LegCount = 2,
                    ColumnZone = ColumnLinkZone.Uncharted,
                },
                LinkFyk = Pressure.FromMegapascals(500),
                PlacedCage = new Lazy<PlacedLinkCage>(() => null!),
                SectionWidth_mm = B,
                HasMeasurableCoverElement = true,
                HasCapacityReinforcement = true,
                MaxMomentOrConcentratedLoadRegion = false,
                NominalCover = new FixedCover(Cover),
                ColumnBarRestraint = null!,
                Wall = new Lazy<WallReading>(() => null!),
                GrossOutline = new Lazy<NetTopologySuite.Geometries.Geometry>(() =>
                    new NetTopologySuite.Geometries.GeometryFactory().ToGeometry(new NetTopologySuite.Geometries.Envelope(0, B, 0, H))),
                PlacementRefusesTheSection = new Lazy<bool>(() => false),
                SlabMinClearSpacing = new(() => null),
            }),
        };
    }

    private sealed record FixedCover(double Cover_mm) : IRequiredNominalCover
    {
        /// <summary>
        /// Ignores the bar diameter and always requires 40 mm.
        /// </summary>
        public double Required_mm(double? outermostDiameter_mm) => Cover_mm;
    }

    private sealed class NoProfiler : IDesignCheckProfiler
    {
        /// <summary>
        /// Discards every stage timing.
        /// </summary>
        public void Record(DesignCheckStage stage, TimeSpan elapsed) { }
    }

    /// <summary>
    /// Single throws when the run has no row of that type or more than one.
    /// </summary>
    public static DesignCheckResult Row(this IReadOnlyList<DesignCheckResult> rows, DesignCheckType type) =>
        rows.Single(r => r.CheckType == type);

    /// <summary>
    /// NaN when the row has no measured utilisation. An equality assertion against a number then
    /// fails instead of passing on a default.
    /// </summary>
    public static double Ratio(this DesignCheckResult row) =>
        row.Utilization is RowUtilization.Measured m ? m.Ratio : double.NaN;
}
