/*
 * Supplies the EN 1992-1-1:2023 rules that the section-design code asks a Eurocode 2 version for:
 * constants, clause labels and builders for shear, creep, shrinkage, torsion and crack-spacing
 * expressions. Only two instances exist, one per design loading age, and they differ only in the
 * K_tc factor that feeds f_cd. Shear crushing resistance is computed directly as a Force after
 * input guards. Creep and shrinkage requests pair a domain-breach check with a deferred Annex B
 * expression builder. Tie-face crack spacing is built as an expression tree from bar, tendon or
 * depth data and then evaluated.
 */
using System;
using System.Runtime.CompilerServices;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Anchorage;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using BondType = ZalroNo.Section.DomainObjects.Materials.BondType;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

public sealed class Eurocode2Version2023 : IEurocode2Version
{
    /// <summary>
    /// <c>true</c> while EN 1992-1-1:2023 has no usable national annexes, so the version is
    /// not offered for selection yet.
    /// </summary>
    public const bool IsComingSoon = true;

    /// <summary>
    /// Because the constructor is private, this field and Instance are the only two objects of the
    /// class, and For hands out one of them.
    /// </summary>
    private static readonly Eurocode2Version2023 LoadedAfterThreeMonths =
        new(DesignLoadingAge.AtLeastThreeMonths);

    /// <summary>
    /// The default instance, whose Ktc resolves to KtcOtherCases (0.85).
    /// </summary>
    public static Eurocode2Version2023 Instance { get; } =
        new(DesignLoadingAge.AnyAge);

    /// <summary>
    /// The instance for the current loading-age toggle. Ktc is mandated by EC2:2023 §5.1.6
    /// (clause (1)) — it is NOT a National Annex choice, so both instances are always available.
    /// </summary>
    public static Eurocode2Version2023 For(DesignLoadingAge designLoadingAge) => designLoadingAge switch
    {
        DesignLoadingAge.AnyAge => Instance,
        DesignLoadingAge.AtLeastThreeMonths => LoadedAfterThreeMonths,
        _ => throw new SwitchExpressionException(designLoadingAge),
    };

    /// <summary>Reference concrete strength f<sub>ck,ref</sub> = 40 MPa.</summary>
    public static readonly Pressure FckRef = Pressure.FromMegapascals(40);

    /// <summary>
    /// The strength-reduction factor 0.85 — K<sub>tc</sub> for all cases other than loading
    /// after at least three months of concrete age (§5.1.6(1)).
    /// </summary>
    public const double KtcOtherCases = 0.85;

    /// <summary>
    /// The strength-reduction factor 1.00 — applied when the cross-section is loaded after at
    /// least three months of concrete age. As with <see cref="KtcOtherCases"/> this is mandated
    /// by §5.1.6(1), not chosen in a National Annex.
    /// </summary>
    public const double KtcLoadingAfterThreeMonths = 1.0;

    /// <summary>
    /// The secant-modulus coefficient k<sub>E</sub> = 9500 passed to the EC2:2023 secant-modulus expression.
    /// </summary>
    public const double KE = 9500;

    /// <summary>
    /// Leading factor of the V_Rdmax formula in CalculateVRdmax, applied to f_cd before b_w and z.
    /// </summary>
    public const double CompressionFieldStrengthReduction = 0.5;

    /// <summary>
    /// The shear-tension anchorage rule EC2:2023 applies.
    /// </summary>
    public ShearTensionAnchorage ShearTensionAnchorage { get; } = new ShearTensionAnchorage.ProportionalBeyondDepth();

    /// <summary>
    /// The resistance lever arm is taken from a fixed clause, while the chord lever arm is solved.
    /// </summary>
    public ShearLeverArmReading ShearLeverArm { get; } = new ShearLeverArmReading
    {
        Resistance = new ShearLeverArmSource.Defined("EC2 8.2.1(3)"),
        Chord = new ShearLeverArmSource.Solved(),
    };

