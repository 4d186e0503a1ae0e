/*
 * Implements the 2004 edition of Eurocode 2 as one shared instance of IEurocode2Version. Most
 * members hand back fixed rule objects and clause labels, or pass converted inputs on to formula
 * helpers. The crack-width path is the main logic. BuildCrackWidthExpression makes the h and x
 * leaves and picks k_1 by steel kind. BuildCrackWidthEstimate then collects the steel leaves and
 * may replace the stated bar stress with a walked one. It builds A_c,eff, ρ_p,eff, Δσ_ts and the
 * governing strain difference, then chooses the form of w_k from the selected spacing and the
 * strain level. BuildTieFaceCrackSpacing is a separate path that always works at x = 0. Everything
 * is either get-only or static, so no call order is required.
 */
using System;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

/// <summary>
/// EC2:2004 — the 2004 entry in the <see cref="IEurocode2Version"/> menu. Only concrete in
/// <see cref="Instance"/>; the <see cref="IEurocode2Version"/> seam is where a second edition would fit.
/// </summary>
public sealed class Eurocode2Version2004 : IEurocode2Version
{
    /// <summary>
    /// Reference labels shared by the ρ_p,eff and ξ₁ steps. RhoPEffRef is used only where bars
    /// alone form the numerator. The corrigendum label is used wherever tendon area enters the
    /// numerator, whether through credited tendons, bars read at a tendon or tendons alone.
    /// </summary>
    private const string Xi1Ref = "EC2 Eq. 7.5";
    private const string RhoPEffRef = "EC2 Eq. 7.10";
    private const string RhoPEffCorrigendumRef = "EC2 Eq. 7.10 (AC:2010)";

    /// <summary>
    /// The private constructor below means callers can reach the class only through this property.
    /// The instance holds nothing but get-only rule objects and labels, so every caller shares it.
    /// </summary>
    public static Eurocode2Version2004 Instance { get; } = new();

    public FcdReductionRule FcdReduction { get; } = new FcdReductionRule.AnnexAlphaCc();

    public TendonFailureRule BrittleFailureOfTendons { get; } = new TendonFailureRule.ReducedTendonAreaUnderFrequentMoment();

    /// <summary>
    /// The resistance check and the chord each read the lever arm from a different source object.
    /// Changing one of them leaves the other reading unchanged.
    /// </summary>
    public ShearLeverArmReading ShearLeverArm { get; } = new ShearLeverArmReading
    {
        Resistance = new ShearLeverArmSource.Floored(),
        Chord = new ShearLeverArmSource.Solved(),
    };

    public ShearTensionAnchorage ShearTensionAnchorage { get; } = new ShearTensionAnchorage.CountedBeyondAnchorage();

    /// <summary>
    /// The string members are display labels for the creep and shrinkage panel. NotionalSize and
    /// BandFigures are the only members that choose objects the panel works with.
    /// </summary>
    public CreepPanelClauses CreepPanelClauses { get; } = new CreepPanelClauses
    {
        CreepBand = "EC2 §3.1.4",
        CreepCoefficient = "EC2 Appendix B",
        CreepCoefficientResult = "Creep coefficient (B.1)",
        ShrinkageBand = "EC2 §3.1.4",
        ShrinkageStrain = "EC2 §3.1.4 + Appendix B",
        ShrinkageStrainResult = "Total shrinkage (3.8)",
        EffectiveModulus = "EC2 §7.4.3(5)",
        Deflection = "§7.4.3",
        NotionalSize = NotionalSizeClause.Ec2004,
        BandFigures = CreepPanelFigures.Ec2004Fig31Tables32And33.Instance,
    };

    private Eurocode2Version2004() { }

    public string StandardReference => "EN 1992-1-1:2004";
    public string DisplayName => "Eurocode 2:2004";
    public string MinimumEccentricityClause => "EC2 6.1(4)";
    public string SecondOrderEffectsClause => "§5.8";

    /// <summary>
    /// fck is converted to MPa here because the stress-block helpers take a plain double. GetEta
    /// below does the same.
    /// </summary>
    public double GetLambda(Pressure fck) => Ec2_2004StressBlock.Lambda(fck.Megapascals);

    public double GetEta(Pressure fck) => Ec2_2004StressBlock.Eta(fck.Megapascals);

    public double NarrowingZoneReduction => Ec2_2004StressBlock.NarrowingZoneReduction;

    public (string Clause, string Formula) FcdPopupReference => ("EC2 §3.1.6(1)", "EC2 Equation 3.15");

    /// <summary>The 2004 table: one E_cm per grade.</summary>
    public SecantModulus SecantModulus(ConcreteGrade grade) => Materials.SecantModulus.Ec2004(grade);

    /// <summary>The strut angle limits set by the chosen National Annex.</summary>
    public StrutAngleRange StrutAngleRange => StrutAngleRange.NationalAnnexLimits.Instance;

