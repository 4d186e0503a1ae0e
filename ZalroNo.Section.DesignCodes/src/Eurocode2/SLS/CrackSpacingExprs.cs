using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The EC2 §7.3.4 expression chain for a crack spacing, as chainable <see cref="Expr"/>/<see cref="StepExpr"/>
/// leaves. Numeric kernel: <see cref="EC2CrackWidthCalculator"/>.
/// </summary>
public static class CrackSpacingExprs
{
    /// <summary>EN 1992-1-1 clause 7.3.4(3): the coefficient <i>k</i><sub>4</sub> of the bar term.</summary>
    public const double K4_EN_Default = 0.425;

    // Lower bound for a reinforcement ratio that divides a crack equation.
    const double RhoFloor = 0.001;
    /// <summary>
    /// Shared by both floored paths, so a floored leaf and a floored ρ_p,eff step read the same.
    /// </summary>
    const string FlooredRatioDescription = "Reinforcement ratio, floored at 1 ‰";
    /// <summary>
    /// Ends with a space because the caller's reason is appended straight after it.
    /// </summary>
    const string FlooredRatioNote = "Computed ratio below 1 ‰; using the 1 ‰ floor. ";

    /// <summary>
    /// Passed as the reason for flooring and appended to the floored-ratio note.
    /// </summary>
    public const string RhoPEffFloorReason = "Required because $\\rho_{p,eff}$ divides EC2 Eq. 7.11.";
    public const string GrossRhoM1StrainFloorReason = "Required because $\\rho$ divides EN 1992-3 Eq. M.1.";

    // The EC2 reference of the banded ρ_p,eff step.
    private const string RhoPEffEurocodeRef = "EC2 Eq. 7.10";

    // =====================================================================
    //  Leaves
    // =====================================================================

    /// <summary>
    /// A reinforcement-ratio leaf that floors the raw ratio at 1‰, where that ratio is the
    /// denominator of a crack equation. Above the floor it reads as a plain variable.
    /// <paramref name="whyFloored"/> names the crack equation that floored the ratio.
    /// </summary>
    public static Expr ClampedRhoLeaf([NaturalNotationAttribute] string symbol, string label, double rho, string whyFloored)
    {
        SymbolDef sym = SymbolDef.Natural(symbol);
        // A ratio at exactly 1 ‰ or above stays a plain variable with no extra step.
        if (rho >= RhoFloor)
            return Expr.Var(sym, rho) with { Label = label, Display = RatioDisplay.Percent };
        // Below the floor, the raw ratio gets a "calc" subscript so the floored step can keep the
        // plain symbol. For example, 0.0004 shows as 0.04 % and then becomes the 0.1 % floor.
        Var raw = Expr.Var(sym.WithSubscriptSuffix("calc"), rho) with { Label = label, Display = RatioDisplay.Percent };
        return Expr.Step(
            sym,
            Expr.Clamp(raw, new Const(RhoFloor)),
            FlooredRatioDescription,
            UnitConversion.Dimensionless)
            with { Annotation = FlooredRatioNote + whyFloored, Display = RatioDisplay.Percent };
    }

    /// <summary>EN 1992-1-1 Eq. 7.11's bond-property coefficient <i>k₁</i> for the given bond condition.</summary>
    public static Var K1Leaf(BondCondition bond)
    {
        // The value comes from the numeric kernel, so the shown k₁ and the computed k₁ cannot
        // drift apart.
        Var leaf = Expr.Var("k_1", EC2CrackWidthCalculator.k1_bond(bond))
            with { Label = "bond coefficient" };

        // The switch has no default arm, so any other BondType value throws a
        // SwitchExpressionException.
        return bond.Surface switch
        {
            BondType.HighBond => leaf with { Explanation = "Ribbed bars: EC2 Eq. 7.11's high-bond coefficient. Set by the reinforcement grade." },
            BondType.Plain => leaf with { Explanation = "Plain bars: EC2 Eq. 7.11 effectively-plain coefficient; set by the grade." },

            // An own reading; its annotation names the governing reading.
            BondType.Profiled => leaf with { Annotation = ProfiledBondNote(bond.ProfiledSource) },
        };
    }