    /// <summary>
    /// Clause and result labels shown in the creep/shrinkage panel; the notional-size rule is the
    /// 2023 one and no band figure is supplied.
    /// </summary>
    public CreepPanelClauses CreepPanelClauses { get; } = new CreepPanelClauses
    {
        CreepBand = "EC2 Annex B.5",
        CreepCoefficient = "EC2 Annex B.5",
        CreepCoefficientResult = "Creep coefficient (B.5)",
        ShrinkageBand = "EC2 Annex B.6",
        ShrinkageStrain = "EC2 Annex B.6",
        ShrinkageStrainResult = "Total shrinkage (B.23)",
        EffectiveModulus = "EC2 §9.1(4)",
        Deflection = "§9.3.4",
        NotionalSize = NotionalSizeClause.Ec2023,
        BandFigures = CreepPanelFigures.NoFigureHeld.Instance,
    };

    /// <summary>
    /// The loading age is stored once and read by Ktc on every access, so an instance never changes
    /// its factor.
    /// </summary>
    private Eurocode2Version2023(DesignLoadingAge designLoadingAge)
    {
        DesignLoadingAge = designLoadingAge;
    }

    public DesignLoadingAge DesignLoadingAge { get; }

    public string StandardReference => "EN 1992-1-1:2023";

    public string DisplayName => "Eurocode 2:2023";

    /// <summary>
    /// Clause reference for the minimum eccentricity.
    /// </summary>
    public string MinimumEccentricityClause => "EC2 8.1.1(5)";

    /// <summary>
    /// Clause reference for second-order effects.
    /// </summary>
    public string SecondOrderEffectsClause => "§7.4";

    /// <summary>
    /// λ = 0.8.
    /// </summary>
    public double GetLambda(Pressure fck) => 0.8;

    /// <summary>
    /// η = 1.0.
    /// </summary>
    public double GetEta(Pressure fck) => 1.0;

    /// <summary>
    /// k_fl is fixed at 1.0 in MeanCrackSpacing, so its bar term reduces to k_b/7.2·φ/ρ_p,eff.
    /// </summary>
    private const double KflPureTension = 1.0;

    /// <summary>
    /// Upper limit for cot θ; the lower limit of 1.0 is written directly in the CalculateVRdmax
    /// guard.
    /// </summary>
    private const double CotThetaMax = 2.5;

    /// <summary>
    /// k<sub>w</sub> — the factor in the mean crack spacing cap 1.3/k<sub>w</sub>·(h − x).
    /// </summary>
    public const double Kw = 1.7;

    /// <summary>
    /// Formula reference attached to every ρ_p,eff step, for both the tendon-only and bar paths.
    /// </summary>
    private const string RhoPEffRef = "EC2 Formula (9.12)";
    private const string Xi1Ref = "EC2 Formula (9.6)";
    /// <summary>
    /// Note passed to RhoPEffRule.Step when ρ_p,eff goes into Formula (9.15), used by the ribbed,
    /// indented and tendon-only paths.
    /// </summary>
    private const string RhoPEffDividesFormula915 =
        "Required because $\\rho_{p,eff}$ divides EC2 Formula (9.15).";
    /// <summary>
    /// The same kind of note for the plain-bar path, whose spacing is Formula (I.25).
    /// </summary>
    private const string RhoPEffDividesFormulaI25 =
        "Required because $\\rho_{p,eff}$ divides EC2 Formula (I.25).";

    public double NarrowingZoneReduction => 0.0;

    /// <summary>
    /// The strength-reduction factor <c>K<sub>tc</sub></c>, mandated by EC2:2023 §5.1.6(1): 0.85
    /// for all other cases, 1.00 for cross-sections loaded after at least three months of concrete
    /// age. Constant per instance — the loading-age toggle picks the instance, not a value.
    /// </summary>
    public double Ktc => DesignLoadingAge switch
    {
        DesignLoadingAge.AnyAge => KtcOtherCases,
        DesignLoadingAge.AtLeastThreeMonths => KtcLoadingAfterThreeMonths,
        _ => throw new SwitchExpressionException(DesignLoadingAge),
    };