    /// <summary>
    /// Every ShearParameters value is passed in N, mm or MPa, and z is converted to millimetres to
    /// match. The helper's double result is read as newtons, so these units must stay consistent.
    /// The cot θ upper limit comes from the chosen National Annex.
    /// </summary>
    public Force CalculateVRdmax(ShearParameters parameters, Length z, double thetaDeg, IEurocode2NationalAnnex na)
    {
        double vRdmax = EC2Formulas.VRdmax(
            parameters.Bw_mm,
            z.Millimeters,
            parameters.Fck_MPa,
            thetaDeg,
            na.CotThetaMax,
            parameters.NEd_N,
            parameters.Ac_mm2,
            parameters.Fcd_MPa);
        return Force.FromNewtons(vRdmax);
    }

    /// <inheritdoc />
    public StepExpr UltimateDryingShrinkage(UltimateDryingShrinkageInputs inputs)
    {
        return UltimateShrinkageExprs.UltimateDryingShrinkage(inputs.Fcm, inputs.RH, inputs.CementClass, inputs.H0_mm);
    }

    /// <inheritdoc />
    public StepExpr UltimateAutogenousShrinkage(UltimateAutogenousShrinkageInputs inputs)
    {
        return UltimateShrinkageExprs.UltimateAutogenousShrinkage(inputs.Fck);
    }

    /// <inheritdoc />
    public CreepShrinkageOutcome CreepCoefficientExpr(CreepCoefficientInputs inputs)
    {
        // The age check comes first, so it wins when both inputs are bad. For example, t = 20, t0
        // = 28 and h0 = 0 reports AgeBeforeLoading. When the ages are fine, h0 = 0 reports
        // NotionalSizeNotPositive, because only a value strictly above zero passes.
        CreepShrinkageDomainBreach? breach;
        if (inputs.T_days < inputs.T0_days)
            breach = new CreepShrinkageDomainBreach.AgeBeforeLoading();
        else if (inputs.H0_mm > 0)
            breach = null;
        else
            breach = new CreepShrinkageDomainBreach.NotionalSizeNotPositive();
        // The expression is reached either way, so the page can lay it out faded.
        return CreepShrinkageOutcome.Of(breach, () => MaterialExprs.CreepCoefficient(
            inputs.H0_mm, inputs.Fcm, inputs.RH, inputs.T_days, inputs.T0_days, inputs.CementClass, inputs.TNote));
    }

    /// <inheritdoc />
    public CreepShrinkageOutcome ShrinkageStrainExpr(ShrinkageStrainInputs inputs)
    {
        // The total shrinkage strain and the drying shrinkage below share one h0 check. Neither
        // method checks whether t comes before t_s.
        return CreepShrinkageOutcome.Of(DryingShrinkageDomainBreach(inputs.H0_mm),
            () => MaterialExprs.ShrinkageStrain(inputs.H0_mm, inputs.Fck, inputs.Fcm, inputs.RH,
                inputs.T_days, inputs.Ts_days, inputs.CementClass, inputs.TNote));
    }

    /// <inheritdoc />
    public CreepShrinkageOutcome DryingShrinkageExpr(DryingShrinkageInputs inputs)
    {
        return CreepShrinkageOutcome.Of(DryingShrinkageDomainBreach(inputs.H0_mm),
            () => MaterialExprs.DryingShrinkage(inputs.H0_mm, inputs.Fcm, inputs.RH,
                inputs.T_days, inputs.Ts_days, inputs.CementClass, inputs.TNote));
    }

    private static CreepShrinkageDomainBreach? DryingShrinkageDomainBreach(double h0_mm) =>
        // The drying shrinkage needs a positive notional size h₀.
        h0_mm > 0 ? null : new CreepShrinkageDomainBreach.NotionalSizeNotPositive();

    /// <inheritdoc />
    public CreepShrinkageOutcome AutogenousShrinkageExpr(AutogenousShrinkageInputs inputs)
    {
        // A null breach is always passed here. Autogenous shrinkage is never flagged, whatever its
        // age or notional size.
        return CreepShrinkageOutcome.Of(null,
            () => MaterialExprs.AutogenousShrinkage(inputs.Fck, inputs.T_days, inputs.TNote));
    }

    /// <inheritdoc />
    public CalcValue<Pressure> EffectiveModulus(CalcValue<Pressure> ecm, CalcExpr phi) =>
        EffectiveModulusStep(ecm.Expr, phi, UnitConversion.Gigapascals).AsCalcValue<Pressure>();

    // Equation 7.20 over the given secant modulus. Shared by the effective-modulus row and the
    // long-term modular ratio below.
    private static StepExpr EffectiveModulusStep(Expr ecm, CalcExpr phi, UnitConversion unit)
    {
        // The identity lambda uses E_cm exactly as given. Through the unit argument, the public
        // effective-modulus row is shown in GPa, while RatioOn shows the same step in MPa next to
        // E_steel.
        return MaterialExprs.EffectiveModulusStep(
            E_cm => E_cm,
            ecm,
            phi,
            "Effective modulus (7.20)",
            "EC2 Eq. 7.20",
            unit);
    }

