using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.IntegratedCheck;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
/// Eurocode 2 design code implementation. This class orchestrates Eurocode 2
/// design code calculations, delegating specific checks to specialized calculator classes.
/// </summary>
public class Eurocode2DesignCode
{
    /// <summary>
    /// The country code distinguishes instances built on different annexes.
    /// </summary>
    public string Name => $"Eurocode 2 ({NationalAnnex.CountryCode})";

    /// <summary>
    /// The reference follows the EC2 edition chosen at construction, not the national annex.
    /// </summary>
    public string StandardReference => Version.StandardReference;

    public IEurocode2Version Version { get; }

    public IEurocode2NationalAnnex NationalAnnex { get; }

    public SafetyClass SafetyClass { get; }

    /// <summary>
    /// Null means the national annex factor applies. Only the five-argument constructor sets these.
    /// </summary>
    private readonly double? _customGammaSteel;
    private readonly double? _customGammaConcrete;

    public Eurocode2DesignCode(
        IEurocode2NationalAnnex nationalAnnex,
        IEurocode2Version version,
        SafetyClass safetyClass = SafetyClass.SC2)
    {
        // The custom factors stay null here, so both safety factors come from the national annex.
        Version = version;
        NationalAnnex = nationalAnnex;
        SafetyClass = safetyClass;
    }

    public Eurocode2DesignCode(
        IEurocode2NationalAnnex nationalAnnex,
        IEurocode2Version version,
        SafetyClass safetyClass,
        double customGammaSteel,
        double customGammaConcrete)
    {
        // Both custom factors are stored, and each one takes precedence over its annex value.
        Version = version;
        NationalAnnex = nationalAnnex;
        SafetyClass = safetyClass;
        _customGammaSteel = customGammaSteel;
        _customGammaConcrete = customGammaConcrete;
    }

    /// <summary>
    /// Create a Swedish Eurocode 2 design code instance with EN 1992-1-1:2004
    /// </summary>
    public static Eurocode2DesignCode CreateSwedish(SafetyClass safetyClass = SafetyClass.SC2)
        => new(
            nationalAnnex: ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.Swedish(),
            version: Eurocode2Version2004.Instance,
            safetyClass: safetyClass);

    /// <summary>
    /// Create a Eurocode 2 design code instance with the general national annex and EN 1992-1-1:2004
    /// </summary>
    public static Eurocode2DesignCode CreateGeneral(SafetyClass safetyClass = SafetyClass.SC2)
        => new(
            nationalAnnex: ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.General(),
            version: Eurocode2Version2004.Instance,
            safetyClass: safetyClass);

    /// <summary>
    /// Create a design code instance for the BTG example using the Swedish national annex
    /// with custom partial safety factors for steel and concrete
    /// </summary>
    public static Eurocode2DesignCode CreateBTGExample(
        double gammaSteel = 1.21,
        double gammaConcrete = 1.65)
        => new(
            nationalAnnex: ZalroNo.DesignCodes.Eurocode2.NationalAnnexes.NationalAnnex.Swedish(),
            version: Eurocode2Version2004.Instance,
            safetyClass: SafetyClass.SC2,
            customGammaSteel: gammaSteel,
            customGammaConcrete: gammaConcrete);

    /// <summary>
    /// Create a design code instance from settings: country code, national annex version code,
    /// EC2 edition and design loading age
    /// </summary>
    public static Eurocode2DesignCode CreateFromSettings(
        string countryCode,
        string versionCode,
        Eurocode2EditionCode ec2Version,
        DesignLoadingAge designLoadingAge,
        SafetyClass safetyClass = SafetyClass.SC2)
        => new(
            nationalAnnex: NationalAnnexFactory.Create(countryCode, versionCode),
            version: Eurocode2EditionGate.Shipped.Resolve(ec2Version, designLoadingAge),
            safetyClass: safetyClass);

    /// <summary>
    /// Calculate the ultimate resistance(s) of a section with reinforcement: moment + compressive normal force resistance.
    /// </summary>
    /// <param name="section">ConcreteSection</param>
    /// <returns>UltimateDesignResult</returns>
    public UltimateDesignResult CalculateUltimateResistance(ConcreteSection section)
        => UltimateCalculations.CalculateMomentResistance(section);

    /// <summary>
    /// Calculate shear capacity of a concrete section according to Eurocode 2 (EN 1992-1-1)
    /// Clauses 6.2.2, 6.2.3, and 6.2.4
    /// </summary>
    /// <param name="section">Concrete section containing material properties and reinforcement</param>
    /// <param name="options">Options controlling analysis assumptions and axis convention</param>
    /// <returns>Shear capacity result with all calculated values</returns>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        ShearCalculationOptions options)
    {

        // Create a new instance of the shear strength calculator for this calculation
        var shearCalculator = new EC2ShearStrengthCalculator(
            Version,
            NationalAnnex,
            GetConcreteSafetyFactor(),
            GetSteelSafetyFactor());

        // Delegate to the specialized shear strength calculator
        return shearCalculator.CalculateShearCapacity(section, options);
    }

    /// <summary>
    /// Extract the shear-property view of the section for the analyzed direction.
    /// </summary>
    public SectionShearGeometry ExtractShearGeometry(
        ConcreteSection section,
        ShearCalculationOptions options)
        => SectionShearPropertyExtractor.ExtractGeometry(section, options);