    /// <summary>
    /// EC2:2023 <c>f_cd = η_cc·K_tc·f_ck/γ_c</c> (§5.1.6(1)).
    /// </summary>
    public FcdReductionRule FcdReduction => new FcdReductionRule.EtaCcKtc(FckRef, Ktc);

    /// <summary>
    /// The clause and formula referenced for f<sub>cd</sub>.
    /// </summary>
    public (string Clause, string Formula) FcdPopupReference => ("EC2 §5.1.6(1)", "EC2 Formula (5.3)");

    /// <summary>
    /// Delegates to the 2023 secant-modulus expression with the coefficient KE = 9500.
    /// </summary>
    public SecantModulus SecantModulus(Section.DomainObjects.Materials.ConcreteGrade grade) =>
        Materials.SecantModulus.Ec2023(grade, KE);

    /// <summary>
    /// No section verification against brittle failure of tendons.
    /// </summary>
    public TendonFailureRule BrittleFailureOfTendons => new TendonFailureRule.NoSectionVerification();

    public StrutAngleRange StrutAngleRange => StrutAngleRange.MinimalInclination.Instance;

    /// <summary>
    /// V_Rdmax = 0.5·f_cd·b_w·z/(cot θ + 1/cot θ), with cot θ limited to [1, CotThetaMax].
    /// Guards throw ArgumentOutOfRangeException by parameter name.
    /// </summary>
    public Force CalculateVRdmax(ShearParameters parameters, Length z, double thetaDeg, IEurocode2NationalAnnex na)
    {
        // Raw values in MPa and mm, so the product below is in newtons.
        double fcd = parameters.Fcd_MPa;
        double bw = parameters.Bw_mm;
        double zMm = z.Millimeters;

        // The negated comparison also rejects NaN, which a plain "fcd <= 0" test would let
        // through.
        if (!(fcd > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(parameters), fcd, "f_cd must be positive.");
        }
        if (!(bw > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(parameters), bw, "b_w must be positive.");
        }
        if (!(zMm > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(z), zMm, "z must be positive.");
        }

        // Degrees are converted to radians before taking the tangent; for example, θ = 45° gives
        // cot θ ≈ 1.0 and θ = 30° gives about 1.732. θ = 90° gives a cot near zero and θ = 0° an
        // infinite one, so both fail the range check.
        double cotTheta = 1.0 / Math.Tan(thetaDeg * Math.PI / 180.0);
        // Written with negations so that a NaN cot θ also throws.
        if (!(cotTheta >= 1.0) || !(cotTheta <= CotThetaMax))
        {
            throw new ArgumentOutOfRangeException(
                nameof(thetaDeg),
                thetaDeg,
                $"cot θ must lie in [1, {CotThetaMax}], the EC2:2023 8.2.3(4) range without axial force for ductility class B/C.");
        }

        // Example: f_cd = 20 MPa, b_w = 300 mm, z = 450 mm and θ = 45° give 0.5·20·300·450/(1 + 1)
        // = 675 000 N.
        return Force.FromNewtons(CompressionFieldStrengthReduction * fcd * bw * zMm / (cotTheta + 1.0 / cotTheta));
    }

    public StepExpr UltimateDryingShrinkage(UltimateDryingShrinkageInputs inputs) =>
        UltimateShrinkageExprs.UltimateDryingShrinkage2023(inputs.Fcm, inputs.RH, inputs.CementClass);

    /// <summary>
    /// The autogenous request is served by the 2023 basic-shrinkage expression, which needs only
    /// f_cm and the cement class.
    /// </summary>
    public StepExpr UltimateAutogenousShrinkage(UltimateAutogenousShrinkageInputs inputs) =>
        UltimateShrinkageExprs.UltimateBasicShrinkage2023(inputs.Fcm, inputs.CementClass);