    /// <summary>
    /// Only bars whose stress comes from a section carry that section's concrete stiffness.
    /// Number-only bars, bonded tendons and bars read at a tendon all fall back to AtLoading. The
    /// switch has no default arm, so a steel kind it does not list throws a
    /// SwitchExpressionException.
    /// </summary>
    private static ConcreteStiffness StiffnessBehind(CrackControllingSteel steel)
    {
        return steel switch
        {
            CrackControllingSteel.Bars bars => bars.StressOrigin switch
            {
                SteelStressOrigin.OnTheCrackedSection c => c.Walk.Stiffness,
                SteelStressOrigin.OnTheLongTermSection l => l.Stiffness,
                SteelStressOrigin.NumberOnly => new ConcreteStiffness.AtLoading(),
            },
            CrackControllingSteel.BondedTendons or CrackControllingSteel.BarsReadAtTendon => new ConcreteStiffness.AtLoading(),
        };
    }

    /// <summary>
    /// AtLoading returns the short-term α_e unchanged. LongTerm divides E_steel by the Eq. 7.20
    /// effective modulus for that stiffness's φ. For example, E_s = 200000 MPa, E_cm = 33000 MPa
    /// and φ = 2 give E_c,eff = 11000 MPa and α_eff ≈ 18.18. Only the stress walk uses this ratio.
    /// </summary>
    private static Expr RatioOn(
        ConcreteStiffness stiffness, Expr E_steel, Expr E_cm, Expr α_e)
    {
        return stiffness switch
        {
            ConcreteStiffness.AtLoading => α_e,
            ConcreteStiffness.LongTerm l => Expr.Step(
                (SymbolDef)@"\alpha_{\mathrm{eff}}",
                E_steel / EffectiveModulusStep(E_cm, l.Phi, UnitConversion.Megapascals),
                "Effective modular ratio",
                UnitConversion.Dimensionless,
                2),
        };
    }

    /// <inheritdoc />
    public TorsionCrushing TorsionCrushing => TorsionCrushing.Ec2004Eq630.Instance;

    /// <inheritdoc />
    public TorsionReinforcement TorsionReinforcement => TorsionReinforcement.Ec2004Eq628.Instance;

    /// <inheritdoc />
    public TorsionNeglectGate TorsionNeglectGate => TorsionNeglectGate.Ec2004Eq631.Instance;

    /// <inheritdoc />
    public TorsionClauses TorsionClauses => TorsionClauses.Ec2004;

    /// <inheritdoc />
    public TorsionSpalling TorsionSpalling => TorsionSpalling.Ec2004WholeSection.Instance;

    /// <inheritdoc />
    public CalcExpr ShearTorsionInteraction(Expr torsionUtilization, Expr shearUtilization) =>
        new(torsionUtilization + shearUtilization, 1.0);

    /// <inheritdoc />
    public CalcValue<Length> BuildCrackWidthExpression(CrackWidthParameters p, IEurocode2NationalAnnex na)
    {
        // h and x are built once and shared by every steel branch and the A_c,eff rectangle.
        var h = Expr.Var("h", p.SectionHeight_mm, "mm") with { Label = "section depth" };
        // The staged-state annotation is attached only for the two staged cracked states. The
        // explanation is attached only for bars on the cracked section, whose x comes from the
        // section solve.
        var x = Expr.Var("x", p.NeutralAxisDepth_mm, "mm") with
        {
            Label = "neutral axis depth",
            Annotation = p.CrackedState is CrackedStateOrigin.StagedOnTheSlab
                                                or CrackedStateOrigin.StagedInTheTopping
                ? "Cracked staged state: condition I uncracked on the slab alone, condition II and the differential shrinkage on the cracked composite."
                : null,
            Explanation = p.ControllingSteel is CrackControllingSteel.Bars { StressOrigin: SteelStressOrigin.OnTheCrackedSection }
                ? "Found numerically: the depth at which the stresses balance the applied actions with no concrete in tension."
                : null,
        };
        // Bars and bars read at a tendon take k_1 from their bond condition, while bonded tendons
        // take the tendon k_1 leaf. A steel kind not listed here throws, because the switch has no
        // default arm.
        return p.ControllingSteel switch
        {
            CrackControllingSteel.Bars bars =>
                BuildCrackWidthEstimate(p, na, bars, CrackSpacingExprs.K1Leaf(bars.Bond), h, x),
            CrackControllingSteel.BarsReadAtTendon bars =>
                BuildCrackWidthEstimate(p, na, bars, CrackSpacingExprs.K1Leaf(bars.Bond), h, x),
            CrackControllingSteel.BondedTendons tendons =>
                BuildCrackWidthEstimate(p, na, tendons, CrackSpacingExprs.K1LeafForBondedTendons(), h, x),
        };
    }

