/*
 * Holds the inputs for a Eurocode 2 crack width check: the controlling steel, concrete strengths
 * and stiffness, section geometry, effective tension area, load duration and strain ratio. The two
 * factories build either a bar or a bonded tendon steel case. Each sets cover and scope on the
 * steel, passes the shared values to the primary constructor and sets the required strain level.
 * Derived properties convert quantities to megapascals or millimetres and compute the duration
 * factor and the modular ratio.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

public record CrackWidthParameters(
        CrackControllingSteel ControllingSteel,
        Pressure Fck,
        Pressure Fctm,
        Pressure Ecm,
        Length? BarSpacing,
        Length EffectiveDepth,
        Length SectionHeight,
        Length NeutralAxisDepth,
        StressedSteelDepth StressedSteel,
        EffectiveTensionArea EffectiveTensionArea,
        LoadDuration LoadDuration = LoadDuration.LongTerm,
        double StrainRatio = 0)
{
    /// <summary>
    /// Unless an initializer overrides it, the cracked state is taken from the section itself.
    /// </summary>
    public CrackedStateOrigin CrackedState { get; init; } = new CrackedStateOrigin.OfTheSection();
    /// <summary>
    /// Because this is required, any direct use of the constructor must also set it in an object
    /// initializer, as both factories do.
    /// </summary>
    public required CrackWidthStrainLevel StrainLevel { get; init; }

    /// <summary>
    /// Constructs <see cref="CrackWidthParameters"/> for a case controlled by reinforcing bars.
    /// </summary>
    public static CrackWidthParameters Create(
        Pressure steelStress,
        Pressure fck,
        Pressure fctm,
        Pressure es,
        Pressure ecm,
        Length cover,
        Length barDiameter,
        Length? barSpacing,
        Length d,
        Length h,
        Length x,
        StressedSteelDepth stressedSteel,
        EffectiveTensionArea effectiveTensionArea,
        Area as_,
        BondCondition bond,
        CrackControlSteelScope scope,
        CrackWidthStrainLevel strainLevel,
        LoadDuration loadDuration = LoadDuration.LongTerm,
        double strainRatio = 0,
        BondedTendonCredit? bondedTendons = null) =>
        new CrackWidthParameters(new CrackControllingSteel.Bars(
            steelStress,
            es,
            as_,
            barDiameter,
            bond,
            bondedTendons)
        {
            Cover = cover,
            Scope = scope,
            StressOrigin = new SteelStressOrigin.NumberOnly(),
        }, fck, fctm, ecm, barSpacing, d, h, x, stressedSteel, effectiveTensionArea, loadDuration, strainRatio)
        {
            // The strain level cannot be passed through the primary constructor, so the factory
            // must set it here.
            StrainLevel = strainLevel
        };

    /// <summary>
    /// Constructs <see cref="CrackWidthParameters"/> for a case controlled by bonded tendons, whose credit
    /// is given by <paramref name="tendons"/>.
    /// </summary>
    public static CrackWidthParameters CreateBondedTendonControlled(
        Pressure sigmaPCracked,
        TendonStressAtZeroConcreteStrain atZeroConcreteStrain,
        BondedTendonCredit tendons,
        Pressure fck,
        Pressure fctm,
        Pressure ecm,
        Length cover,
        Length? tendonSpacing,
        Length d,
        Length h,
        Length x,
        StressedSteelDepth stressedSteel,
        EffectiveTensionArea effectiveTensionArea,
        CrackControlSteelScope scope,
        CrackWidthStrainLevel strainLevel,
        LoadDuration loadDuration = LoadDuration.LongTerm,
        double strainRatio = 0) =>
        new CrackWidthParameters(new CrackControllingSteel.BondedTendons(
            sigmaPCracked,
            atZeroConcreteStrain,
            tendons)
        {
            Cover = cover,
            Scope = scope,
        }, fck, fctm, ecm, tendonSpacing, d, h, x, stressedSteel, effectiveTensionArea, loadDuration, strainRatio)
        {
            // The tendon factory passes no elastic modulus and sets no stress origin, so those
            // come from the tendon steel record.
            StrainLevel = strainLevel
        };

    /// <summary>
    /// Stress and modulus are read from whichever steel variant controls, bars or bonded tendons.
    /// </summary>
    public double Stress_MPa => ControllingSteel.Stress.Megapascals;
    public double ElasticModulus_MPa => ControllingSteel.ElasticModulus.Megapascals;
    public double Fck_MPa => Fck.Megapascals;
    public double Fctm_MPa => Fctm.Megapascals;
    public double Ecm_MPa => Ecm.Megapascals;
    /// <summary>
    /// This stays null when no bar or tendon spacing was supplied.
    /// </summary>
    public double? BarSpacing_mm => BarSpacing?.Millimeters;
    public double EffectiveDepth_mm => EffectiveDepth.Millimeters;
    public double SectionHeight_mm => SectionHeight.Millimeters;
    public double NeutralAxisDepth_mm => NeutralAxisDepth.Millimeters;
    /// <summary>
    /// The factor depends only on the load duration and is taken from the crack width calculator.
    /// </summary>
    public double Kt => EC2CrackWidthCalculator.kt_duration(LoadDuration);
    /// <summary>
    /// This is the steel modulus divided by the concrete modulus, so 200000 over 33000 gives about
    /// 6.06. A zero Ecm yields infinity or NaN, not an exception.
    /// </summary>
    public double AlphaE => ElasticModulus_MPa / Ecm_MPa;
}

/// <summary>
/// What the effective tension area is taken from.
/// </summary>
public abstract record EffectiveTensionArea
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so FromClip and
    /// RectangleWithoutSection are the only variants.
    /// </summary>
    private EffectiveTensionArea() { }

    public static EffectiveTensionArea Clipped(
        Area area,
        EffectiveTensionDepth depth) => new FromClip(area, depth);

    public sealed record FromClip(Area Area, EffectiveTensionDepth Depth) : EffectiveTensionArea;

    /// <summary>
    /// This variant carries only a web width and holds no area or depth.
    /// </summary>
    public sealed record RectangleWithoutSection(Length WebWidth) : EffectiveTensionArea;
}