    /// <summary>
    /// The domain-breach check runs immediately, while the creep expression is handed to
    /// CreepShrinkageOutcome.Of as a delegate and is not built here.
    /// </summary>
    public CreepShrinkageOutcome CreepCoefficientExpr(CreepCoefficientInputs inputs) =>
        CreepShrinkageOutcome.Of(
            AnnexBCreepShrinkageExprs2023.CreepDomainBreach(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.T0_days),
            () => AnnexBCreepShrinkageExprs2023.CreepCoefficient(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.T0_days, inputs.CementClass, inputs.TNote));

    /// <summary>
    /// Same pattern as creep, with the drying start age t_s taking the place of the loading age
    /// t_0.
    /// </summary>
    public CreepShrinkageOutcome ShrinkageStrainExpr(ShrinkageStrainInputs inputs) =>
        CreepShrinkageOutcome.Of(
            AnnexBCreepShrinkageExprs2023.ShrinkageDomainBreach(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.Ts_days),
            () => AnnexBCreepShrinkageExprs2023.ShrinkageStrain(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.Ts_days, inputs.CementClass, inputs.TNote));

    public CreepShrinkageOutcome DryingShrinkageExpr(DryingShrinkageInputs inputs) =>
        CreepShrinkageOutcome.Of(
            AnnexBCreepShrinkageExprs2023.DryingShrinkageDomainBreach(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.Ts_days),
            () => AnnexBCreepShrinkageExprs2023.DryingShrinkage(
                inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.Ts_days, inputs.CementClass, inputs.TNote));

    /// <summary>
    /// Basic shrinkage is checked on f_cm and t alone, without notional size or humidity.
    /// </summary>
    public CreepShrinkageOutcome AutogenousShrinkageExpr(AutogenousShrinkageInputs inputs) =>
        CreepShrinkageOutcome.Of(
            AnnexBCreepShrinkageExprs2023.BasicShrinkageDomainBreach(inputs.Fcm, inputs.T_days),
            () => AnnexBCreepShrinkageExprs2023.BasicShrinkage(
                inputs.Fcm, inputs.T_days, inputs.CementClass, inputs.TNote));

    /// <summary>
    /// The lambda scales E_cm by 1.05 before MaterialExprs.EffectiveModulus combines it with the
    /// creep coefficient φ.
    /// </summary>
    public CalcValue<Pressure> EffectiveModulus(CalcValue<Pressure> ecm, CalcExpr phi) =>
        MaterialExprs.EffectiveModulus(
            (Expr eCm) => 1.05 * eCm,
            ecm,
            phi,
            "Effective modulus (9.1)",
            "EC2 Formula (9.1)");

    public TorsionCrushing TorsionCrushing => TorsionCrushing.Ec2023Formula884.Instance;

    public TorsionReinforcement TorsionReinforcement => TorsionReinforcement.Ec2023Formulae882883.Instance;

    public TorsionNeglectGate TorsionNeglectGate => TorsionNeglectGate.Ec2023NotStated.Instance;

    public TorsionClauses TorsionClauses => TorsionClauses.Ec2023;

    public TorsionSpalling TorsionSpalling => TorsionSpalling.Ec2023ReducedCover.Instance;

    /// <summary>
    /// Linear interaction: torsion and shear utilisations are added and paired with 1.0, so 0.6 +
    /// 0.3 gives 0.9.
    /// </summary>
    public CalcExpr ShearTorsionInteraction(Expr torsionUtilization, Expr shearUtilization) =>
        new CalcExpr(torsionUtilization + shearUtilization, 1.0);

    public CalcValue<Length> BuildCrackWidthExpression(
        CrackWidthParameters parameters,
        IEurocode2NationalAnnex na)
    {
        throw new NotImplementedException(
            "EC2:2023 §9 reflective crack-width Expr build is a separate follow-up. "
            + "See ROADMAP.md for the dedicated rewrite plan.");
    }