    private static CalcValue<Length> BuildCrackWidthEstimate(
        CrackWidthParameters p, IEurocode2NationalAnnex na, CrackControllingSteel steel,
        Expr k_1, Expr h, Var x)
    {
        // This local function is the depth ratio (h − x)/(d_s − x) that carries the steel strain
        // to the tension face. For example, h = 500, x = 150 and d_s = 450 give 350/300 ≈ 1.167.
        // StressedSteelDepthLeaf throws when the depth is at or above x, so the divisor is always
        // positive.
        Expr ToTheSurface(StressedSteelDepth.BelowCompressionFibre steelAt) =>
            (h - x) / (StressedSteelDepthLeaf(steel, steelAt, p.NeutralAxisDepth) - x);

        var cover = steel.Cover;
        var c = Expr.Var("c", cover.Millimeters, "mm") with { Label = "concrete cover" };
        var d = Expr.Var("d", p.EffectiveDepth_mm, "mm") with { Label = "effective depth" };

        // fctm and E_cm are read for the concrete named by the cracked state, not for a fixed
        // section concrete.
        var fctm = CrackSpacingExprs.TensionStiffeningFctmLeaf(p.Fctm_MPa, p.CrackedState.Concrete);
        var ecm = MaterialExprs.EcmLeaf(p.Ecm_MPa, p.CrackedState.Concrete);
        var k_2 = Expr.Var("k_2", EC2CrackWidthCalculator.k2_strain(p.StrainRatio)) with { Label = "strain distribution factor" };
        var k_4 = Expr.Var("k_4", 0.425) with { Label = "bar term coefficient" };
        // k_4 is fixed at 0.425. k_2 follows the strain ratio and k_t follows the load duration,
        // both through the calculator helpers.
        var k_t = Expr.Var("k_t", EC2CrackWidthCalculator.kt_duration(p.LoadDuration)) with { Label = "load duration factor" };

        // σ is a mutable local because the stress walk or the long-term explanation below may
        // replace it. All later steps read the replaced value.
        var (σ, E_steel, φ_eq, A_s_eff, rhoPEffClause) = BuildControllingSteelLeaves(steel, p.CrackedState);

        // This short-term α_e is the ratio used in Δσ_ts, even when the stress walk used α_eff.
        var α_e = Expr.Step(@"α_e", E_steel / ecm, "Modular ratio", UnitConversion.Dimensionless) with
        {
            EurocodeRef = "EC2 7.3.4(2)",
        };

        // Bars stressed on the cracked section: the stress is walked in the crack from the stated
        // stress. On the long-term section the stated stress is kept and its origin explained.
        var stiffness = StiffnessBehind(steel);
        // The walk runs only for bars on the cracked section, and its result is used only when it
        // comes back as Walked. Any other reading leaves σ as the stated stress.
        if (steel is CrackControllingSteel.Bars
            {
                StressOrigin: SteelStressOrigin.OnTheCrackedSection originCracked,
                SteelStress: var stakedStress,
            }
            && SlsStressWalk.InTheCrack(
                    originCracked, new StressReading.Stated(stakedStress),
                    new CrackTreeLeaves(E_steel, RatioOn(stiffness, E_steel, ecm, α_e), x))
                is StressReading.Walked walked)
        {
            // From here on, Δσ_ts, the strain floor and the strain difference all use the walked
            // stress.
            σ = walked.Stress;
        }
        else if (stiffness is ConcreteStiffness.LongTerm && σ is Var { } onTheLongTermSteel)
        {
            // With `with`, the value and symbol stay the same and only the explanation is added.
            // Only bars on the long-term section reach this branch, because every other steel gets
            // AtLoading stiffness.
            σ = onTheLongTermSteel with
            {
                Explanation = "Solved on the long-term section, with the concrete at E_c,eff = E_cm/(1 + φ) "
                    + "(EC2 Eq. 7.20) and φ from the Creep and Shrinkage page.",
            };
        }

        // The guard arm must come before the plain rectangle arm, or it would never be matched.
        // For example, h = 500, d = 450 and x = 150 give min(125, 116.7, 250) = 116.7 mm, and with
        // b_w = 300 that is about 35000 mm². When there is no compression zone and x = 0, the
        // middle term becomes h/3.
        var A_c_eff = p.EffectiveTensionArea switch
        {
            EffectiveTensionArea.FromClip clip => EffectiveTensionAreaExprs.InTensionFaceBand(
                clip.Area, clip.Depth, new ChainLeaves(φ_eq, x)),
            // The section-less rectangle reads (h - x)/3, which presupposes a compression zone; with
            // none, x must be stated as 0.
            EffectiveTensionArea.RectangleWithoutSection when HasNoCompressionZone(p) && p.NeutralAxisDepth_mm > 0 =>
                throw new ArgumentException(
                    $"x = {p.NeutralAxisDepth_mm} mm under a strain state with no compression zone: the section-less "
                    + "h_c,eff rectangle reads (h − x)/3, which has no meaning for a member in tension "
                    + "(EC2 Figure 7.1(c) gives min(2.5(h − d), h/2)). State x = 0, or supply a FromClip area.",
                    nameof(p)),
            EffectiveTensionArea.RectangleWithoutSection bounded => Expr.Step(
                    "h_c,eff",
                    Expr.Min(Expr.Min(2.5 * (h - d), (h - x) / 3.0), h / 2.0),
                    "Effective tension zone depth",
                    UnitConversion.Millimeters,
                    1)
                    with { EurocodeRef = "EC2 7.3.2(3)" } * (Expr.Var("b_w", bounded.WebWidth.Millimeters, "mm") with { Label = "web width" }),
        };

        // The numerator and the clause label both come from the steel leaves, so tendon credit
        // changes both together.
        var ρ_p_eff = CrackSpacingExprs.RhoPEffStep(A_s_eff / A_c_eff, rhoPEffClause);
        // For example, k_t = 0.4, fctm = 2.9 MPa, ρ = 0.02 and α_e = 6 give 0.4·2.9/0.02·1.12 =
        // 64.96 MPa.
        var Δσ_ts = Expr.Step(
                "Δσ_ts",
                k_t * fctm / ρ_p_eff * (1.0 + α_e * ρ_p_eff),
                "Tension stiffening reduction",
                UnitConversion.Megapascals)
                with
                { EurocodeRef = "EC2 Eq. 7.9" };

        // Continuing the example, σ = 250 MPa and E = 200000 MPa give (250 − 64.96)/200000 ≈
        // 0.000925.
        var ε_diff_upper = Expr.Step(
                "ε_diff,upper",
                (σ - Δσ_ts) / E_steel,
                "Tension-stiffened strain difference",
                UnitConversion.Dimensionless)
                with { EurocodeRef = "EC2 Eq. 7.9", Display = RatioDisplay.Percent };

        // The subtype of the selected spacing decides the width below. WidelySpaced, with steel
        // below the compression fibre, carries the strain to the surface. BeyondTheBand takes the
        // lesser of two widths. Every other case, and every case read at the reinforcement,
        // multiplies SrMax by the strain at the steel.
        var spacing = CrackSpacingExprs.SelectForCrackWidth(na, c, φ_eq, ρ_p_eff, k_1, k_2, k_4, h, x,
            p.BarSpacing_mm, steel.SpacingBarSet, steel.Scope);

        // The floor is 0.6·250/200000 = 0.00075 in the example, so the upper value of 0.000925
        // governs.
        var ε_diff_floor = FloorAtTheSteel(σ, E_steel);

        // Where Equation 7.9's mean strain difference is read: at the tension surface or at the
        // reinforcement.
        var width = p.StrainLevel switch
        {
            CrackWidthStrainLevel.TensionSurface => p.StressedSteel switch
            {
                // The steel strain is carried out to the tension fibre.
                StressedSteelDepth.BelowCompressionFibre farFibre when spacing is SelectedCrackSpacing.WidelySpaced wide =>
                    CrackWidth((wide.SrMax * StrainCarriedToTheSurface(
                        StrainAtTheSteel(ε_diff_upper, ε_diff_floor), ToTheSurface(farFibre)))),
                // Steel beyond the band: the lesser of Equation 7.11 at the steel and Equation 7.14 at the surface.
                StressedSteelDepth.BelowCompressionFibre farFibre when spacing is SelectedCrackSpacing.BeyondTheBand beyond =>
                    BoundedCrackWidth(beyond, StrainAtTheSteel(ε_diff_upper, ε_diff_floor), ToTheSurface(farFibre)),
                _ => CrackWidth(spacing.SrMax * StrainAtTheSteel(ε_diff_upper, ε_diff_floor)),
            },
            CrackWidthStrainLevel.Reinforcement => p.StressedSteel switch
            {
                // Eq. 7.9's mean strain difference is read at the reinforcement, where EC2 defines it.
                StressedSteelDepth.BelowCompressionFibre
                    when spacing is SelectedCrackSpacing.WidelySpaced or SelectedCrackSpacing.BeyondTheBand =>
                    CrackWidth(spacing.SrMax * (StrainAtTheSteel(ε_diff_upper, ε_diff_floor) with
                    {
                        Explanation = "Read at the reinforcement, where EC2 Eq. 7.9 defines it: this "
                            + "project does not carry it out to the tension surface where Eq. 7.14 "
                            + "sets the crack spacing.",
                    })),
                _ => CrackWidth(spacing.SrMax * StrainAtTheSteel(ε_diff_upper, ε_diff_floor)),
            },
        };
        // Every arm ends in a w_k step in millimetres, which is returned here as a Length value.
        return width.AsCalcValue<Length>();
    }