    /// <summary>EC2 Eq. 7.11's <i>k₁</i> for bonded tendons, whose surface is treated as plain.</summary>
    public static double K1_BondedTendon =>
        EC2CrackWidthCalculator.k1_bond(new BondCondition(BondType.Plain, default));

    /// <summary>EC2 Eq. 7.11's <i>k₁</i> for a member whose crack is controlled by <b>bonded tendons</b>.</summary>
    public static Var K1LeafForBondedTendons() =>
        Expr.Var("k_1", K1_BondedTendon)
        with
        {
            Label = "bond coefficient",
            Annotation = "Bonded tendons control this crack; EC2 Eq. 7.11 treats their surface as plain ($k_1=1.6$)."
        };

    /// <summary>EC2 §7.1(2)'s <i>f</i><sub>ct,m</sub> for the tension-stiffening term.</summary>
    public static Var TensionStiffeningFctmLeaf(double fctm_MPa, OwningConcrete concrete)
    {
        // Replaces the explanation of the shared f_ctm leaf with the §7.1(2) reason for using the
        // mean tensile strength here.
        return MaterialExprs.FctmLeaf(fctm_MPa, concrete) with { Explanation = "EC2 §7.1(2) sets the tensile strength for crack widths and tension stiffening to $f_{ctm}$." };
    }

    /// <summary>
    /// EC2 gives no k₁ for profiled bars, so the note names the reading, the clause and the
    /// coefficient actually used.
    /// </summary>
    private static string ProfiledBondNote(ProfiledBarBondSource source) =>
        $"{BondProvenanceCopy.Reading(source)}: EC2 states no $k_1$ for a profiled surface. " +
        $"Using {BondProvenanceCopy.Clause(source)}, " +
        $"$k_1={BondProvenanceCopy.Coefficient(source)}$.";

    /// <summary>
    /// EN 1992-1-1 clause 7.3.4(3) maximum crack spacing for a member in uniform tension.
    /// </summary>
    public static StepExpr BuildForUniformTension(
        IEurocode2NationalAnnex na, double cover_mm, double barDiameter_mm,
        Expr rhoPEff, double? barSpacing_mm, double h_mm, double x_mm, Var k1, CrackControlSteelScope scope) =>
        SelectForUniformTension(na, cover_mm, barDiameter_mm, rhoPEff, barSpacing_mm, h_mm, x_mm, k1, scope).SrMax;

    /// <summary>
    /// The selecting half of <see cref="BuildForUniformTension(IEurocode2NationalAnnex, double, double, Expr, double?, double, double, Var, CrackControlSteelScope)" />,
    /// with <i>k</i><sub>2</sub> for uniform tension.
    /// </summary>
    public static SelectedCrackSpacing SelectForUniformTension(
        IEurocode2NationalAnnex na, double cover_mm, double barDiameter_mm,
        Expr rhoPEff, double? barSpacing_mm, double h_mm, double x_mm, Var k1, CrackControlSteelScope scope) =>
        SelectWithStrainRatio(na, cover_mm, barDiameter_mm, rhoPEff, barSpacing_mm, h_mm, x_mm, k1, scope,
            1.0);

    /// <summary>
    /// The face-restrained case: the restrained faces' steel is sized on <paramref name="k1"/> and
    /// the crack spacing is built as for uniform tension.
    /// </summary>
    public static StepExpr BuildForRestrainedFace(
        IEurocode2NationalAnnex na, RestrainedFaces faces, double h_mm, double x_mm, CrackSpacingK1 k1)
    {
        // k₁ first decides which face's steel governs. The same k₁ then builds its leaf at that
        // face's bond, the member height and that face's cover.
        RestrainedFaceSteel face = faces.SizedOn(k1);
        return BuildForUniformTension(
            na,
            face.Cover_mm,
            face.BarDiameter_mm,
            face.RhoPEff,
            face.BarSpacing_mm,
            h_mm,
            x_mm,
            k1.Leaf(face.Bond, h_mm, face.Cover_mm),
            face.Scope);
    }