    /// <inheritdoc cref="IEurocode2Version.BuildTieFaceCrackSpacing" />
    public TieFaceCrackSpacing BuildTieFaceCrackSpacing(
        CrackWidthNaFrame.TieBand band,
        IEurocode2NationalAnnex na,
        BondCondition bond,
        CrackSpacingK1 k1,
        StrandBond strandBond,
        RhoPEffRule rhoPEff)
    {
        // x is fixed at 0 mm, so the cap 1.3/k_w·(h − x) becomes 1.3/k_w·h; with h = 500 mm this
        // is about 382.4 mm.
        var h = Expr.Var("h", band.H_mm, "mm") with { Label = "section depth" };
        var x = Expr.Var("x", 0.0, "mm") with { Label = "neutral axis depth" };
        var acEff = Expr.Var("A_c,eff", band.AcEff.SquareMillimeters, "mm²")
            with { Label = "effective tension area" };
        // Three cases in order: if bars are present, bars are used, plus any credited tendons.
        // Otherwise, if the band holds tendons, the ribbed formula is used with the tendon cover,
        // equivalent diameter and a ρ_p,eff from tendons alone. With neither, only the depth cap
        // remains. The chosen expression is evaluated before wrapping.
        return new TieFaceCrackSpacing((band.Bars is { } bars
                ? TieBarsSpacing(
                    bars, TieBandTendons.In(band, strandBond), bond, band.Scope, acEff, h, x, rhoPEff)
                : TieBandTendons.In(band, strandBond) is { } bareTendons
                    ? MeanCrackSpacing(
                        Expr.Var("c", bareTendons.Cover_mm, "mm") with { Label = "concrete cover" },
                        new Var("\\phi_{\\mathrm{p}}", bareTendons.Credit.EquivalentDiameter_mm, "mm")
                            { Label = "equivalent tendon diameter" },
                        rhoPEff.Step(
                            TendonsAloneNumerator(bareTendons.Credit, band.Scope) / acEff,
                            RhoPEffRef, RhoPEffDividesFormula915),
                        bareTendons.Band.HighestAsCast,
                        h, x)
                    : MeanCrackSpacingCap(h, x)).Evaluate());
    }

    private static StepExpr TieBarsSpacing(
        CrackWidthNaFrame.BandBars bars,
        TieBandTendons? credited,
        BondCondition bond,
        CrackControlSteelScope scope,
        Var acEff,
        Var h,
        Var x,
        RhoPEffRule rhoPEff)
    {
        // The bar area goes through the scope before it enters ρ_p,eff.
        var c = Expr.Var("c", bars.Cover_mm, "mm") with { Label = "concrete cover" };
        var phi = new Var("\\phi", bars.PhiEq_mm, "mm") { Label = "equivalent bar diameter" };
        var barArea = scope.BarArea(Expr.Var("A_s", bars.AsEff.SquareMillimeters, "mm²")
            with { Label = "tension reinforcement area" });
        // When tendons are credited, CrackSpacingExprs.BarsAndCreditedTendons builds the numerator
        // from the bar area, the bar diameter and the tendon credit, using the ξ₁ reference.
        var numerator = credited is null
            ? barArea
            : CrackSpacingExprs.BarsAndCreditedTendons(barArea, phi, credited.Credit, scope, Xi1Ref);
        var ratio = numerator / acEff;

        // The bond surface selects the formula; any surface other than the three listed throws.
        return bond.Surface switch
        {
            // Ribbed and indented bars take the ribbed formula.
            BondType.HighBond or BondType.Profiled
                => MeanCrackSpacing(
                    c, phi, rhoPEff.Step(ratio, RhoPEffRef, RhoPEffDividesFormula915), bars.HighestAsCast, h, x),
            BondType.Plain => PlainBarMeanCrackSpacing(
                c, phi, rhoPEff.Step(ratio, RhoPEffRef, RhoPEffDividesFormulaI25), h, x),
            _ => throw new SwitchExpressionException(bond.Surface),
        };
    }