    /// <summary>
    /// BoundedCrackWidth reuses this step and replaces only its reference and explanation.
    /// </summary>
    private static StepExpr CrackWidth(Expr width) =>
        Expr.Step("w_k", width, "Calculated crack width", UnitConversion.Millimeters, 1, 1)
            with
            { EurocodeRef = "EC2 Eq. 7.8" };

    private static StepExpr BoundedCrackWidth(
        SelectedCrackSpacing.BeyondTheBand bounded, StepExpr strainAtTheSteel, Expr toTheSurface)
    {
        // For example, Eq7_11 = 300 mm, Eq7_14 = 455 mm, strain = 0.000925 and ratio = 1.167 give
        // min(0.278, 0.491), so w_k ≈ 0.278 mm.
        var physical = Expr.Min(
            bounded.Eq7_11 * strainAtTheSteel,
            bounded.Eq7_14 * StrainCarriedToTheSurface(strainAtTheSteel, toTheSurface));
        return CrackWidth(physical) with
        {
            EurocodeRef = "EC2 Eq. 7.8, 7.14",
            Explanation = "The counted steel lies beyond $h_{c,ef}$ of the tension face, so $w_k$ is capped at "
                + "Eq. 7.14's $1.3(h-x)$ times the strain at the tension surface.",
        };
    }