    /// <summary>
    /// EN 1992-1-1 Figure 7.1(c): <i>ρ</i><sub>p,eff</sub> over the effective tension bands measured
    /// from each face. Reinforcement between the two bands is left out.
    /// </summary>
    public static Expr RhoPEffInEachFaceBand(
        double As_mm2, IReadOnlyList<FaceBandArea> bands, PerMetreUnits units) =>
        RhoPEffOverBand(SteelLeaf(As_mm2, units, "Reinforcement within $h_{c,ef}$ of a face (EC2 Fig. 7.1c); any between the two bands is left out."), EffectiveTensionAreaExprs.InEachFaceBand(bands, units));

    /// <summary>
    /// <i>ρ</i><sub>p,eff</sub> over the effective tension band of the tension face.
    /// </summary>
    public static Expr RhoPEffInTensionFaceBand(
        double As_mm2, Area acEff, EffectiveTensionDepth depth,
        Length crackedFrameDepth, PerMetreUnits units, CrackControlSteelScope scope) =>
        RhoPEffOverBand(
            scope.BarArea(SteelLeaf(As_mm2, units, "Reinforcement within $h_{c,ef}$ of the tension face.")),
            EffectiveTensionAreaExprs.AtUncrackedLine(acEff, depth, crackedFrameDepth, units));

    /// <summary>
    /// The unit label comes from the per-metre units, so A_s matches the unit of A_c,eff it is
    /// divided by.
    /// </summary>
    static Var SteelLeaf(double As_mm2, PerMetreUnits units, string explanation) =>
        Expr.Var("A_s", As_mm2, units.AreaLabel)
            with { Label = "tension reinforcement area", Explanation = explanation };

    /// <summary>
    /// Every banded ρ_p,eff is floored and cites Eq. 7.10, with the Eq. 7.11 reason for the floor.
    /// </summary>
    static StepExpr RhoPEffOverBand(Var steel, Expr acEff) =>
        FlooredRhoPEffStep(steel / acEff, RhoPEffEurocodeRef, RhoPEffFloorReason);

    /// <summary>The ρ<sub>p,eff</sub> = A<sub>s</sub>/A<sub>c,eff</sub> step of EC2 Eq. 7.11, shared by every denominator.</summary>
    internal static StepExpr RhoPEffStep(Expr ratio, string eurocodeRef) =>
        Expr.Step("ρ_p,eff", ratio, "Effective reinforcement ratio", UnitConversion.Dimensionless)
            with { EurocodeRef = eurocodeRef, Display = RatioDisplay.Percent };

    /// <summary>
    /// <see cref="RhoPEffStep" /> with the ratio floored at 1‰.
    /// </summary>
    internal static StepExpr FlooredRhoPEffStep(Expr ratio, string eurocodeRef, string whyFloored)
    {
        // The ratio is evaluated once, only to choose between the plain step and the floored step.
        if (ratio.Evaluate() >= RhoFloor)
            return RhoPEffStep(ratio, eurocodeRef);

        // Both branches name the step ρ_p,eff, so later expressions refer to it the same way
        // either way.
        return Expr.Step(
                "ρ_p,eff",
                Expr.Clamp(ratio, new Const(RhoFloor)),
                FlooredRatioDescription,
                UnitConversion.Dimensionless)
            with { EurocodeRef = eurocodeRef, Display = RatioDisplay.Percent, Annotation = FlooredRatioNote + whyFloored };
    }

    /// <summary>
    /// The effective-reinforcement numerator of bars plus bonded tendons credited by their
    /// adjusted bond strength ratio ξ₁.
    /// </summary>
    internal static Expr BarsAndCreditedTendons(Var A_s, Var φ, BondedTendonCredit bonded, CrackControlSteelScope scope, string xi1EurocodeRef)
    {
        Var xi = Expr.Var("ξ", bonded.BondStrengthRatio)
            with { Label = "tendon to bar bond ratio" };
        StepExpr equivalentDiameter = bonded.EquivalentDiameter;
        // The tendon area passes through the steel scope, as the bar area does in
        // RhoPEffInTensionFaceBand.
        Var tendonArea = scope.TendonArea(new Var("A_{\\mathrm{p}}'", bonded.Area_mm2, "mm²") { Label = "bonded tendon area" });

        // ξ₁ = √(ξ·φ/φ_p). For example, ξ = 0.5, φ = 16 mm and φ_p = 8 mm give ξ₁ = 1.0.
        StepExpr xi1 = Expr.Step(
                new SymbolDef("\\xi_1", null, true),
                Expr.Sqrt(xi * φ / equivalentDiameter),
                "Adjusted bond strength ratio",
                UnitConversion.Dimensionless)
            with { EurocodeRef = xi1EurocodeRef };

        // Tendons are credited as ξ₁² times their area. For example, 500 + 0.7²·100 = 549 mm².
        return A_s + xi1 * xi1 * tendonArea;
    }