    /// <summary>
    /// Calculate shear capacity of a concrete section with the shear-property view already
    /// extracted
    /// </summary>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options)
    {
        // Create a new instance of the shear strength calculator for this calculation
        var shearCalculator = new EC2ShearStrengthCalculator(
            Version,
            NationalAnnex,
            GetConcreteSafetyFactor(),
            GetSteelSafetyFactor());

        // Delegate to the specialized shear strength calculator
        return shearCalculator.CalculateShearCapacity(section, geometry, options);
    }

    /// <summary>
    /// The section's shear demands for the two analyzed directions, combined according to
    /// the national annex's biaxial shear rule
    /// </summary>
    public ShearDemands ShearDemandsFor(
        Force vy,
        Force vx,
        PerMetreUnits units,
        SectionAxisLetters letters)
        => ShearDemands.Of(vy, vx, NationalAnnex.BiaxialShearDemand, units, letters);

    /// <summary>
    /// Calculate shear capacity (6.2.2/6.2.3/6.2.4) for one analyzed direction against the
    /// given design shear force
    /// </summary>
    public ShearCapacityResult CalculateShearCapacity(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options,
        CalcValue<Force> V_Ed)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .CalculateShearCapacity(section, geometry, options, V_Ed);

    /// <summary>
    /// The 6.2.1(6) cracking regime of an analyzed direction
    /// </summary>
    internal CrackedUncrackedRegime ShearRegimeOf(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .RegimeOf(section, geometry, options);

    /// <summary>
    /// The concrete-only shear capacity of the analyzed direction and whether stirrups are
    /// required (<see cref="EC2ShearStrengthCalculator.CalculateConcreteOnlyCapacityScalar"/>)
    /// </summary>
    internal (Force Capacity, bool StirrupsRequired) CalculateConcreteOnlyShearCapacityScalar(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .CalculateConcreteOnlyCapacityScalar(section, geometry, options);

    /// <summary>
    /// The governing shear demand and its companion demand under the national annex's
    /// biaxial shear rule
    /// </summary>
    internal (Force GoverningDemand, Force CompanionDemand) ShearDemandValuesFor(Force vy, Force vx)
        => ShearDemands.ValuesOf(vy, vx, NationalAnnex.BiaxialShearDemand);

    /// <summary>
    /// Whether the section is uncracked over the whole height for one analyzed direction
    /// </summary>
    internal bool ShearUncrackedOverTheWholeHeight(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .UncrackedOverTheWholeHeight(section, geometry, options);

    /// <summary>
    /// Calculate shear capacity of reinforced concrete section using truss model with stirrups.
    /// </summary>
    public ShearCapacityResult CalculateTrussShearCapacity(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options,
        ProvidedShearReinforcement stirrups)
    {
        // A new calculator per call picks up the current version, annex and both safety factors.
        var shearCalculator = new EC2ShearStrengthCalculator(
            Version,
            NationalAnnex,
            GetConcreteSafetyFactor(),
            GetSteelSafetyFactor());

        // The stirrups are passed explicitly, so this truss capacity does not depend on any links
        // stored in the options.
        return shearCalculator.CalculateTrussShearCapacity(section, geometry, options, stirrups);
    }

    /// <summary>
    /// Check if shear design is adequate according to EC2 rules.
    /// Returns detailed information about shear capacity and required reinforcement.
    /// </summary>
    /// <param name="section">Concrete section to check</param>
    /// <param name="V_Ed">Design shear force</param>
    /// <param name="options">Design convention and analysis selections</param>
    /// <returns>Shear design check result with adequacy determination</returns>
    public ShearDesignResult CheckShearDesign(
        ConcreteSection section,
        Force V_Ed,
        ShearCalculationOptions options)
    {

        // Create a new instance of the shear strength calculator for this calculation
        var shearCalculator = new EC2ShearStrengthCalculator(
            Version,
            NationalAnnex,
            GetConcreteSafetyFactor(),
            GetSteelSafetyFactor());

        // This overload leaves the geometry extraction to the calculator. Callers that already
        // hold the geometry can use the overload below and avoid extracting it again.
        return shearCalculator.CheckShearDesign(section, V_Ed, options);
    }

    /// <summary>
    /// Same check with the shear-property view supplied by the caller.
    /// </summary>
    public ShearDesignResult CheckShearDesign(ConcreteSection section, Force V_Ed, SectionShearGeometry geometry, ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .CheckShearDesign(section, V_Ed, geometry, options);

    /// <summary>
    /// Verify a section's prepared shear demands for one analyzed direction
    /// </summary>
    public ShearDesignResult CheckShearDesign(
        ConcreteSection section,
        ShearDemands demands,
        ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .CheckShearDesign(section, demands, options);

    /// <summary>
    /// Same check with prepared demands and the shear-property view supplied by the caller.
    /// </summary>
    public ShearDesignResult CheckShearDesign(
        ConcreteSection section,
        ShearDemands demands,
        SectionShearGeometry geometry,
        ShearCalculationOptions options)
        => new EC2ShearStrengthCalculator(
                Version,
                NationalAnnex,
                GetConcreteSafetyFactor(),
                GetSteelSafetyFactor())
            .CheckShearDesign(section, demands, geometry, options);

    /// <summary>
    /// Web shear check of a hollow-core section (EN 1168)
    /// </summary>
    public HollowCoreWebShearResult CheckHollowCoreWebShear(
        ConcreteSection section,
        SectionShearGeometry geometry,
        Length h,
        Force V_Ed,
        ShearCalculationOptions options,
        HollowCoreTorsion torsion,
        HollowCoreWebShearReading reading)
        => new HollowCoreWebShearCalculator(NationalAnnex, GetConcreteSafetyFactor())
            .Check(section, geometry, h, V_Ed, options, torsion, reading);

    /// <summary>
    /// Whether a hollow-core section is cracked in bending under the general web shear reading
    /// </summary>
    public bool HollowCoreCrackedInBending(
        ConcreteSection section,
        SectionShearGeometry geometry,
        ShearCalculationOptions options,
        HollowCoreWebShearReading.General reading)
        => new HollowCoreGeneralWebShear(NationalAnnex, GetConcreteSafetyFactor())
            .CrackedInBending(section, geometry, options, reading);

    /// <summary>
    /// Shear check of a hollow-core section with filled cores
    /// </summary>
    public HollowCoreWebShearResult CheckHollowCoreFilledCoreShear(
        ConcreteSection section,
        SectionShearGeometry geometry,
        Length h,
        Force V_Ed,
        ShearCalculationOptions options,
        HollowCoreFill fill)
        => new HollowCoreWebShearCalculator(NationalAnnex, GetConcreteSafetyFactor())
            .CheckFilledCores(section, geometry, h, V_Ed, options, fill);

    /// <summary>
    /// Web shear check of a hollow-core section with a structural topping, with the shear
    /// demands before (V_Edg) and after (V_Edq) the topping acts
    /// </summary>
    public HollowCoreToppedWebShearResult CheckHollowCoreToppedWebShear(
        ConcreteSection section,
        ToppedSection topped,
        SectionShearGeometry geometry,
        Length h,
        Force V_Edg,
        Force V_Edq,
        ShearCalculationOptions options)
        => new HollowCoreWebShearCalculator(NationalAnnex, GetConcreteSafetyFactor())
            .CheckTopped(section, topped, geometry, h, V_Edg, V_Edq, options);

    /// <summary>
    /// Shear check of a topped hollow-core section with filled cores
    /// </summary>
    public HollowCoreWebShearResult CheckHollowCoreToppedFilledCoreShear(
        ConcreteSection section,
        ToppedSection topped,
        SectionShearGeometry geometry,
        Length h,
        Force V_Edg,
        Force V_Edq,
        ShearCalculationOptions options,
        HollowCoreFill fill)
        => new HollowCoreWebShearCalculator(NationalAnnex, GetConcreteSafetyFactor())
            .CheckToppedFilledCores(section, topped, geometry, h, V_Edg, V_Edq, options, fill);

    /// <summary>
    /// Shear check of a hollow-core section in the fire situation
    /// </summary>
    public HollowCoreWebShearResult CheckHollowCoreFireShear(
        ConcreteSection section,
        SectionShearGeometry geometry,
        Length h,
        Force V_Ed_fi,
        ShearCalculationOptions options,
        HollowCoreTorsion torsion,
        StepExpr r)
        => new HollowCoreWebShearCalculator(NationalAnnex, GetConcreteSafetyFactor())
            .CheckFire(section, geometry, h, V_Ed_fi, options, torsion, r);

    /// <summary>
    /// Shear between web and flanges, EC2 6.2.4(4)
    /// </summary>
    /// <param name="section">the concrete section whose flange carries the shear flow</param>
    /// <param name="longitudinalShearFlow">the longitudinal shear flow in the flange</param>
    /// <param name="h_f">the flange depth</param>
    /// <param name="cotThetaF">the chosen strut inclination cot Θ_f</param>
    /// <param name="cotThetaFRange">the national annex's cot Θ_f range</param>
    /// <param name="f_ck">the characteristic cylinder strength of the concrete</param>
    /// <param name="steel">the transverse flange reinforcement, or null when none is provided</param>
    public WebFlangeShearResult CheckWebFlangeShear(
        ConcreteSection section,
        Expr longitudinalShearFlow,
        Length h_f,
        double cotThetaF,
        CotThetaFRange cotThetaFRange,
        Pressure f_ck,
        FlangeTransverseSteel? steel)
        => EC2WebFlangeShearCalculator.Check(WebFlangeShearTermsFor(section, f_ck), longitudinalShearFlow, h_f, cotThetaF, cotThetaFRange, steel);

    /// <summary>
    /// Shear between web and flanges, EC2 6.2.4(4), with the section-dependent terms already
    /// prepared by <see cref="WebFlangeShearTermsFor"/>
    /// </summary>
    internal WebFlangeShearResult CheckWebFlangeShear(
        EC2WebFlangeShearCalculator.WebFlangeShearTerms terms,
        Expr longitudinalShearFlow,
        Length h_f,
        double cotThetaF,
        CotThetaFRange cotThetaFRange,
        FlangeTransverseSteel? steel)
        => EC2WebFlangeShearCalculator.Check(terms, longitudinalShearFlow, h_f, cotThetaF, cotThetaFRange, steel);

    /// <summary>
    /// The section-dependent terms of 6.2.4(4): k, f_ctd, ν and f_cd
    /// </summary>
    internal EC2WebFlangeShearCalculator.WebFlangeShearTerms WebFlangeShearTermsFor(
        ConcreteSection section,
        Pressure f_ck)
    {
        // f_ctd from the section's characteristic tensile strength
        var gamma_c = GetConcreteSafetyFactor();
        // ν and f_cd read the f_ck argument, while f_ctd reads the section's characteristic
        // tensile strength. The two are not cross-checked here.
        return new EC2WebFlangeShearCalculator.WebFlangeShearTerms(
            k: NationalAnnex.WebFlangeShearK,
            f_ctd: MaterialExprs.Fctd(section.ConcreteCharacteristicTensileStrength, gamma_c, NationalAnnex.AlphaCT),
            nu: EC2Formulas.v(f_ck.Megapascals),
            f_cd: EC2Formulas.Fcd(Version, f_ck, NationalAnnex, gamma_c));
    }

    /// <summary>
    /// Check the member's minimum shear reinforcement.
    /// </summary>
    /// <param name="section">the section whose material strengths the minimum ratio is read from</param>
    /// <param name="options">the shear analysis options</param>
    public MinimumShearReinforcementResult CheckMinimumShearReinforcement(
        ConcreteSection section,
        ShearCalculationOptions options)
    {
        // Minimum shear reinforcement reads only the national annex. Neither safety factor is
        // passed.
        var calculator = new EC2MinimumShearReinforcementCalculator(NationalAnnex);
        return calculator.Check(section, options);
    }

    /// <summary>
    /// Same check against the caller's link planes.
    /// </summary>
    public MinimumShearReinforcementResult CheckMinimumShearReinforcement(
        ConcreteSection section,
        ShearCalculationOptions options,
        IReadOnlyList<LinkPlane> planes)
        => new EC2MinimumShearReinforcementCalculator(NationalAnnex)
            .Check(section, options, planes);

    /// <summary>
    /// Check a member without shear links against the minimum shear reinforcement rules.
    /// </summary>
    /// <param name="f_ck">the member's characteristic concrete strength</param>
    /// <param name="linkGrade_f_yk">the characteristic yield strength of the link grade</param>
    public NoStirrupsResult CheckMinimumShearReinforcementWithoutLinks(
        Pressure f_ck,
        Pressure linkGrade_f_yk)
        => new EC2MinimumShearReinforcementCalculator(NationalAnnex)
            .CheckWithoutLinks(f_ck, linkGrade_f_yk);

    /// <summary>
    /// Check the slab's minimum shear reinforcement.
    /// </summary>
    /// <param name="section">the slab section whose material strengths the minimum ratio is read from</param>
    /// <param name="options">the shear analysis options</param>
    /// <param name="h">the slab's cross-section depth</param>
    public MinimumShearReinforcementResult CheckSlabShearReinforcement(
        ConcreteSection section,
        ShearCalculationOptions options,
        Length h)
        => new EC2MinimumShearReinforcementCalculator(NationalAnnex)
            .CheckSlab(section, options, h);

    /// <summary>
    /// Longitudinal-chord adequacy EC2 6.2.3(7), using the shear design check and this code's
    /// steel safety factor
    /// </summary>
    public LongitudinalChordAdequacyResult CheckLongitudinalChordAdequacy(
        ConcreteSection section,
        Torque M_Ed,
        Force N_Ed,
        Force V_Ed,
        ShearCalculationOptions options)
    {
        // The shear check and the geometry both read the same options, so the chord check sees one
        // analyzed direction. The shear check is wrapped as an off-peak addend with no second
        // term.
        var shear = CheckShearDesign(section, V_Ed, options);
        var geom = ExtractShearGeometry(section, options);
        return EC2LongitudinalChordCalculator.Check(
            section,
            new ChordAddends.OffPeak(shear, null),
            geom,
            M_Ed,
            N_Ed,
            GetSteelSafetyFactor(),
            options.Units);
    }

    /// <summary>
    /// Longitudinal-chord adequacy against explicit chord addends
    /// </summary>
    public LongitudinalChordAdequacyResult CheckLongitudinalChordAdequacy(
        ConcreteSection section,
        ChordAddends addends,
        SectionShearGeometry geom,
        Torque M_Ed,
        Force N_Ed,
        PerMetreUnits units)
        => EC2LongitudinalChordCalculator.Check(
            section,
            addends,
            geom,
            M_Ed,
            N_Ed,
            GetSteelSafetyFactor(),
            units);

    /// <summary>
    /// Compute the torsion capacity of a concrete section per EC2 6.3.2, extracting the
    /// torsion geometry from the section (see <see cref="ExtractTorsionGeometry"/>)
    /// </summary>
    /// <param name="section">The concrete section being checked</param>
    /// <param name="distribution">The torque distribution selection</param>
    /// <param name="options">The torsion analysis options, defaults when null</param>
    public TorsionCapacityResult CalculateTorsionCapacity(
        ConcreteSection section,
        TorqueDistribution distribution,
        TorsionCalculationOptions? options = null)
        => CalculateTorsionCapacity(section, RequireTorsionGeometry(section), distribution, options ?? new TorsionCalculationOptions
        {
            LinkDuctility = null,
            WallSteel = TorsionWallSteel.NotStated.Instance,
        });

    /// <summary>
    /// The rectangle decomposition 6.3.1(3) names of a torsion-checked section's concrete
    /// polygon, refusing when it names none
    /// </summary>
    private SectionTorsionGeometry RequireTorsionGeometry(ConcreteSection section)
        => ExtractTorsionGeometry(section, null, null)
            ?? throw new InvalidOperationException("The concrete outline has no EC2 6.3.1(3) rectangle decomposition (sloped edge, void, or more than one concrete polygon), so no torsion resistance can be stated for it.");

    /// <summary>
    /// Extract the torsion-property view of the section, optionally with the cover to the
    /// links and the link cage outline
    /// </summary>
    public SectionTorsionGeometry ExtractTorsionGeometry(
        ConcreteSection section,
        Length? coverToLinks,
        LinkCageOutline? cage)
        => new EC2TorsionCalculator(Version, NationalAnnex, GetConcreteSafetyFactor(), GetSteelSafetyFactor())
            .ExtractTorsionGeometry(section, coverToLinks, cage);

    /// <summary>
    /// Compute the torsion capacity with the torsion-property view already extracted
    /// </summary>
    /// <param name="section">The concrete section being checked</param>
    /// <param name="geometry">The extracted torsion-property view</param>
    /// <param name="distribution">The torque distribution selection</param>
    /// <param name="options">The torsion analysis options</param>
    public TorsionCapacityResult CalculateTorsionCapacity(
        ConcreteSection section,
        SectionTorsionGeometry geometry,
        TorqueDistribution distribution,
        TorsionCalculationOptions options)
        => new EC2TorsionCalculator(Version, NationalAnnex, GetConcreteSafetyFactor(), GetSteelSafetyFactor())
            .CalculateTorsionCapacity(section, geometry, distribution, options);

    /// <summary>
    /// Compute the torsion capacity as an outcome, exposing the σ_cp ≥ f_cd halt as a typed
    /// case rather than an exception
    /// </summary>
    public TorsionCapacityOutcome CalculateTorsionCapacityOutcome(
        ConcreteSection section,
        SectionTorsionGeometry geometry,
        TorqueDistribution distribution,
        TorsionCalculationOptions options)
        => new EC2TorsionCalculator(Version, NationalAnnex, GetConcreteSafetyFactor(), GetSteelSafetyFactor())
            .CalculateTorsionCapacityOutcome(section, geometry, distribution, options);

    /// <summary>
    /// Check the section's torsion capacity against an applied torsional moment.
    /// </summary>
    /// <param name="section">Concrete section to check</param>
    /// <param name="TEd">Applied torsional moment</param>
    /// <param name="distribution">The torque distribution selection</param>
    /// <param name="options">The torsion analysis options, defaults when null</param>
    /// <returns>Torsion design check result</returns>
    /// <exception cref="InvalidOperationException">Thrown when the section's concrete outline
    /// yields no torsion geometry</exception>
    public TorsionDesignResult CheckTorsionDesign(
        ConcreteSection section,
        Torque TEd,
        TorqueDistribution distribution,
        TorsionCalculationOptions? options = null)
    {
        // Throws InvalidOperationException when the outline has no 6.3.1(3) rectangle
        // decomposition. A null options value falls back to the default torsion options, with no
        // link ductility and wall steel not stated.
        var capacity = CalculateTorsionCapacity(section, distribution, options);
        return EC2TorsionCalculator.CheckTorsionDesign(TEd, capacity);
    }

    /// <summary>
    /// Check the section's torsion links against the torsion capacity and the shear halves
    /// of each analyzed direction
    /// </summary>
    public TorsionLinksResult CheckTorsionLinks(
        Torque T_Ed,
        TorsionCapacityResult capacity,
        ClosedLink link,
        IReadOnlyList<TorsionLinksShear> shear)
        => new EC2TorsionCalculator(Version, NationalAnnex, GetConcreteSafetyFactor(), GetSteelSafetyFactor())
            .CheckTorsionLinks(T_Ed, capacity, link, shear);

    /// <summary>
    /// Get the concrete safety factor to use for calculations
    /// </summary>
    /// <returns>Concrete safety factor</returns>
    public double GetConcreteSafetyFactor()
    {
        // A custom γ_c, when set, replaces the national annex value everywhere this code builds a
        // calculator. For example, the BTG example uses 1.65 in place of the annex value.
        if (_customGammaConcrete.HasValue)
            return _customGammaConcrete.Value;

        return NationalAnnex.GammaConcrete;
    }

    /// <summary>
    /// Get the steel safety factor to use for calculations
    /// </summary>
    /// <returns>Steel safety factor</returns>
    public double GetSteelSafetyFactor()
    {
        // A custom γ_s, when set, replaces the national annex value. The BTG example default is
        // 1.21. Custom factors are set only together, so either both apply or neither does.
        if (_customGammaSteel.HasValue)
            return _customGammaSteel.Value;

        return NationalAnnex.GammaSteel;
    }

    /// <summary>
    /// Get the alpha coefficient for concrete stress distribution
    /// </summary>
    /// <param name="fck">Characteristic cylinder compressive strength in MPa</param>
    /// <returns>Alpha coefficient for concrete stress distribution: the block's strength factor η</returns>
    public double GetAlpha1(double fck)
        => Version.GetEta(Pressure.FromMegapascals(fck));

    /// <summary>
    /// Get the beta coefficient for concrete stress distribution
    /// </summary>
    /// <param name="fck">Characteristic cylinder compressive strength in MPa</param>
    /// <returns>Beta coefficient for concrete stress distribution: the block's depth factor λ</returns>
    public double GetBeta1(double fck)
        => Version.GetLambda(Pressure.FromMegapascals(fck));

    /// <summary>
    /// The design strength of the reinforcement grade f_yk at this code's steel safety factor
    /// </summary>
    public CalcValue<Pressure> GetSteelDesignStrength(Pressure fyk)
        => MaterialExprs.Fyd(fyk, GetSteelSafetyFactor());

    /// <summary>
    /// Eurocode 2's unbonded tendon stress calculator for this code's national annex
    /// </summary>
    public IUnbondedTendonStressCalculator CreateUnbondedTendonCalculator()
        => new EC2UnbondedTendonStressCalculator(NationalAnnex);

    /// <summary>
    /// Check combined shear and torsion (Clause 6.3.2 (4))
    /// </summary>
    public CombinedShearTorsionResult CheckCombinedShearTorsion(
        ConcreteSection section,
        Force V_Ed,
        Torque T_Ed,
        ShearCalculationOptions shearOptions,
        TorqueDistribution distribution,
        TorsionCalculationOptions? torsionOptions = null)
        => CheckCombinedShearTorsion(section, ShearDemands.Along(shearOptions.ShearAxis, V_Ed, shearOptions.Units, shearOptions.AxisLetters), T_Ed, shearOptions, distribution, torsionOptions);

    /// <summary>
    /// Check combined shear and torsion with the shear demand as an expression, extracting
    /// the torsion geometry from the section and using the version's torsion neglect gate
    /// </summary>
    public CombinedShearTorsionResult CheckCombinedShearTorsion(
        ConcreteSection section,
        CalcValue<Force> V_Ed,
        Torque T_Ed,
        ShearCalculationOptions shearOptions,
        TorqueDistribution distribution,
        TorsionCalculationOptions? torsionOptions = null)
        => CheckCombinedShearTorsion(
            section,
            V_Ed,
            T_Ed,
            shearOptions,
            torsionOptions ?? new TorsionCalculationOptions
            {
                LinkDuctility = null,
                WallSteel = TorsionWallSteel.NotStated.Instance,
            },
            RequireTorsionGeometry(section),
            distribution,
            Version.TorsionNeglectGate);

    /// <summary>
    /// Check combined shear and torsion, throwing when the torsion capacity is refused
    /// because σ_cp is not below f_cd
    /// </summary>
    public CombinedShearTorsionResult CheckCombinedShearTorsion(
        ConcreteSection section,
        CalcValue<Force> V_Ed,
        Torque T_Ed,
        ShearCalculationOptions shearOptions,
        TorsionCalculationOptions torsionOptions,
        SectionTorsionGeometry torsionGeometry,
        TorqueDistribution distribution,
        TorsionNeglectGate neglectGate)
        => CheckCombinedShearTorsionOutcome(section, V_Ed, T_Ed, shearOptions, torsionOptions, torsionGeometry, distribution, neglectGate) switch
        {
            CombinedShearTorsionOutcome.Stated stated => stated.Result,
            CombinedShearTorsionOutcome.TorsionRefused refused => throw new ArgumentException(
                $"σ_cp ({refused.Refusal.Sigma_cp.Megapascals:F2} MPa) must be less than f_cd ({refused.Refusal.F_cd})"),
        };

    /// <summary>
    /// Check combined shear and torsion as an outcome, exposing the σ_cp-at-f_cd refusal as
    /// a typed case rather than an exception
    /// </summary>
    public CombinedShearTorsionOutcome CheckCombinedShearTorsionOutcome(
        ConcreteSection section,
        CalcValue<Force> V_Ed,
        Torque T_Ed,
        ShearCalculationOptions shearOptions,
        TorsionCalculationOptions torsionOptions,
        SectionTorsionGeometry torsionGeometry,
        TorqueDistribution distribution,
        TorsionNeglectGate neglectGate)
        => CheckCombinedShearTorsionOutcome(
            section, ExtractShearGeometry(section, shearOptions),
            V_Ed, T_Ed, shearOptions, torsionOptions, torsionGeometry, distribution, neglectGate);

    /// <summary>
    /// Check combined shear and torsion with the analyzed direction's shear-property view
    /// already extracted
    /// </summary>
    public CombinedShearTorsionOutcome CheckCombinedShearTorsionOutcome(
        ConcreteSection section,
        SectionShearGeometry shearGeometry,
        CalcValue<Force> V_Ed,
        Torque T_Ed,
        ShearCalculationOptions shearOptions,
        TorsionCalculationOptions torsionOptions,
        SectionTorsionGeometry torsionGeometry,
        TorqueDistribution distribution,
        TorsionNeglectGate neglectGate)
    {
        // The interaction reads one N_Ed for both shear and torsion
        if (!Equals(shearOptions.AppliedAxialForce, torsionOptions.AppliedAxialForce))
            throw new ArgumentException("Shear and torsion read one N_Ed in the Eq. 6.29 interaction, so their applied axial forces must match.");

        // Runs before the f_ck branch, so a mismatch in axial force, shear force or link ductility
        // is refused even when no shared f_ck is set.
        RefuseAnotherStrutAngleBasis(shearOptions, torsionOptions);
        // These start as the given options and are replaced only inside the f_ck branch.
        var resolvedShearOptions = shearOptions;
        var resolvedTorsionOptions = torsionOptions;
        // Runs only when the shear options carry an f_ck. It builds one f_cd, one set of
        // axial-stress nodes and one cot Θ, and writes them into both halves' options, so the Eq.
        // 6.29 interaction compares shear and torsion on the same basis. Without a shear f_ck,
        // neither half gets a shared strut angle or a pre-built axial stress here.
        if (shearOptions.CharacteristicConcreteStrength is { } sharedCubeStrength)
        {
            // The torsion options must carry the same f_ck value as the shear options. A null
            // torsion f_ck also fails this check.
            if (!Equals(torsionOptions.CharacteristicConcreteStrength, sharedCubeStrength))
                throw new ArgumentException("Shear and torsion read one σ_cp in the Eq. 6.29 interaction, so their f_ck must match.");
            // f_cd here uses this code's concrete factor, so custom γ_c values also reach the
            // shared axial stress.
            var sharedFcd = MaterialExprs.FcdLeaf(EC2Formulas.Fcd(
                Version, sharedCubeStrength, NationalAnnex, GetConcreteSafetyFactor()));
            // The stress is taken over the gross concrete area at the shear options' transfer
            // position, with the shear options' axial force. The axial forces were already checked
            // equal above.
            var sharedAxialStress = SectionAxialStress.NodesFor(
                section,
                shearOptions.AppliedAxialForce,
                shearOptions.TransferPosition,
                SectionAxialStress.GrossConcreteArea(section),
                sharedFcd);
            // One cot Θ shared by the torsion and shear halves
            var sharedCotTheta = OneCotTheta(section, OneStrutAngleRequest(shearOptions.StrutAngle, torsionOptions.StrutAngle), torsionOptions);
            // with produces copies, so the caller's option records keep their original strut angle
            // and axial stress.
            resolvedShearOptions = shearOptions with
            {
                SharedAxialStress = sharedAxialStress,
                SharedStrutAngle = sharedCotTheta,
            };
            // Only the strut angle is shared at this point. The torsion half's axial stress is
            // replaced after the shear capacity is computed.
            resolvedTorsionOptions = torsionOptions with { SharedStrutAngle = sharedCotTheta };
        }

        var shearCalc = new EC2ShearStrengthCalculator(
            Version,
            NationalAnnex,
            GetConcreteSafetyFactor(),
            GetSteelSafetyFactor());
        // The axial stress returned here becomes the torsion half's σ_cp further down, and the
        // strut limit feeds the demand limit in Combined. The first call reads the section's own
        // regime. An uncracked result is then recomputed under the gate's regime, so the torsion
        // gate always reads a capacity in the regime it checks.
        var (shearCapacity, torsionAxialStress, strutLimit) =
            shearCalc.CapacityAndAxialStress(section, shearGeometry, resolvedShearOptions);

        // The regime the torsion gate reads
        var gateRegime = shearCapacity.Regime.ForTheEq631Gate();

        // An uncracked shear capacity is recomputed under the gate's regime
        var gateShearCapacity = shearCapacity.Regime.IsCracked
            ? shearCapacity
            : shearCalc.CapacityAndAxialStress(section, shearGeometry, resolvedShearOptions with { Regime = gateRegime }).Item1;

        // Runs only when the torsion capacity is stated. It captures both shear capacities, the
        // strut limit and the resolved torsion options, so it has to stay below their assignments.
        CombinedShearTorsionOutcome Combined(TorsionCapacityResult torsionCapacity)
        {
            // The flag is read from the design shear force's value, not from the options.
            var carriesExplicitAngle = ShearDemands.Carries(V_Ed.Value);
            // The NoTensionChord case is looked up on the capacity under the original regime
            // first. The capacity under the gate's regime is only consulted when the first is not
            // that case.
            var noTensionChord =
                shearCapacity as ShearCapacityResult.NoTensionChord
                    ?? gateShearCapacity as ShearCapacityResult.NoTensionChord;
            // The strut limit from the shear calculator becomes the demand limit in two cases. The
            // first is when neither capacity is a NoTensionChord case. The second is when the flag
            // from ShearDemands.Carries is false, V_Ed is non-zero and no stirrups are provided.
            // In every other case no demand limit is passed.
            CalcValue<Force>? demandLimit = noTensionChord is null
                || (!carriesExplicitAngle && V_Ed.Value.Newtons != 0 && resolvedShearOptions.ProvidedStirrups is null)
                    ? strutLimit
                    : null;

            // V_Rdc is passed only when the gate-regime capacity is the Stated case; any other
            // case passes null. The neglect gate is chosen by the number of torsion sub-sections.
            return new CombinedShearTorsionOutcome.Stated(EC2TorsionCalculator.CheckCombinedShearTorsion(
                T_Ed,
                torsionCapacity.T_Rdmax,
                torsionCapacity.T_Rdc,
                V_Ed,
                demandLimit,
                (gateShearCapacity as ShearCapacityResult.Stated)?.V_Rdc,
                Version,
                resolvedTorsionOptions.EffectiveRegime,
                neglectGate.For(torsionCapacity.SubSections.Length),
                torsionCapacity.CotTheta.Evaluate(),
                torsionCapacity.StrutAngle_deg,
                noTensionChord));
        }

        // The torsion half reads the shear checker's axial stress and the gate's regime
        resolvedTorsionOptions = resolvedTorsionOptions with
        {
            SharedAxialStress = torsionAxialStress,
            Regime = gateRegime,
        };

        // A σ_cp ≥ f_cd refusal from the torsion half becomes the TorsionRefused case and is not
        // thrown here. Only the throwing overload above turns it into an ArgumentException.
        var torsionOutcome = CalculateTorsionCapacityOutcome(section, torsionGeometry, distribution, resolvedTorsionOptions);
        // Both outcome cases are handled. A stated capacity goes on to the interaction check.
        return torsionOutcome switch
        {
            TorsionCapacityOutcome.Stated stated => Combined(stated.Capacity),
            TorsionCapacityOutcome.AxialStressNotBelowFcd refused => new CombinedShearTorsionOutcome.TorsionRefused(refused),
        };
    }

    /// <summary>
    /// Check the section against one concurrent (N_Ed, M_Ed, V_Ed, T_Ed) combination — see
    /// IntegratedCheckOptions for the parameter set and IntegratedCheckResult for the returned shape.
    /// </summary>
    public IntegratedCheckResult CheckSection(
        ConcreteSection section,
        Force N_Ed,
        Torque M_Ed,
        Force V_Ed,
        Torque T_Ed,
        IntegratedCheckOptions options)
        => EC2IntegratedChecker.Check(this, section, N_Ed, M_Ed, V_Ed, T_Ed, options);

    /// <summary>
    /// Check the section's torsion links with each analyzed direction's shear demand, as an
    /// outcome exposing the torsion capacity's σ_cp ≥ f_cd refusal as a typed case
    /// </summary>
    /// <remarks>
    /// Each demand's truss shear capacity reads its own geometry, options and links under the
    /// strut angle shared with the torsion half
    /// </remarks>
    public TorsionLinksOutcome CheckTorsionLinksOutcome(
        ConcreteSection section,
        Torque T_Ed,
        TorsionCalculationOptions torsionOptions,
        SectionTorsionGeometry torsionGeometry,
        TorqueDistribution distribution,
        ClosedLink link,
        IReadOnlyList<TorsionLinksShearDemand> shear)
    {
        // Every shear demand must share the torsion half's strut-angle basis
        foreach (var demand in shear)
            RefuseAnotherStrutAngleBasis(demand.Options, torsionOptions);

        // One strut angle across the torsion half and all shear demands
        var sharedStrutAngle = OneCotTheta(
            section,
            shear.Aggregate(torsionOptions.StrutAngle, (request, s) => OneStrutAngleRequest(s.Options.StrutAngle, request)),
            torsionOptions);
        // The request is folded starting from the torsion half's request. Each demand's request
        // enters as the shear argument, so a stated demand angle replaces a non-stated accumulated
        // one, and two stated angles must match. The torsion capacity and every truss capacity
        // below read this one cot Θ.
        var outcome = CalculateTorsionCapacityOutcome(section, torsionGeometry, distribution, torsionOptions with { SharedStrutAngle = sharedStrutAngle });
        return outcome.Match<TorsionLinksOutcome>(
            stated =>
            {
                // Each truss capacity uses the demand's own geometry, options and legs, with only
                // the strut angle overridden. ToList evaluates all of them before the links check
                // runs.
                var lowered = shear.Select(s => new TorsionLinksShear(
                    s.Options.ShearAxis,
                    s.V_Ed,
                    CalculateTrussShearCapacity(
                        section,
                        s.Geometry,
                        s.Options with { SharedStrutAngle = sharedStrutAngle },
                        s.Legs))).ToList();

                // The links check reads the stated torsion capacity and the truss capacities
                // computed under the shared angle.
                return new TorsionLinksOutcome.Stated(
                    CheckTorsionLinks(T_Ed, stated.Capacity, link, lowered));
            },
            refused => new TorsionLinksOutcome.TorsionRefused(refused));
    }

    /// <summary>
    /// Throw when the shear and torsion options differ in the axial force, shear force or
    /// link ductility class that bound their one shared strut angle
    /// </summary>
    private static void RefuseAnotherStrutAngleBasis(
        ShearCalculationOptions shear,
        TorsionCalculationOptions torsion)
    {
        // static object.Equals counts two nulls as matching, so a pair of unset axial forces,
        // shear forces or ductility classes passes.
        if (!Equals(shear.AppliedAxialForce, torsion.AppliedAxialForce))
            throw new ArgumentException("Shear and torsion read one strut angle, so the axial force bounding it must match.");
        if (!Equals(shear.AppliedShearForce, torsion.AppliedShearForce))
            throw new ArgumentException("Shear and torsion read one strut angle, so the shear force bounding it must match.");
        if (!Equals(shear.LinkDuctility, torsion.LinkDuctility))
            throw new ArgumentException("Shear and torsion read one strut angle, so the links' ductility class bounding it must match.");
    }

    /// <summary>
    /// The one cot Θ for the requested strut angle, read on the torsion options' actions and
    /// link ductility
    /// </summary>
    private Expr OneCotTheta(
        ConcreteSection section,
        StrutAngleRequest request,
        TorsionCalculationOptions torsionOptions)
        => StrutInclination.CotTheta(
            Version.StrutAngleRange,
            NationalAnnex,
            section is PrestressedSection,
            request,
            torsionOptions.StrutAngleActions,
            SectionAxialStress.GrossConcreteArea(section),
            section.ConcreteCharacteristicTensileStrength,
            torsionOptions.LinkDuctility,
            reader: StrutAngleReader.TorsionOrBoth);

    /// <summary>
    /// The one angle the section reads: the shear half's stated angle where stated (both
    /// stated must match), else the torsion half's stated angle, else both requests must be equal
    /// </summary>
    private static StrutAngleRequest OneStrutAngleRequest(StrutAngleRequest shear, StrutAngleRequest torsion)
    {
        // Both stated: the two cot Θ values go through OneStrutAngle.RefuseMismatch, and the shear
        // half's is returned. One stated: that one wins. Neither stated: the two requests must
        // compare equal with != or an ArgumentException is thrown.
        switch (shear, torsion)
        {
            case (StrutAngleRequest.Stated a, StrutAngleRequest.Stated b):
                // This call is reached only when both halves state a cot Θ.
                OneStrutAngle.RefuseMismatch(a.CotTheta, b.CotTheta);
                return a;
            case (StrutAngleRequest.Stated a, _):
                return a;
            case (_, StrutAngleRequest.Stated b):
                return b;
            default:
                // This comparison is reached only when neither half states an angle.
                if (shear != torsion)
                    throw new ArgumentException($"Shear ({shear}) and torsion ({torsion}) must share one strut angle (EC2 6.3.2(2)).");
                return shear;
        }
    }
}