    private static StepExpr MeanCrackSpacing(
        Var c,
        Var φ,
        StepExpr ρ_p_eff,
        CrackWidthNaFrame.CastLevel steelAsCast,
        Var h,
        Var x)
    {
        var kFl = Expr.Var("k_fl", KflPureTension, null)
            with { Label = "strain distribution factor" };
        // k_b is read from Figure 11.4 using the steel position above the formwork bottom and
        // below the free surface as cast.
        var bondCondition = Expr.Var(
                "k_b",
                BarBondCondition.FromFigure114(
                    UnitsNet.Length.FromMillimeters(steelAsCast.AboveFormworkBottom_mm),
                    UnitsNet.Length.FromMillimeters(steelAsCast.BelowFreeSurface_mm)).Kb2023,
                null)
            with { Label = "bond condition factor" };
        // The smaller of the bond formula and the depth cap. Example with k_b = 1.0, c = 30 mm, φ
        // = 16 mm, ρ_p,eff = 0.02 and h = 500 mm: 45 + 16/(7.2·0.02) ≈ 156.1 mm, which is below
        // the 382.4 mm cap, so 156.1 mm.
        return Expr.Step(
            "s_r,m,cal",
            Expr.Min(
                1.5 * c + kFl * bondCondition / 7.2 * φ / ρ_p_eff,
                MeanCrackSpacingCap(h, x)),
            "Mean final crack spacing",
            UnitConversion.Millimeters)
            with { EurocodeRef = "EC2 Formula (9.15)" };
    }

    /// <summary>
    /// Upper bound 1.3/k<sub>w</sub>·(h − x) on the mean crack spacing.
    /// </summary>
    private static Expr MeanCrackSpacingCap(Var h, Var x)
    {
        // With k_w = 1.7 the cap factor is 1.3/1.7 ≈ 0.765 of (h − x).
        Var kW = Expr.Var("k_w", Kw, null) with { Label = "characteristic crack spacing factor" };
        return 1.3 / kW * (h - x);
    }

    private static StepExpr PlainBarMeanCrackSpacing(
        Var c,
        Var φ,
        StepExpr ρ_p_eff,
        Var h,
        Var x)
    {
        // Plain bars use 2c + 0.56φ/ρ_p,eff, and their cap 1.3·(h − x) has no k_w. Example with c
        // = 30 mm, φ = 16 mm, ρ_p,eff = 0.02 and h = 500 mm: 60 + 448 = 508 mm, which is below the
        // 650 mm cap.
        return Expr.Step(
            "s_r,m,cal",
            Expr.Min(
                2.0 * c + 0.56 * φ / ρ_p_eff,
                1.3 * (h - x)),
            "Mean final crack spacing (plain bars)",
            UnitConversion.Millimeters)
            with { EurocodeRef = "EC2 Formula (I.25)" };
    }

    /// <summary>
    /// The ξ₁·A_p′ numerator of ρ_p,eff when only tendons are in the tension zone.
    /// </summary>
    private static Expr TendonsAloneNumerator(
        BondedTendonCredit tendons,
        CrackControlSteelScope scope)
    {
        // ξ₁ is shown as its own step holding the tendons' bond strength ratio, so the report
        // displays it before it multiplies the area.
        var xi1 = Expr.Step(
            new SymbolDef(@"\xi_1", null),
            Expr.Var("ξ", tendons.BondStrengthRatio, null)
                with { Label = "bond strength ratio" },
            "Adjusted bond strength ratio (only prestressing steel controls cracking)")
            with { EurocodeRef = Xi1Ref };
        // The tendon area goes through the scope in the same way the bar area does in
        // TieBarsSpacing.
        return xi1 * scope.TendonArea(
            new Var(@"A_{\mathrm{p}}'", tendons.Area_mm2, "mm²")
                { Label = "tendon area in the tension zone" });
    }
}