    /// <summary>
    /// EN 1992-1-1 §7.3.4(3) crack spacing selection for a <b>section in bending</b>.
    /// </summary>
    public static SelectedCrackSpacing SelectForSectionInBending(
        IEurocode2NationalAnnex na, double cover_mm, double barDiameter_mm,
        Expr rhoPEff, double? barSpacing_mm, double h_mm, double x_mm, Var k1, CrackControlSteelScope scope) =>
        SelectWithStrainRatio(na, cover_mm, barDiameter_mm, rhoPEff, barSpacing_mm, h_mm, x_mm, k1, scope,
            0.0);

    /// <summary>
    /// The strain ratio only feeds k₂: uniform tension passes 1.0 and bending passes 0.0. k₄ is
    /// always the EN value.
    /// </summary>
    static SelectedCrackSpacing SelectWithStrainRatio(
        IEurocode2NationalAnnex na, double cover_mm, double barDiameter_mm,
        Expr rhoPEff, double? barSpacing_mm, double h_mm, double x_mm, Var k1, CrackControlSteelScope scope,
        double strainRatio)
    {
        Var phi = new Var("\\phi", barDiameter_mm, "mm") { Label = "bar diameter" };
        // This path always labels the spacing with the tension-face row bar set.
        return SelectForCrackWidth(
            na,
            Expr.Var("c", cover_mm, "mm") with { Label = "concrete cover" },
            phi,
            rhoPEff,
            k1,
            Expr.Var("k_2", EC2CrackWidthCalculator.k2_strain(strainRatio))
                with { Label = "strain distribution coefficient" },
            Expr.Var("k_4", K4_EN_Default)
                with { Label = "bar term coefficient" },
            Expr.Var("h", h_mm, "mm") with { Label = "section depth" },
            Expr.Var("x", x_mm, "mm") with { Label = "neutral axis depth" },
            barSpacing_mm,
            new CrackSpacingBarSet.TensionFaceRow(),
            scope);
    }

    // =====================================================================
    //  Spacing selection
    // =====================================================================

    /// <summary>
    /// EN 1992-1-1 §7.3.4(3): <c>s<sub>r,max</sub> = k₃·c + k₁·k₂·k₄·φ/ρ<sub>p,eff</sub></c> for closely
    /// spaced bars, or 1.3(h − x) (Eq. 7.14) for widely spaced ones. Returns <i>k₃</i> with the spacing.
    /// </summary>
    public static (Expr k3, StepExpr srMax) Build(
        IEurocode2NationalAnnex na, Var c, Expr φ, Expr rhoPEff,
        Expr k_1, Expr k_2, Expr k_4, Expr h, Expr x,
        double? barSpacing_mm, CrackSpacingBarSet barSet, CrackControlSteelScope scope)
    {
        var (k3, selected) = Select(na, c, φ, rhoPEff, k_1, k_2, k_4, h, x, barSpacing_mm, barSet, scope);
        return (k3, selected.SrMax);
    }

    /// <summary>
    /// The §7.3.4(3) spacing selection alone, returning which branch fired
    /// (<see cref="SelectedCrackSpacing"/>).
    /// </summary>
    public static SelectedCrackSpacing SelectForCrackWidth(
        IEurocode2NationalAnnex na, Var c, Expr φ, Expr rhoPEff,
        Expr k_1, Expr k_2, Expr k_4, Expr h, Expr x,
        double? barSpacing_mm, CrackSpacingBarSet barSet, CrackControlSteelScope scope) =>
        Select(na, c, φ, rhoPEff, k_1, k_2, k_4, h, x, barSpacing_mm, barSet, scope).selected;