    /// <summary>
    /// The 0.6 factor is fixed here. It does not come from the National Annex.
    /// </summary>
    private static StepExpr FloorAtTheSteel(Expr σ, Expr E_steel) => Expr.Step(
            "ε_diff,floor",
            0.6 * σ / E_steel,
            "Strain floor (60\u202F% of unstiffened steel strain)",
            UnitConversion.Dimensionless)
            with { EurocodeRef = "EC2 Eq. 7.9", Display = RatioDisplay.Percent };

    /// <summary>
    /// This is the larger of the tension-stiffened strain and the 60 % floor. Both are shown as
    /// percentages.
    /// </summary>
    private static StepExpr StrainAtTheSteel(StepExpr ε_diff_upper, StepExpr ε_diff_floor) => Expr.Step(
        new SymbolDef(@"(\varepsilon_{\mathrm{sm}} - \varepsilon_{\mathrm{cm}})"),
        Expr.Max(ε_diff_upper, ε_diff_floor),
        "Mean strain difference (governing)",
        UnitConversion.Dimensionless)
        with { EurocodeRef = "EC2 Eq. 7.9", Display = RatioDisplay.Percent };

    // The Eq. 7.9 strain carried to the tension surface in proportion to depth, (h − x)/(d_s − x).
    private static readonly SymbolDef StrainAtTheSurfaceSymbol = new(@"(\varepsilon_{\mathrm{sm}} - \varepsilon_{\mathrm{cm}})", "surf");

    /// <summary>
    /// The "surf" subscript on the shared symbol keeps this row apart from the strain at the steel.
    /// </summary>
    private static StepExpr StrainCarriedToTheSurface(StepExpr strainAtTheSteel, Expr toTheSurface) => Expr.Step(
        StrainAtTheSurfaceSymbol,
        strainAtTheSteel * toTheSurface,
        "Mean strain difference at the tension surface",
        UnitConversion.Dimensionless)
        with
        {
            EurocodeRef = "EC2 7.3.4(3); EN 1992-1-1:2023 Eq. (9.9)",
            Display = RatioDisplay.Percent,
            Explanation = "Eq. 7.14 bounds the crack width at the concrete surface, so the steel strain is "
            + "carried out to the tension face.",
        };

    /// <summary>
    /// A positive strain ratio counts as having no compression zone, as does whole-section tension.
    /// Only the rectangle guard for A_c,eff reads this.
    /// </summary>
    private static bool HasNoCompressionZone(CrackWidthParameters p) =>
        p.StressedSteel is StressedSteelDepth.WholeSectionInTension || p.StrainRatio > 0.0;

    private static Var StressedSteelDepthLeaf(
        CrackControllingSteel steel, StressedSteelDepth.BelowCompressionFibre steelAt, Length neutralAxisDepth)
    {
        // Depth equal to x also throws, which keeps the ToTheSurface divisor from being zero or
        // negative.
        if (steelAt.Depth <= neutralAxisDepth)
            throw new ArgumentException(
                $"The steel the Eq. 7.9 stress is read at ({steelAt.Depth}) lies within the compression zone "
                + $"(x = {neutralAxisDepth}).",
                nameof(steelAt));

        // d_s for bars, d_p where the stress is read at a strand.
        return steel switch
        {
            CrackControllingSteel.Bars =>
                Expr.Var("d_s", steelAt.Depth.Millimeters, "mm")
                with
                {
                    Label = "depth to the most strained bar",
                    Explanation = "Depth from the compression face to the most strained bar, where $\\sigma_s$ is read.",
                },
            CrackControllingSteel.BondedTendons or CrackControllingSteel.BarsReadAtTendon =>
                Expr.Var("d_p", steelAt.Depth.Millimeters, "mm")
                with
                {
                    Label = "depth to the most strained strand",
                    Explanation = "Depth from the compression face to the most strained strand.",
                },
        };
    }

    /// <inheritdoc />
    /// <remarks>
    /// The tie is wholly in tension (x = 0). Bars in the band set the spacing, with any credited
    /// tendons added to ρ_p,eff; tendons alone set it otherwise; with neither, the far-spacing value is used.
    /// </remarks>
    public TieFaceCrackSpacing BuildTieFaceCrackSpacing(
        CrackWidthNaFrame.TieBand band, IEurocode2NationalAnnex na,
        BondCondition bond, CrackSpacingK1 k1,
        StrandBond strandBond, RhoPEffRule rhoPEff)
    {
        // The tie is taken with x = 0 and k_2 at a strain ratio of 1.0. A_c,eff is read directly
        // from the band rather than built from h.
        var h = Expr.Var("h", band.H_mm, "mm") with { Label = "section depth" };
        var x = Expr.Var("x", 0.0, "mm") with { Label = "neutral axis depth" };
        var k_2 = Expr.Var("k_2", EC2CrackWidthCalculator.k2_strain(1.0)) with { Label = "strain distribution factor" };
        var k_4 = Expr.Var("k_4", 0.425) with { Label = "bar term coefficient" };

        var A_c_eff = Expr.Var("A_c,eff", band.AcEff.SquareMillimeters, "mm²") with { Label = "effective tension area" };

        // Bars are tried first. The tendons-only arm applies only when there are no bars and
        // TieBandTendons.In finds credited tendons. The last arm uses the far-spacing value with x
        // = 0. The first two arms take Item2 of the built spacing and evaluate it.
        return band.Bars switch
        {
            { } bars =>
                Ranked(CrackSpacingExprs.Build(na,
                    Expr.Var("c", bars.Cover_mm, "mm") with { Label = "concrete cover" },
                    BarDiameter(bars),
                    TieBarsRhoPEff(bars, TieBandTendons.In(band, strandBond), band.Scope, A_c_eff, rhoPEff), k1.Leaf(bond, band.H_mm, bars.Cover_mm),
                    k_2, k_4, h, x, bars.Spacing_mm, band.Scope.Bars, band.Scope).Item2),
            null when TieBandTendons.In(band, strandBond) is { } tendons =>
                Ranked(CrackSpacingExprs.Build(na,
                    Expr.Var("c", tendons.Cover_mm, "mm") with { Label = "concrete cover" }, TendonDiameter(tendons.Credit),
                    rhoPEff.Step(
                        TendonsAloneNumerator(tendons.Credit, band.Scope) / A_c_eff,
                        RhoPEffCorrigendumRef,
                        "Required because $\\rho_{p,eff}$ divides EC2 Eq. 7.11."),
                    CrackSpacingExprs.K1LeafForBondedTendons(), k_2, k_4, h, x, tendons.Band.Spacing_mm, band.Scope.Tendons, band.Scope)
                    .Item2),
            null => new TieFaceCrackSpacing(EC2CrackWidthCalculator.sr_max_far(band.H_mm, 0.0)),
        };
    }

    // ρ_p,eff of the tie's bars, with the credited tendons added through ξ₁ where the band holds any.
    private static StepExpr TieBarsRhoPEff(
        CrackWidthNaFrame.BandBars bars, TieBandTendons? credited,
        CrackControlSteelScope scope, Var A_c_eff, RhoPEffRule rhoPEff)
    {
        // The bar area goes through the scope before it is divided, so the scope decides which bar
        // area counts.
        var A_s = scope.BarArea(Expr.Var("A_s", bars.AsEff.SquareMillimeters, "mm²") with { Label = "tension reinforcement area" });
        return credited is not null
            ? rhoPEff.Step(
                CrackSpacingExprs.BarsAndCreditedTendons(A_s, BarDiameter(bars), credited.Credit, scope, Xi1Ref) / A_c_eff,
                RhoPEffCorrigendumRef,
                "Required because $\\rho_{p,eff}$ divides EC2 Eq. 7.11.")
            : rhoPEff.Step(A_s / A_c_eff, RhoPEffRef, "Required because $\\rho_{p,eff}$ divides EC2 Eq. 7.11.");
    }

    /// <summary>
    /// The tie's equivalent bar diameter becomes the φ leaf that both the spacing and the ξ₁ credit
    /// read.
    /// </summary>
    private static Var BarDiameter(CrackWidthNaFrame.BandBars bars) => new("\\phi", bars.PhiEq_mm, "mm")
    {
        Label = "equivalent bar diameter",
    };

    private static StepExpr TendonDiameter(BondedTendonCredit tendons) => tendons.EquivalentDiameter;

    /// <summary>
    /// The spacing is evaluated to a number, so the returned TieFaceCrackSpacing holds only the
    /// value and not the expression.
    /// </summary>
    private static TieFaceCrackSpacing Ranked(StepExpr srMax) => new(srMax.Evaluate());