    static (Expr k3, SelectedCrackSpacing selected) Select(
        IEurocode2NationalAnnex na, Var c, Expr φ, Expr rhoPEff,
        Expr k_1, Expr k_2, Expr k_4, Expr h, Expr x,
        double? barSpacing_mm, CrackSpacingBarSet barSet, CrackControlSteelScope scope)
    {
        // Cover is read straight from its variable. φ may be any expression, so it is evaluated.
        double cover_mm = c.Value;
        double barDiameter_mm = φ.Evaluate();

        // k₃ follows the annex model. A constant model is looked up at φ and c. The swedish model
        // is 7φ/c, e.g. φ = 16, c = 32 gives 3.5. The danish model is 3.4(25/c)^(2/3), e.g. c = 25
        // gives 3.4.
        Expr k3 = na.CrackSpacingK3Model.Match<Expr>(
            constant => Expr.Var("k_3", na.GetCrackSpacingK3(Length.FromMillimeters(barDiameter_mm), Length.FromMillimeters(cover_mm))) with { Label = "cover coefficient" },
            swedish => Expr.Step("k_3", 7 * φ / c, "Crack spacing coefficient", UnitConversion.Dimensionless) with { EurocodeRef = swedish.Citation },
            danish => Expr.Step("k_3", CrackSpacingK3Model.CoverScaled.Coefficient * Expr.Pow(CrackSpacingK3Model.CoverScaled.ReferenceCover_mm / c, (Expr)2.0 / 3.0), "Crack spacing coefficient", UnitConversion.Dimensionless) with { EurocodeRef = danish.Citation });

        // EC2 Eq. 7.14: wide spacing uses 1.3(h - x).
        double spacingLimit = EC2CrackWidthCalculator.w_spacing(cover_mm, barDiameter_mm);
        // The same limit is recomputed here, so this test and the printed limit come from the same
        // kernel call.
        bool isWidelySpaced = IsWidelySpaced(cover_mm, barDiameter_mm, barSpacing_mm);
        // Invariant formatting keeps a dot separator under any culture. For example, c = 30 and φ
        // = 16 give "5(c+φ/2) = 190 mm".
        string spacingLimitPart = FormattableString.Invariant($"5(c+φ/2) = {spacingLimit:0.#} mm");
        // With no declared spacing, the rationale uses the bar set's own clause and always reads
        // closely spaced.
        string spacingRationale = barSpacing_mm is { } declaredSpacing
            ? FormattableString.Invariant($"{barSet.SpacingLabel} = {declaredSpacing:0.#} mm; ") + spacingLimitPart
                + (isWidelySpaced
                    ? " => Widely spaced (EC2 Eq. 7.14)"
                    : " => Closely spaced (EC2 Eq. 7.11)")
            : barSet.NoSpacingClause + "; " + spacingLimitPart
                + " => Closely spaced (EC2 Eq. 7.11)";
        // Widely spaced bars take 1.3(h − x) directly. Closely spaced bars hand both the Eq. 7.11
        // expression and 1.3(h − x) to the scope.
        SelectedCrackSpacing selected = isWidelySpaced
            ? new SelectedCrackSpacing.WidelySpaced(
                Expr.Step("s_r,max", 1.3 * (h - x), "Maximum crack spacing (widely-spaced)", UnitConversion.Millimeters)
                    with { EurocodeRef = "EC2 Eq. 7.14", Annotation = spacingRationale })
            : scope.CloselySpaced(k3 * c + k_1 * k_2 * k_4 * φ / rhoPEff, 1.3 * (h - x), spacingRationale);
        return (k3, selected);
    }

    /// <summary>
    /// EC2 §7.3.4(3): widely spaced exactly when a declared bar spacing exceeds the
    /// 5(c + φ/2) limit; with no declared spacing, closely spaced.
    /// </summary>
    public static bool IsWidelySpaced(double cover_mm, double barDiameter_mm, double? barSpacing_mm)
    {
        // No declared spacing means closely spaced.
        if (barSpacing_mm is not { } i)
            return false;

        // The comparison is strict, so a spacing equal to the limit counts as closely spaced.
        return i > EC2CrackWidthCalculator.w_spacing(cover_mm, barDiameter_mm);
    }
}