    // The controlling steel's leaves: its stress, its elastic modulus, its (equivalent) diameter,
    // the numerator of ρ_p,eff and the clause ρ_p,eff is read from.
    private static (Expr Sigma, Expr E_steel, Expr PhiEq, Expr SteelArea, string RhoPEffClause) BuildControllingSteelLeaves(
        CrackControllingSteel controllingSteel, CrackedStateOrigin crackedState)
    {
        // Bars use the stated σ_s and E_s. The numerator is A_s alone, or A_s plus credited
        // tendons through ξ₁, which also switches the clause label.
        if (controllingSteel is CrackControllingSteel.Bars bars)
        {
            var σ_s = Expr.Var("σ_s", bars.SteelStress.Megapascals, "MPa") with { Label = "steel stress in the crack" };
            var E_s = Expr.Var("E_s", bars.Es.Megapascals, "MPa") with { Label = "steel elastic modulus" };
            var A_s = bars.Scope.BarArea(Expr.Var("A_s", bars.SteelArea_mm2, "mm²") with { Label = "tension reinforcement area" });
            var φ = new Var("\\phi", bars.BarDiameter.Millimeters, "mm") { Label = "bar diameter" };
            if (bars.TendonCredit is not { } credit)
                return (σ_s, E_s, φ, A_s, RhoPEffRef);
            return (σ_s, E_s, φ,
                    CrackSpacingExprs.BarsAndCreditedTendons(A_s, φ, credit, bars.Scope, Xi1Ref),
                    RhoPEffCorrigendumRef);
        }

        // The stress and modulus here are the tendon's Δσ_p and E_p. The diameter is still the bar
        // diameter, and the numerator always adds the tendon credit.
        if (controllingSteel is CrackControllingSteel.BarsReadAtTendon { SigmaPCracked: var sigmaP } barsAtTendon)
        {
            var dSigmaP = DeltaSigmaPStep(sigmaP, barsAtTendon.AtZeroConcreteStrain, crackedState) with
            {
                Explanation = "Read at the most strained strand, which is strained beyond every bar.",
            };
            var φ = new Var("\\phi", barsAtTendon.BarDiameter.Millimeters, "mm") { Label = "bar diameter" };
            return (dSigmaP,
                    Expr.Var("E_p", barsAtTendon.ElasticModulus.Megapascals, "MPa") with { Label = "tendon elastic modulus" },
                    φ,
                    CrackSpacingExprs.BarsAndCreditedTendons(
                        barsAtTendon.Scope.BarArea(Expr.Var("A_s", barsAtTendon.SteelArea.SquareMillimeters, "mm²") with { Label = "tension reinforcement area" }),
                        φ,
                        barsAtTendon.TendonCredit, barsAtTendon.Scope, Xi1Ref),
                    RhoPEffCorrigendumRef);
        }

        // Tendons alone use their equivalent diameter and the ξ₁²·A_p' numerator.
        if (controllingSteel is CrackControllingSteel.BondedTendons strands)
        {
            var dSigmaP = DeltaSigmaPStep(strands.SigmaPCracked, strands.AtZeroConcreteStrain, crackedState) with
            {
                Explanation = "Read at the most strained strand.",
            };
            return (dSigmaP,
                    Expr.Var("E_p", strands.ElasticModulus.Megapascals, "MPa") with { Label = "tendon elastic modulus" },
                    TendonDiameter(strands.Tendons), TendonsAloneNumerator(strands.Tendons, strands.Scope),
                    RhoPEffCorrigendumRef);
        }

        // This is reached only when the steel is none of the three kinds tested above.
        throw new ArgumentOutOfRangeException(nameof(controllingSteel));
    }

    // The numerator of ρ_p,eff with tendons alone: ξ₁²·A_p', with ξ₁ = √ξ.
    private static Expr TendonsAloneNumerator(BondedTendonCredit tendons, CrackControlSteelScope scope)
    {
        // ξ₁² = ξ weights the tendon area (Eq. 7.10). For example, ξ = 0.49 gives ξ₁ = 0.7 and 0.49·A_p'.
        var bondRatio = Expr.Var("ξ", tendons.BondStrengthRatio) with { Label = "bond strength ratio" };
        // The tendon area goes through the scope, just as the bar area does.
        var Ap_eff = scope.TendonArea(
            new Var(@"A_{\mathrm{p}}'", tendons.Area_mm2, "mm²") { Label = "tendon area in the tension zone" });
        var xi1 = Expr.Step(
            new SymbolDef(@"\xi_1"),
            Expr.Sqrt(bondRatio),
            "Adjusted bond strength ratio (only prestressing steel controls cracking)",
            UnitConversion.Dimensionless)
            with { EurocodeRef = Xi1Ref };
        // Numerically this equals ξ·A_p'. For example, ξ = 0.49 and A_p' = 600 mm² give 294 mm².
        return xi1 * xi1 * Ap_eff;
    }

    // Δσ_p: the tendon stress in the crack less its stress at zero concrete strain at the tendon.
    private static StepExpr DeltaSigmaPStep(
        Pressure sigmaPCracked, TendonStressAtZeroConcreteStrain atZeroConcreteStrain,
        CrackedStateOrigin crackedState)
    {
        // The annotation is attached only for the two staged cracked states, to match x.
        var σ_p = Expr.Var("σ_p", sigmaPCracked.Megapascals, "MPa") with
        {
            Label = "tendon stress in the crack",
            Annotation = crackedState is CrackedStateOrigin.StagedOnTheSlab
                                            or CrackedStateOrigin.StagedInTheTopping
                ? "Read in the same cracked staged state as $x$."
                : null,
        };
        // For example, σ_p = 1150 MPa and a zero-strain stress of 950 MPa give Δσ_p = 200 MPa.
        // That value then acts as σ in Δσ_ts and in both strain steps.
        return Expr.Step("Δσ_p", σ_p - atZeroConcreteStrain.AsExpr(),
            "Tendon stress variation from zero concrete strain at the tendon", UnitConversion.Megapascals)
            with
        { EurocodeRef = "EC2 7.3.4(2)" };
    }
}
