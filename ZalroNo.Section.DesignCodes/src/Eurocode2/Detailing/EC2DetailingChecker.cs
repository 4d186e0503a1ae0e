using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

/// <summary>
/// Detailing checks from EN 1992-1-1, built as checked expression trees.
///
/// <para>Column links follow clause 9.5.3: the link diameter (9.5.3(1)), the maximum spacing along the column
/// (9.5.3(3), reduced by the factor of 9.5.3(4)) and the distance from a compression bar to a held bar
/// (9.5.3(6)).</para>
///
/// <para>The minimum longitudinal reinforcement takes expression (9.1N) with its 9.2.1.1(1) floor, expression
/// (7.1) for a section wholly in tension, 9.5.2(2) for a compression member and 9.6.2(1) for a wall; the
/// maximum is the national annex's cap on the concrete area. The bar rules cover the minimum bar diameter
/// (9.5.2(1)), corner bars and the bar count of a circular column (9.5.2(4)), and a wall's face area
/// (9.6.2(2)) and vertical-bar spacing (9.6.2(3)). <see cref="BuildReinforcementLimits(MinReinforcementArm, StepExpr, double, PerMetreUnits, MaximumReinforcementLimit, IReadOnlyList{LongitudinalBarRule})"/>
/// takes the largest utilization of these arms.</para>
///
/// <para>The link mandrel follows 8.3(2), the clear spacing of bars, links and stirrup legs follows 8.2(2)
/// and 8.7.2(3), and the maximum slab bar spacing follows 9.3.1.1(3).</para>
/// </summary>
public static class EC2DetailingChecker
{
    /// <summary>The factor of expression (9.13N) on the maximum link spacing in a reduced zone.</summary>
    public const double ZoneSpacingReduction = 0.6;

    /// <summary>EN 1992-1-1 clause 9.5.3(1), cited for the minimum link diameter.</summary>
    private const string LinkDiameterClause = "9.5.3(1)";

    /// <summary>EN 1992-1-1 clause 9.5.3(6), which caps the distance from a compression bar to a held bar.</summary>
    private const string BarRestraintClause = "9.5.3(6)";

    /// <summary>The largest distance from a compression bar to a held bar, in mm.</summary>
    public const double MaxDistanceToAHeldBar_mm = 150;

    /// <summary>The EN 1992-1-1 clause of the mandrel check.</summary>
    public const string LinkMandrelClause = "8.3(2)";

    /// <summary>
    /// The largest bar diameter that takes the 4φ mandrel; larger bars take 7φ.
    /// </summary>
    private const double LargestBarOnTheSmallMandrel_mm = 16;

    /// <summary>The description of the minimum clear bar spacing step.</summary>
    private const string MinimumClearBarSpacing = "Minimum clear bar spacing";

    /// <summary>The description of the minimum clear spacing between bars in adjacent laps.</summary>
    private const string MinimumClearSpacingBetweenAdjacentLaps = "Minimum clear spacing between adjacent laps";

    /// <summary>
    /// The 2φ floor on the clear spacing between adjacent laps, EN 1992-1-1 8.7.2(3).
    /// </summary>
    private const double AdjacentLapsDiameterFactor = 2;

    /// <summary>
    /// How far a governing tendon pair's readings may differ from the values passed beside it, in mm.
    /// </summary>
    private const double PairAgreementTolerance_mm = 1e-6;

    /// <summary>
    /// Below this two diameters count as equal, so the pair's own diameter is used in place of their mean.
    /// </summary>
    private const double EqualDiameterTolerance_mm = 1e-6;

    /// <summary>An offset this small counts as zero, so the two bars are taken to lie on one axis.</summary>
    private const double AxisAlignedTolerance_mm = 1e-9;

    /// <summary>
    /// An offset this small between two tendons counts as zero when choosing the straight or the diagonal distance.
    /// </summary>
    private const double DisplayedZeroTolerance_mm = 0.05;

    /// <summary>The check's ratios for a column's links.</summary>
    /// <param name="ndp">The national annex's rule for the maximum link spacing.</param>
    /// <param name="linkDiameter_mm">The link diameter, in mm.</param>
    /// <param name="spacing_mm">The spacing of the links along the column, in mm.</param>
    /// <param name="maxBarDiameter_mm">The largest longitudinal bar diameter, in mm.</param>
    /// <param name="minBarDiameter_mm">The smallest longitudinal bar diameter, in mm.</param>
    /// <param name="lesserDimension_mm">The least column dimension, in mm.</param>
    /// <param name="asTotal_mm2">The longitudinal reinforcement, in mm².</param>
    /// <param name="Ac_mm2">The gross concrete area, in mm².</param>
    /// <param name="fck_MPa">The concrete cylinder strength, in MPa.</param>
    /// <param name="zone">Where along the column the links lie.</param>
    /// <param name="farthestFromRestrainedBar_mm">The largest distance from a compression bar to a held bar, in mm.</param>
    /// <returns>The governed result.</returns>
    public static ColumnLinksResult BuildColumnLinks(
        ColumnLinkSpacing ndp,
        double linkDiameter_mm,
        double spacing_mm,
        double maxBarDiameter_mm,
        double minBarDiameter_mm,
        double lesserDimension_mm,
        double asTotal_mm2,
        double Ac_mm2,
        double fck_MPa,
        ColumnLinkZone zone,
        double farthestFromRestrainedBar_mm)
    {
        var minDiameter = ColumnMinimumLinkDiameter(maxBarDiameter_mm);
        var linkDiameter = new Var("\\phi_{link}", linkDiameter_mm, "mm") { Label = "link diameter" };
        // The spacing arm scales the smallest longitudinal bar, while the link diameter rule reads
        // the largest.
        Expr diameterArm =
            new Const(ndp.BarDiameterFactor)
            * new Var("\\phi_{min}", minBarDiameter_mm, "mm") { Label = "smallest longitudinal bar diameter" };
        // The cap is the least of the bar-diameter arm, the least column dimension and the annex's
        // fixed cap. For example, a factor of 20 with φ_min = 16 and b_min = 300 gives min(320,
        // 300) = 300 mm before the annex cap applies.
        Expr capArm = Expr.Min(diameterArm,
                               Expr.Var("b_min", lesserDimension_mm, "mm") with { Label = "least column dimension" });
        Expr cap = Expr.Min(capArm, new Const(ndp.Cap.Millimeters, "mm"));
        // Only an annex that reduces the spacing in heavy columns can yield a factor, and even
        // then only when triggered. The least-of form never does.
        Expr? heavyColumnReduction = ndp.Match<Expr?>(
            _ => null,
            r => HeavyColumnReduction(r, asTotal_mm2, Ac_mm2, fck_MPa));
        // The zone read is told whether the heavy-column reduction applies. Its Reduced flag alone
        // decides the multiplier, the limit kind and the clause cited on the spacing step.
        var zoneRead = ColumnLinkZoneRead.Of(zone, maxBarDiameter_mm, heavyColumnReduction is not null);
        bool reduced = zoneRead.Reduced;
        // In a reduced zone the 0.6 factor of (9.13N) replaces the heavy-column factor; the two
        // are never multiplied together. With a 300 mm cap, a reduced zone gives 0.6 × 300 = 180
        // mm whatever the heavy-column factor is. Outside a reduced zone the heavy-column factor
        // applies only where it was triggered, and otherwise the bare cap stands.
        Expr? governingMultiplier = reduced ? new Const(ZoneSpacingReduction) : heavyColumnReduction;
        var maxSpacing = Expr.Step(
            "s_cl,tmax",
            governingMultiplier is null ? cap : governingMultiplier * cap,
            "Maximum link spacing along the column",
            UnitConversion.Millimeters) with
        {
            EurocodeRef = SpacingLimitClause(ndp, reduced), Annotation = zoneRead.Note
        };
        var spacing = Expr.Var("s", spacing_mm, "mm") with { Label = "link spacing" };
        var restraintLimit = Expr.Step(
            "a_r,max",
            new Const(MaxDistanceToAHeldBar_mm, "mm"),
            "Maximum distance from a compressed bar to a held bar",
            UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference(BarRestraintClause)
        };
        // This ratio reads required over provided, like the other two rules, so any ratio above 1
        // fails.
        var diameterRule = new ColumnLinkRule(minDiameter / linkDiameter, minDiameter.AsCalcValue<UnitsNet.Length>(),
                                              ColumnLinkLimit.Diameter, LinkDiameterClause);
        // Both branches use the same ratio; only the limit kind and the cited clause differ.
        var spacingRule = reduced
            ? new ColumnLinkRule(spacing / maxSpacing, maxSpacing.AsCalcValue<UnitsNet.Length>(),
                                 ColumnLinkLimit.ReducedSpacing, "9.5.3(4)")
            : new ColumnLinkRule(spacing / maxSpacing, maxSpacing.AsCalcValue<UnitsNet.Length>(),
                                 ColumnLinkLimit.Spacing, "9.5.3(3)");
        var restraintRule = new ColumnLinkRule(
            (Expr.Var("a_r", farthestFromRestrainedBar_mm, "mm") with { Label = "distance to the nearest held bar" })
            / restraintLimit,
            restraintLimit.AsCalcValue<UnitsNet.Length>(),
            ColumnLinkLimit.BarRestraint,
            BarRestraintClause);
        // The governing rule is the one with the largest ratio, and its limit and clause are
        // reported with the result.
        var governing = RatioCheck.MaxOf<ColumnLinkRule>(
            [diameterRule, spacingRule, restraintRule],
            arm => arm.Ratio);
        return new ColumnLinksResult(diameterRule, spacingRule, restraintRule, governing.Eta, governing.Ratio,
                                     governing.Governing.Limit, governing.Governing.Clause);
    }

    /// <summary>The clause the maximum link spacing cites: EC2's own under the general profile, the annex's otherwise.</summary>
    private static string SpacingLimitClause(ColumnLinkSpacing ndp, bool reduced) =>
        ndp.Match<string>(
            leastOf => leastOf == NationalAnnexProfiles.General.ColumnLinkSpacing
                ? (reduced ? "EC2 9.5.3(4)" : "EC2 9.5.3(3)")
                : AnnexSpacingLimitClause(reduced),
            _ => AnnexSpacingLimitClause(reduced));

    /// <summary>The national annex's clause for the maximum link spacing.</summary>
    private static string AnnexSpacingLimitClause(bool reduced) =>
        reduced ? "NA.9.5.3(3) via EC2 9.5.3(4)" : "NA.9.5.3(3)";

    /// <summary>
    /// The annex's reduction of the link spacing in a heavy column, as a trace step — or <c>null</c> where
    /// neither the steel nor the concrete triggers it.
    /// </summary>
    private static StepExpr? HeavyColumnReduction(
        ColumnLinkSpacing.ReducedInHeavyColumns ndp, double asTotal_mm2, double Ac_mm2, double fck_MPa)
    {
        // The steel trigger needs A_s strictly above the ratio times A_c, while the concrete
        // trigger includes f_ck equal to the high-strength bound. Both readings go to the note
        // copy, and a null qualifier means no reduction is applied.
        double heavySteel_mm2 = ndp.SteelRatio * Ac_mm2;
        var heavySteel = asTotal_mm2 > heavySteel_mm2
            ? (As_mm2: asTotal_mm2, Limit: ndp.SteelRatio, Area_mm2: heavySteel_mm2)
            : ((double, double, double)?)null;
        var strongConcrete = fck_MPa >= ndp.HighStrength.Megapascals
            ? (fck_MPa, ndp.HighStrength.Megapascals)
            : ((double, double)?)null;
        string? qualifier = DetailingNoteCopy.ColumnLinksHeavyColumnTrigger(heavySteel, strongConcrete);
        if (qualifier is null)
            return null;
        // The annex factor is applied as a constant; only its explanation says which trigger
        // fired.
        Const factor = new Const(ndp.ReductionFactor);
        return Expr.Step("k_cl", factor, "Heavy-column reduction of the link spacing", UnitConversion.Dimensionless) with
        {
            EurocodeRef = "NA.9.5.3(3)",
            Explanation = qualifier
        };
    }

    /// <summary>
    /// The expression tree for the minimum link diameter of EN 1992-1-1 clause 9.5.3(1): the larger of 6 mm
    /// and a quarter of the largest longitudinal bar diameter.
    /// </summary>
    /// <returns>A step expression whose evaluation is the minimum link diameter, in mm.</returns>
    public static StepExpr ColumnMinimumLinkDiameter(double maxBarDiameter_mm)
    {
        const string symbol = "\\phi_{link,min}";
        // For example, φ_max = 20 gives 5 mm, so the 6 mm floor governs; φ_max = 32 gives 8 mm.
        Expr arm = Expr.Max(
            new Const(6.0, "mm"),
            (new Var("\\phi_{max}", maxBarDiameter_mm, "mm") { Label = "largest longitudinal bar diameter" })
            / new Const(4.0));
        return Expr.Step(symbol, arm, "Minimum link diameter", UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference(LinkDiameterClause)
        };
    }

    /// <summary>
    /// The EC2 minimum tensile reinforcement in mm² — the larger of expression (9.1N) and
    /// the 9.2.1.1(1) floor.
    /// </summary>
    /// <param name="bt_mm">The mean width of the tension zone, in mm.</param>
    /// <param name="d_mm">The effective depth, in mm.</param>
    /// <param name="fctm_MPa">The mean axial tensile strength, in MPa.</param>
    /// <param name="fyk_MPa">The characteristic yield strength, in MPa.</param>
    /// <returns>The minimum area in mm².</returns>
    public static double MinimumLongitudinalReinforcement_mm2(double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa)
        => Math.Max(0.26 * fctm_MPa / fyk_MPa * bt_mm * d_mm, 0.0013 * bt_mm * d_mm);

    /// <summary>
    /// The expression tree for the minimum area of EN 1992-1-1 expression (9.1N)
    /// together with its 9.2.1.1(1) floor, against the provided reinforcement.
    /// </summary>
    /// <param name="bt_mm">The mean width of the tension zone, in mm.</param>
    /// <param name="d_mm">The effective depth, in mm.</param>
    /// <param name="fctm_MPa">The mean axial tensile strength, in MPa.</param>
    /// <param name="fyk_MPa">The characteristic yield strength, in MPa.</param>
    /// <param name="asProvided">The section's longitudinal reinforcement step.</param>
    /// <param name="units">The report's display units for areas.</param>
    /// <returns>The minimum-reinforcement result.</returns>
    public static MinLongitudinalReinforcementResult BuildMinimumLongitudinalReinforcement(
        double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa, StepExpr asProvided, PerMetreUnits units)
    {
        // Only the minimum step is needed here; the b_t·d area and any tension-zone note are
        // dropped.
        StepExpr minArea = MinimumLongitudinalStep(bt_mm, d_mm, fctm_MPa, fyk_MPa, units,
                                                   "EC2 9.2.1.1(1)", null).asMin;
        return new MinLongitudinalReinforcementResult(
            minArea.AsCalcValue<UnitsNet.Area>(),
            asProvided.AsCalcValue<UnitsNet.Area>(),
            RatioCheck.For(minArea, asProvided));
    }

    /// <summary>
    /// The <see cref="DirectMinReinforcement"/> for a beam — the larger of EN 1992-1-1 expression (9.1N)
    /// and its 9.2.1.1(1) floor, against the section's longitudinal reinforcement.
    /// </summary>
    /// <param name="bt_mm">The mean width of the tension zone, in mm.</param>
    /// <param name="d_mm">The effective depth, in mm.</param>
    /// <param name="fctm_MPa">The mean axial tensile strength, in MPa.</param>
    /// <param name="fyk_MPa">The characteristic yield strength, in MPa.</param>
    /// <param name="asProvided">The section's longitudinal reinforcement step.</param>
    /// <param name="units">The report's display units for areas.</param>
    public static DirectMinReinforcement BuildUniaxialMinReinforcement(
        double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa, StepExpr asProvided, PerMetreUnits units)
        => UniaxialMinReinforcement(bt_mm, d_mm, fctm_MPa, fyk_MPa, asProvided, units, tensionZone: null);

    /// <summary>
    /// As the overload above, with the load case's tension face carried on the trace.
    /// </summary>
    /// <inheritdoc cref="BuildUniaxialMinReinforcement(double, double, double, double, StepExpr, PerMetreUnits)"/>
    public static DirectMinReinforcement BuildUniaxialMinReinforcement(
        double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa, StepExpr asProvided, PerMetreUnits units,
        string? caseName, bool topFaceInTension)
        => UniaxialMinReinforcement(bt_mm, d_mm, fctm_MPa, fyk_MPa, asProvided, units,
                                    DetailingNoteCopy.FlexuralTensionZone(caseName, topFaceInTension));

    private static DirectMinReinforcement UniaxialMinReinforcement(
        double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa, StepExpr asProvided, PerMetreUnits units,
        string? tensionZone)
    {
        // The tension-zone text, when given, becomes the annotation on the A_s,min step.
        var (asMin, area) = MinimumLongitudinalStep(bt_mm, d_mm, fctm_MPa, fyk_MPa, units,
                                                    ClauseCitation.Reference("9.2.1.1(1)"), tensionZone);
        const string clause = "9.2.1.1(1)";
        return MakeDirectArm(asMin, asProvided, area, clause);
    }

    /// <summary>Builds the (9.1N) minimum step, the larger of the formula and its 9.2.1.1(1) floor, and
    /// returns it with the <c>b_t·d</c> area it is measured over.</summary>
    private static (StepExpr asMin, Expr area) MinimumLongitudinalStep(
        double bt_mm, double d_mm, double fctm_MPa, double fyk_MPa, PerMetreUnits units,
        string citation, string? annotation)
    {
        var fctm = MaterialExprs.FctmLeaf(fctm_MPa);
        var fyk = Expr.Var("f_yk", fyk_MPa, "MPa") with { Label = "characteristic yield strength" };
        var bt = Expr.Var("b_t", bt_mm, "mm") with { Label = "mean width of the tension zone" };
        var d = Expr.Var("d", d_mm, "mm") with { Label = "effective depth" };
        // As an example, f_ctm = 2.9, f_yk = 500, b_t = 300 and d = 450 give 0.26 × 2.9/500 × 135
        // 000 ≈ 203.6 mm², against a floor of 0.0013 × 135 000 = 175.5 mm². The formula governs
        // whenever f_ctm/f_yk exceeds 0.005, that is f_ctm > 2.5 MPa at f_yk = 500.
        Expr formula = new Const(0.26) * fctm / fyk * bt * d;
        Expr floor = new Const(0.0013) * bt * d;
        StepExpr asMin = Expr.Step("A_s,min", Expr.Max(formula, floor), "Minimum longitudinal reinforcement",
                                   units.Area) with
        {
            EurocodeRef = citation,
            Annotation = annotation,
            SubstitutesCandidates = true,
        };
        // b_t·d is returned as the area the direct arm's ratio is measured over.
        return (asMin, area: bt * d);
    }

    /// <summary>
    /// The minimum reinforcement of a section wholly in tension: EN 1992-1-1 expression (7.1) with the
    /// stress distribution coefficient of pure tension.
    /// </summary>
    public static DirectMinReinforcement BuildNetTensionMinReinforcement(
        double Act_mm2, double sigma_s_MPa, double fct_eff_MPa, Expr k, StepExpr asProvided, PerMetreUnits units)
    {
        // The pure-tension coefficient comes from the crack-width calculator, so both checks use
        // one value.
        var kc = Expr.Var("k_c", EC2CrackWidthCalculator.kc_tension()) with { Label = "stress distribution coefficient" };
        var fctEff = Expr.Var("f_ct,eff", fct_eff_MPa, "MPa") with { Label = "effective tensile strength" };
        var act = Expr.Var("A_ct", Act_mm2, units.AreaLabel) with { Label = "concrete area in tension" };
        var sigmaS = Expr.Var("σ_s", sigma_s_MPa, "MPa") with { Label = "permitted steel stress" };
        var asMin = Expr.Step("A_s,min", kc * k * fctEff * act / sigmaS,
                              "Minimum against brittle failure (tension tie)", units.Area) with
        {
            EurocodeRef = ClauseCitation.Reference("7.3.2(2) Eq. 7.1"),
            Annotation = "The section is wholly in tension, so the minimum takes Expression (7.1) with $\\sigma_s = f_{yk}$ instead of $b_t d$ (9.2.1.1(1))."
        };
        // A_ct, not b_t·d, is passed on as the area the ratio is measured over. The 7.1 clause
        // then travels with the result.
        return MakeDirectArm(asMin, asProvided, act, "7.3.2(2) Eq. 7.1");
    }

    /// <summary>
    /// The minimum reinforcement of a section in axial tension with bending: EN 1992-1-1 expression (7.1)
    /// with the stress distribution coefficient of expression (7.2).
    /// </summary>
    public static DirectMinReinforcement BuildEccentricTensionMinReinforcement(
        double Act_mm2, double Ac_mm2, double sigma_s_MPa, double fct_eff_MPa, Expr k, double h_mm, double N_tension_N,
        StepExpr asProvided, PerMetreUnits units)
    {
        // N_tension_N is positive in tension, while EC2 7.3.2(2) takes N_Ed positive in
        // compression, hence the sign flip. A 100 kN tension becomes N_Ed = −100 000 N, so σ_c
        // comes out negative.
        double nEd_N = -N_tension_N;
        // h* is h up to 1000 mm and 1000 mm beyond it. For h = 1200 the depth ratio is 1.2.
        double hStar_mm = Math.Min(h_mm, 1000.0);
        var nEd = Expr.Var("N_Ed", nEd_N, "N") with { Label = "design axial force" };
        var act = Expr.Var("A_ct", Act_mm2, units.AreaLabel) with { Label = "concrete area in tension" };
        var ac = Expr.Var("A_c", Ac_mm2, units.AreaLabel) with { Label = "concrete area" };
        var sigmaC = Expr.Step("σ_c", nEd / ac, "Mean axial stress over the gross section",
                               UnitConversion.Megapascals) with
        {
            EurocodeRef = "EC2 Eq. 7.4",
            Annotation = "$N_{Ed}$ is positive in compression, as EC2 7.3.2(2) defines it."
        };
        var k1 = new Var("k_1", 2.0 * hStar_mm / 3.0 / h_mm) { Label = "axial force effect coefficient" };
        var depthRatio = Expr.Var((SymbolDef)"\\frac{h}{h^{*}}", h_mm / hStar_mm) with { Label = "depth ratio" };
        var fctEff = Expr.Var("f_ct,eff", fct_eff_MPa, "MPa") with { Label = "effective tensile strength" };
        var one = new Const(1.0);
        // Only the upper bound of 1 is applied. With σ_c negative the bracket exceeds 1, which
        // raises k_c above 0.4. For example, σ_c = −1 MPa with k_1 = 2/3, h/h* = 1 and f_ct,eff =
        // 2.9 gives 0.4 × (1 + 1/1.933) ≈ 0.607.
        var kc = Expr.Step(
            "k_c",
            Expr.Clamp(new Const(0.4) * (one - sigmaC / (k1 * depthRatio * fctEff)), null, one),
            "Stress distribution coefficient (axial tension with bending)",
            UnitConversion.Dimensionless) with
        {
            EurocodeRef = "EC2 Eq. 7.2"
        };
        var sigmaS = Expr.Var("σ_s", sigma_s_MPa, "MPa") with { Label = "permitted steel stress" };
        // This is expression (7.1) with the k_c of (7.2) in place of the pure-tension coefficient.
        // k is passed in already built, so its value and citation come from the caller.
        var asMin = Expr.Step("A_s,min", kc * k * fctEff * act / sigmaS,
                              "Minimum against brittle failure (axial tension with bending)", units.Area) with
        {
            EurocodeRef = ClauseCitation.Reference("7.3.2(2) Eq. 7.1"),
            Annotation = "The section is wholly in tension, so the minimum takes Expression (7.1) with $\\sigma_s = f_{yk}$ instead of $b_t d$ (9.2.1.1(1))."
        };
        return MakeDirectArm(asMin, asProvided, act, "7.3.2(2) Eq. 7.1");
    }

    /// <summary>
    /// The minimum longitudinal reinforcement of a compression member, EN 1992-1-1 9.5.2(2), under the
    /// national annex's rule.
    /// </summary>
    public static CompressionMemberMinReinforcement BuildCompressionMemberMinReinforcement(
        ColumnMinimumReinforcement ndp, double N_tension_N, Expr fyd, double Ac_mm2, StepExpr asTotal,
        PerMetreUnits units)
    {
        // This is the same flip as for eccentric tension: the axial term needs N_Ed positive in
        // compression. Under tension, N_Ed is negative, so the axial arm of the max goes negative
        // and the area arm governs.
        var nEd = Expr.Var("N_Ed", -N_tension_N, "N") with { Label = "design axial force" };
        var Ac = Expr.Var("A_c", Ac_mm2, units.AreaLabel) with { Label = "concrete area" };
        // An annex gives either the larger of the axial term and the area term, or the area term
        // alone. Only the area-only form carries its own citation and an annotation.
        var (area, citation, annotation) = ndp.Match<(Expr, string, string?)>(
            axialOrArea => (Expr.Max(new Const(axialOrArea.AxialFactor) * nEd / fyd,
                                     new Const(axialOrArea.AreaFactor) * Ac),
                            ClauseCitation.Reference("9.5.2(2)"), null),
            areaOnly => (new Const(areaOnly.AreaFactor) * Ac, areaOnly.Citation,
                         "The Swedish rule sets $A_{s,min}$ from $A_c$ alone: EC2's 0.10·$N_{Ed}$/$f_{yd}$ term does not apply."));
        var asMin = Expr.Step("A_s,min", area, "Minimum longitudinal reinforcement of a compression member",
                              units.Area) with
        {
            EurocodeRef = citation, Annotation = annotation
        };
        Expr ratio = asMin / asTotal;
        return new CompressionMemberMinReinforcement(asMin, ratio, ratio.Evaluate(),
                                                     asTotal.AsCalcValue<UnitsNet.Area>(), "9.5.2(2)");
    }

    /// <summary>
    /// The minimum vertical reinforcement of a wall, EN 1992-1-1 9.6.2(1), under the national annex's rule.
    /// </summary>
    public static CompressionMemberMinReinforcement BuildWallMinReinforcement(
        WallMinimumVerticalReinforcement ndp, double Ac_mm2, StepExpr asTotal, PerMetreUnits units)
    {
        var Ac = Expr.Var("A_c", Ac_mm2, units.AreaLabel) with { Label = "concrete area" };
        // Where the annex allows a slenderness waiver, the area factor is still applied. The
        // annotation only records that the waiver was not taken.
        var (areaFactor, annotation) = ndp.Match<(double, string?)>(
            fraction => (fraction.AreaFactor, null),
            waived => (waived.AreaFactor, DetailingNoteCopy.WallSlendernessWaiverNotTaken(waived.SlendernessLimit)));
        var asVmin = Expr.Step("A_s,vmin", new Const(areaFactor) * Ac, "Minimum vertical reinforcement of a wall",
                               units.Area) with
        {
            EurocodeRef = ClauseCitation.Reference("9.6.2(1)"), Annotation = annotation
        };
        Expr ratio = asVmin / asTotal;
        return new CompressionMemberMinReinforcement(asVmin, ratio, ratio.Evaluate(),
                                                     asTotal.AsCalcValue<UnitsNet.Area>(), "9.6.2(1)");
    }

    /// <summary>
    /// All direct minimum arms read required over provided, so 1 or below passes. The ratio is
    /// evaluated once here and stored beside its tree.
    /// </summary>
    private static DirectMinReinforcement MakeDirectArm(
        StepExpr asMinStep, StepExpr asProvided, Expr clauseRatioArea, string clause)
    {
        Expr ratio = asMinStep / asProvided;
        return new DirectMinReinforcement(asMinStep, ratio, ratio.Evaluate(), asProvided.AsCalcValue<UnitsNet.Area>(),
                                          clauseRatioArea, clause);
    }

    /// <summary>
    /// The minimum reinforcement against brittle failure: the provided area scaled by the ratio of the
    /// cracking moment to the moment resistance about the load axis (9.2.1.1).
    /// </summary>
    /// <remarks>
    /// Where there is no moment resistance at the load — the axial force exceeds the section's capacity, or the
    /// bending solve did not converge — the ratio is unbounded.
    /// </remarks>
    public static BrittleFailureMinReinforcement BuildBrittleFailureMinReinforcement(
        double mcr_kNm, LoadAxisMomentResistance mrd, StepExpr asProvided, PerMetreUnits units)
    {
        // These are the three outcomes of the moment resistance: a solved M_Rd, an axial force
        // above capacity, or a bending solve that did not converge. The last two give an infinite
        // ratio with their cause as an annotation, so the check fails instead of dividing by a
        // missing moment.
        Expr arm = mrd.Match<Expr>(
            m => SolvedBrittleRatio(mcr_kNm, m.KilonewtonMeters, units),
            () => UnboundedBrittleRatio(
                "$N_{Ed}$ exceeds the section's axial capacity, so there is no $M_{Rd}$ at this load. "
                + "Reduce $N_{Ed}$ or enlarge the section or its reinforcement."),
            () => UnboundedBrittleRatio(
                "The ULS bending solve did not converge at this load, so $M_{Rd}$ is unknown."));
        // A_s,min = (M_cr/M_Rd)·A_s,prov, so A_s,min/A_s,prov equals the arm itself. With M_cr =
        // 40 kNm, M_Rd = 100 kNm and 1000 mm² provided, this gives 400 mm² and a ratio of 0.4.
        var asMin = Expr.Step("A_s,min", arm * asProvided, "Minimum reinforcement against brittle failure",
                              units.Area) with
        {
            EurocodeRef = ClauseCitation.Reference("9.2.1.1")
        };
        return new BrittleFailureMinReinforcement(asMin, arm, arm.Evaluate(), asProvided.AsCalcValue<UnitsNet.Area>(),
                                                  UnitsNet.Torque.FromKilonewtonMeters(mcr_kNm), mrd);
    }

    /// <summary>The ratio <c>M_cr/M_Rd</c> about the load axis.</summary>
    private static Expr SolvedBrittleRatio(double mcr_kNm, double mrd_kNm, PerMetreUnits units)
    {
        var mcr = Expr.Step("M_cr", new Const(mcr_kNm), "Cracking moment", units.MomentKnm) with
        {
            Explanation = "About the load axis, from the cracking-moment solve.",
        };
        var mrdArm = Expr.Step("M_Rd", new Const(mrd_kNm), "Moment resistance", units.MomentKnm) with
        {
            Explanation = "About the load axis, from the ULS bending solve.",
        };
        // This ratio is the utilization itself, not an area.
        return mcr / mrdArm;
    }

    /// <summary>The <c>η_min</c> arm for a combination with no moment resistance — infinite, with its cause.</summary>
    private static StepExpr UnboundedBrittleRatio(string cause)
        => Expr.Step("η_min", new Const(double.PositiveInfinity), "Minimum reinforcement against brittle failure",
                     UnitConversion.Dimensionless) with { Annotation = cause };

    /// <summary>The minimum for a combination with no bar on the face it puts in tension — there is no
    /// effective depth, so the bound is infinite.</summary>
    public static BareTensionFaceMinReinforcement BuildBareTensionFaceMinReinforcement(StepExpr asProvided)
        => BareTensionFace(
            asProvided,
            "No bar lies on the face this combination puts in tension, so there is no effective depth for $A_{s,min}$. Place bars on that face.",
            new UnknownMinimumCause.NoBarOnTensionFace());

    private static BareTensionFaceMinReinforcement BareTensionFace(
        StepExpr asProvided, string annotation, UnknownMinimumCause cause)
    {
        // The step is dimensionless and infinite, not an area. With no effective depth there is no
        // finite minimum, and the result always fails.
        var asMin = Expr.Step(
            "η_min",
            new Const(double.PositiveInfinity),
            "Minimum longitudinal reinforcement",
            UnitConversion.Dimensionless) with
        {
            EurocodeRef = ClauseCitation.Reference("9.2.1.1(1)"), Annotation = annotation
        };
        return new BareTensionFaceMinReinforcement(asMin, asProvided.AsCalcValue<UnitsNet.Area>(), "9.2.1.1(1)", cause);
    }

    /// <summary>
    /// Builds the longitudinal-reinforcement limits with the flexural maximum of the national annex and no
    /// bar rules.
    /// </summary>
    public static ReinforcementLimitsResult BuildReinforcementLimits(
        MinReinforcementArm minArm,
        StepExpr asProvided,
        double Ac_mm2,
        PerMetreUnits units,
        MaximumReinforcement beamMaximum)
        => BuildReinforcementLimits(minArm, asProvided, Ac_mm2, units, MaximumReinforcementLimit.Flexural(beamMaximum),
                                    Array.Empty<LongitudinalBarRule>());

    /// <summary>
    /// Builds the longitudinal-reinforcement limits: the minimum arm, the maximum arm where there is one,
    /// and the bar rules. The utilization is the largest of them.
    /// </summary>
    /// <param name="minArm">The minimum arm.</param>
    /// <param name="asProvided">The section's longitudinal reinforcement step.</param>
    /// <param name="Ac_mm2">The gross concrete area, in mm².</param>
    /// <param name="units">The report's display units for areas.</param>
    /// <param name="max">The maximum reinforcement limit, or <c>null</c> for a section with none.</param>
    /// <param name="barRules">The section's bar rules.</param>
    /// <returns>The result carrying the governing arm.</returns>
    public static ReinforcementLimitsResult BuildReinforcementLimits(
        MinReinforcementArm minArm,
        StepExpr asProvided,
        double Ac_mm2,
        PerMetreUnits units,
        MaximumReinforcementLimit? max,
        IReadOnlyList<LongitudinalBarRule> barRules)
    {
        var Ac = Expr.Var("A_c", Ac_mm2, units.AreaLabel) with { Label = "concrete area" };
        // A null limit leaves the section with no maximum arm and no maximum area on the result.
        StepExpr? maxArea = max is null
            ? null
            : Expr.Step(max.Symbol, new Const(max.AreaFactor) * Ac,
                        "Maximum longitudinal reinforcement", units.Area) with
            {
                EurocodeRef = max.EurocodeRef, Annotation = max.Annotation
            };
        // The order is fixed: the minimum arm, then the maximum arm where present, then the bar
        // rules. The minimum arm reads required over provided, and the maximum arm reads provided
        // over the cap. Every arm therefore passes at 1 or below.
        var arms = (maxArea is null
                       ? new[] { (minArm.UtilizationExpr, LongitudinalReinforcementLimit.MinimumArea, minArm.Clause) }
                       : new[] { (minArm.UtilizationExpr, LongitudinalReinforcementLimit.MinimumArea, minArm.Clause),
                                 (asProvided / maxArea, LongitudinalReinforcementLimit.MaximumArea, max!.Clause) })
                   .Concat(barRules.Select(rule => (rule.Ratio, rule.Limit, rule.Clause)))
                   .ToList();
        // The minimum arm is always first, so arms[0] always exists. The chain folds every arm
        // into one Max, giving a single utilization expression for the report.
        NamedExpr utilization = arms.Skip(1).Aggregate(arms[0].Item1, (chain, arm) => Expr.Max(chain, arm.Item1))
            .Utilization();
        // The section passes when the largest ratio is at most 1.0. An infinite arm from an
        // unbounded minimum always fails.
        double eta = utilization.Evaluate();
        (Expr ratio, LongitudinalReinforcementLimit limit, string clause) =
            arms.MaxBy(arm => arm.Item1.Evaluate());
        return new ReinforcementLimitsResult(minArm,
                                             maxArea?.AsCalcValue<UnitsNet.Area>(),
                                             utilization,
                                             eta,
                                             eta <= 1.0,
                                             limit,
                                             clause,
                                             barRules);
    }

    /// <summary>Builds the minimum-bar-diameter rule, EN 1992-1-1 9.5.2(1): the thinnest longitudinal bar
    /// against the minimum diameter.</summary>
    public static LongitudinalBarRule BuildMinimumBarDiameter(UnitsNet.Length phiMin, double thinnestBar_mm)
    {
        var phiMinStep = Expr.Step("\\phi_{min}", new Const(phiMin.Millimeters, "mm"),
                                   "Minimum longitudinal bar diameter", UnitConversion.Millimeters) with
            {
                EurocodeRef = ClauseCitation.Reference("9.5.2(1)")
            };
        // The ratio is the required diameter over the thinnest bar, so a 10 mm bar against a 12 mm
        // minimum gives 1.2.
        Expr arm = phiMinStep / (new Var("\\phi_{min,prov}", thinnestBar_mm, "mm")
            { Label = "thinnest longitudinal bar" });
        return new LongitudinalBarRule(arm, new ArmBound.OfLength(phiMinStep.AsCalcValue<UnitsNet.Length>()),
                                       LongitudinalReinforcementLimit.MinimumBarDiameter, "9.5.2(1)");
    }

    /// <summary>
    /// The corner-bar rule of a polygonal section, EN 1992-1-1 9.5.2(4): a bar at each corner.
    /// </summary>
    public static LongitudinalBarRule BuildPolygonalCornerBars(int corners, int cornersWithABar)
    {
        var asked = Expr.Step(
                "n_corner",
                new Const(corners),
                "Corners of the section",
                UnitConversion.Dimensionless) with
            {
                EurocodeRef = ClauseCitation.Reference("9.5.2(4)")
            };
        var held = Expr.Step(
                "n_corner,bar",
                new Const(cornersWithABar),
                "Corners holding a bar",
                UnitConversion.Dimensionless) with
            {
                Explanation = "A corner counts when a bar of its own lies within $2(c_{nom} + \\phi_{link}) + \\phi$ "
                              + "of both faces meeting there; a face shorter than $2(c_{nom} + \\phi_{link})$ "
                              + "joins the corner beside it. Without links, $\\phi_{link}$ is the EC2 9.5.3(1) minimum."
            };
        // Four corners with three holding a bar give 4/3 ≈ 1.33; any corner without a bar pushes
        // the ratio above 1.
        Expr arm = asked / held;
        return new LongitudinalBarRule(arm,
                                       new ArmBound.OfCount(asked.AsCalcValue<UnitsNet.Scalar>(UnitsNet.Units.ScalarUnit.Amount)),
                                       LongitudinalReinforcementLimit.CornerBars, "9.5.2(4)");
    }

    /// <summary>
    /// The bar count of a column without corners, EN 1992-1-1 9.5.2(4): at least four bars.
    /// </summary>
    public static LongitudinalBarRule BuildCircularBarCount(int bars)
    {
        var minimum = Expr.Step(
                "n_bar,min",
                new Const(4.0),
                "Minimum number of bars in a column without corners",
                UnitConversion.Dimensionless) with
            {
                EurocodeRef = ClauseCitation.Reference("9.5.2(4)")
            };
        // Six bars give 4/6 ≈ 0.67, which passes; three bars give 1.33, which fails.
        Expr arm = minimum / (Expr.Var("n_bar", bars) with { Label = "number of bars" });
        return new LongitudinalBarRule(arm,
                                       new ArmBound.OfCount(minimum.AsCalcValue<UnitsNet.Scalar>(UnitsNet.Units.ScalarUnit.Amount)),
                                       LongitudinalReinforcementLimit.CircularColumnBarCount, "9.5.2(4)");
    }

    /// <summary>
    /// The wall's face rule, EN 1992-1-1 9.6.2(2): half the minimum vertical reinforcement at each face.
    /// </summary>
    public static LongitudinalBarRule BuildWallFaceArea(StepExpr asVmin, double lesserFace_mm2, PerMetreUnits units)
    {
        // Each face is checked against half of A_s,vmin, using the lesser face so the weaker side
        // governs.
        var perFace = Expr.Step("A_s,vmin,face", asVmin / new Const(2.0), "Half the minimum at each face",
                                units.Area) with
        {
            EurocodeRef = ClauseCitation.Reference("9.6.2(2)"),
            Annotation = "Applied as though $A_{s,vmin}$ controls the design."
        };
        Expr arm = perFace / (Expr.Var("A_s,v,face", lesserFace_mm2, units.AreaLabel)
                              with { Label = "vertical steel at the lesser face" });
        return new LongitudinalBarRule(arm, new ArmBound.OfArea(perFace.AsCalcValue<UnitsNet.Area>()),
                                       LongitudinalReinforcementLimit.WallFaceArea, "9.6.2(2)");
    }

    /// <summary>
    /// The wall's vertical-bar spacing, EN 1992-1-1 9.6.2(3): at most three times the wall thickness or 400 mm.
    /// </summary>
    public static LongitudinalBarRule BuildWallVerticalBarSpacing(double thickness_mm, double widestGap_mm)
    {
        const string symbol = "s_v,max";
        // For b = 150, 3b = 450, so the 400 mm limit governs; for b = 120 the limit is 360 mm.
        Expr limit = Expr.Min(new Const(3.0) * (Expr.Var("b", thickness_mm, "mm") with { Label = "wall thickness" }),
                              new Const(400.0, "mm"));
        var maxSpacing = Expr.Step(symbol, limit, "Maximum distance between adjacent vertical bars",
                                   UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference("9.6.2(3)")
        };
        Expr arm = (Expr.Var("s_v", widestGap_mm, "mm") with { Label = "widest gap between vertical bars" })
                   / maxSpacing;
        return new LongitudinalBarRule(arm, new ArmBound.OfLength(maxSpacing.AsCalcValue<UnitsNet.Length>()),
                                       LongitudinalReinforcementLimit.WallVerticalBarSpacing, "9.6.2(3)");
    }

    /// <summary>
    /// The factor on the bar diameter that gives the minimum mandrel diameter, EN 1992-1-1 8.3(2):
    /// 4 for bars up to 16 mm, 7 for larger bars.
    /// </summary>
    /// <param name="barDiameter_mm">The bar diameter, in mm.</param>
    public static double MinimumMandrelFactor(double barDiameter_mm)
    {
        // A 16 mm bar still takes the 4φ mandrel, giving 64 mm; a 20 mm bar takes 7φ, giving 140
        // mm.
        if (barDiameter_mm <= LargestBarOnTheSmallMandrel_mm) return 4;
        return 7;
    }

    /// <summary>The EC2 minimum mandrel diameter, in mm, for a bar of the given diameter.</summary>
    public static double MinimumMandrelDiameter_mm(double barDiameter_mm)
        => MinimumMandrelFactor(barDiameter_mm) * barDiameter_mm;

    /// <summary>
    /// Builds the link mandrel check of EN 1992-1-1 clause 8.3(2): the provided mandrel diameter against the
    /// minimum for the link diameter.
    /// </summary>
    public static LinkMandrelResult BuildLinkMandrel(double linkDiameter_mm, double mandrelDiameter_mm)
    {
        var linkDia = new Var("\\phi", linkDiameter_mm, "mm") { Label = "link diameter" };
        // The factor is chosen from the link's own diameter, so the 16 mm boundary applies to the
        // link.
        var minDiameter = Expr.Step(
            "\\phi_{m,min}",
            new Const(MinimumMandrelFactor(linkDiameter_mm)) * linkDia,
            "Minimum mandrel diameter",
            UnitConversion.Millimeters) with
        {
            EurocodeRef = ClauseCitation.Reference(LinkMandrelClause) + ", Table 8.1N"
        };
        var provided = Expr.Named(
            "\\phi_m",
            Expr.Var("\\phi_m", mandrelDiameter_mm, "mm") with { Label = "link mandrel diameter" },
            UnitConversion.Millimeters);
        // This reads required over provided: a mandrel smaller than the minimum gives a ratio
        // above 1.
        return new LinkMandrelResult(minDiameter.AsCalcValue<UnitsNet.Length>(), provided.AsCalcValue<UnitsNet.Length>(),
                                     RatioCheck.For(minDiameter, provided));
    }

    /// <summary>
    /// The minimum clear spacing of EN 1992-1-1 clause 8.2(2) for one bar, in mm.
    /// </summary>
    public static double MinimumClearSpacing(
        double barDiameter_mm,
        double aggregateSize_mm,
        BarClearSpacingK1 k1,
        BarLayerRelation layer)
        => MinimumClearSpacingStep(new Var("\\phi", barDiameter_mm, "mm") { Label = "bar diameter" },
                                   aggregateSize_mm, k1, layer, BarLapRelation.NotLapped).Evaluate();

    /// <summary>The minimum clear spacing of EN 1992-1-1 clause 8.2(2) for a governing bar pair, in mm.</summary>
    public static double MinimumClearSpacing(
        BarSpacingEvaluator.GoverningBarPair pair,
        double aggregateSize_mm,
        BarClearSpacingK1 k1)
        => MinimumClearSpacingStep(new Var("\\phi", pair.LargerDiameter_mm, "mm") { Label = "larger bar diameter" },
                                   aggregateSize_mm, k1, pair.Layer, pair.Lap).Evaluate();

    /// <summary>Builds the minimum clear bar spacing check of EN 1992-1-1 clause 8.2(2) for one bar.</summary>
    public static MinimumBarSpacingResult BuildMinimumBarSpacing(
        double barDiameter_mm,
        double clearSpacingProvided_mm,
        double aggregateSize_mm,
        BarClearSpacingK1 k1,
        BarLayerRelation layer)
        => BuildBarClearSpacing(new Var("\\phi", barDiameter_mm, "mm") { Label = "bar diameter" },
                                aggregateSize_mm, k1, layer, BarLapRelation.NotLapped,
                                new Const(clearSpacingProvided_mm), ExprNote.None);

    /// <summary>Builds the minimum clear bar spacing check of EN 1992-1-1 clause 8.2(2) for a governing pair.</summary>
    public static MinimumBarSpacingResult BuildMinimumBarSpacing(
        BarSpacingEvaluator.GoverningBarPair governingPair, double aggregateSize_mm, BarClearSpacingK1 k1)
    {
        var phi = new Var("\\phi", governingPair.LargerDiameter_mm, "mm") { Label = "larger bar diameter" };
        return BuildBarClearSpacing(phi, aggregateSize_mm, k1, governingPair.Layer, governingPair.Lap,
                                    ClearSpacingFromPair(governingPair, phi),
                                    GoverningPairNote(governingPair));
    }

    private static MinimumBarSpacingResult BuildBarClearSpacing(
        Var phi, double aggregateSize_mm, BarClearSpacingK1 k1, BarLayerRelation layer, BarLapRelation lap,
        Expr clearSpacing, ExprNote pairNote)
    {
        var spacingMin = MinimumClearSpacingStep(phi, aggregateSize_mm, k1, layer, lap);
        var spacingProvided = Expr.Step(
                "s_prov,clear",
                clearSpacing,
                "Provided clear bar spacing",
                UnitConversion.Millimeters)
            .Noted(pairNote);
        // Only bar pairs use the measured-floor comparison with its 1e-6 mm tolerance; links and
        // legs use the plain ratio.
        return new MinimumBarSpacingResult(spacingMin.AsCalcValue<UnitsNet.Length>(),
                                           spacingProvided.AsCalcValue<UnitsNet.Length>(),
                                           RatioCheck.ForMeasuredFloor(spacingMin, spacingProvided, 1e-6),
                                           ClearSpacingPopulation.Bars);
    }

    /// <summary>
    /// Zero means the bars touch and counts as no overlap; only a negative clear spacing is an
    /// overlap.
    /// </summary>
    private static bool BarsOverlap(double clearSpacingProvided_mm) => clearSpacingProvided_mm < 0;

    /// <summary>The caveat for bars that overlap, or <c>null</c> where they do not.</summary>
    public static string? OverlapCaveat(double clearSpacingProvided_mm) => BarsOverlap(clearSpacingProvided_mm)
        ? FormattableString.Invariant($"Invalid geometry: the bars overlap by {-clearSpacingProvided_mm:F1} mm.")
        : null;

    /// <summary>The detail note for bars that overlap, or <c>null</c> where they do not.</summary>
    public static string? OverlapDetailNote(double clearSpacingProvided_mm) => BarsOverlap(clearSpacingProvided_mm)
        ? "EC2 8.2(2) sets a minimum clear gap between bars, which no arrangement can satisfy while they intersect. Move the bars apart or reduce their diameter."
        : null;

    /// <summary>
    /// The clear spacing of a governing bar pair, as a tree: the centre-to-centre distance less the bar
    /// diameter, or the mean of the two diameters where they differ.
    /// </summary>
    private static Expr ClearSpacingFromPair(BarSpacingEvaluator.GoverningBarPair pair, Var phi)
    {
        double deltaX = Math.Abs(pair.X2 - pair.X1);
        double deltaY = Math.Abs(pair.Y2 - pair.Y1);
        var deltaXVar = Expr.Var("Δ x", deltaX, "mm") with { Label = "horizontal offset between bars" };
        var deltaYVar = Expr.Var("Δ y", deltaY, "mm") with { Label = "vertical offset between bars" };
        // Where one offset is within 1e-9 mm of zero, the trace shows the other offset alone
        // instead of a square root. The value is the same and the report reads more plainly. Both
        // offsets are absolute, so the order of the two bars in the pair does not matter.
        Expr distance = deltaY <= AxisAlignedTolerance_mm ? deltaXVar
                        : deltaX <= AxisAlignedTolerance_mm ? deltaYVar
                        : Expr.Sqrt(deltaXVar.Squared() + deltaYVar.Squared());
        var distanceStep = Expr.Step(
            "s_cc",
            distance,
            "Bar centre-to-centre distance",
            UnitConversion.Millimeters);
        // Within 1e-6 mm the diameters count as equal, and the pair's larger diameter stands in.
        // Otherwise the mean of the two is taken off. For example, bars of 25 and 16 mm at 60 mm
        // centres give 60 − 20.5 = 39.5 mm clear.
        Expr diameterTerm = Math.Abs(pair.Phi1 - pair.Phi2) <= EqualDiameterTolerance_mm
            ? phi
            : (new Var("\\phi_1", pair.Phi1, "mm") { Label = "diameter of the first bar" }
               + new Var("\\phi_2", pair.Phi2, "mm") { Label = "diameter of the second bar" })
            / new Const(2.0);
        return distanceStep - diameterTerm;
    }

    /// <summary>The governing pair as a note: behind the step where the bars clear, on its surface where they overlap.</summary>
    private static ExprNote GoverningPairNote(BarSpacingEvaluator.GoverningBarPair pair)
    {
        string words = FormattableString.Invariant(
            $"bar at ({pair.X1:F1}, {pair.Y1:F1}) and bar at ({pair.X2:F1}, {pair.Y2:F1})");
        // The overlap is judged from the pair's own measured spacing, not from the rebuilt tree.
        return BarsOverlap(pair.ClearSpacing_mm)
            ? new ExprNote.Surface(FormattableString.Invariant($"Bars overlap by {-pair.ClearSpacing_mm:F1} mm: {words}"))
            : new ExprNote.BehindGlyph("Governing pair: " + words);
    }

    /// <summary>Builds the minimum clear spacing check between successive links, EN 1992-1-1 8.2(2).</summary>
    public static MinimumBarSpacingResult BuildMinimumSuccessiveLinkSpacing(
        double linkDiameter_mm, double linkSpacing_mm, double aggregateSize_mm, BarClearSpacingK1 k1)
    {
        var phi = new Var("\\phi", linkDiameter_mm, "mm") { Label = "link diameter" };
        var spacing = Expr.Var("s", linkSpacing_mm, "mm") with { Label = "link spacing" };
        // The clear gap between successive links is the spacing less one link diameter. For
        // example, s = 200 and φ = 10 give 190 mm.
        return BuildClearSpacing(phi, aggregateSize_mm, k1, spacing - phi,
                                 "Minimum clear spacing between successive links",
                                 "Provided clear spacing between successive links",
                                 ClearSpacingPopulation.Links);
    }

    /// <summary>Builds the minimum clear spacing check between stirrup legs, EN 1992-1-1 8.2(2).</summary>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="legCount"/> is less than two.</exception>
    public static MinimumBarSpacingResult BuildMinimumStirrupLegSpacing(
        double linkDiameter_mm, double legSpan_mm, int legCount, double aggregateSize_mm, BarClearSpacingK1 k1)
    {
        // The gap count is legCount − 1, so fewer than two legs would leave no gap and a zero
        // divisor.
        if (legCount < 2)
            throw new ArgumentOutOfRangeException(nameof(legCount), legCount,
                                                  "A single leg has no adjacent leg to be spaced from.");
        var phi = new Var("\\phi", linkDiameter_mm, "mm") { Label = "link diameter" };
        var span = Expr.Var("b_cage", legSpan_mm, "mm") with { Label = "span of the link legs" };
        var gaps = new Const(legCount - 1);
        // The clear gap is the span shared equally among the gaps, less one link diameter. For
        // example, a 300 mm span with 3 legs and φ = 10 gives 150 − 10 = 140 mm.
        return BuildClearSpacing(phi, aggregateSize_mm, k1, span / gaps - phi,
                                 "Minimum clear spacing between stirrup legs",
                                 "Provided clear spacing between stirrup legs",
                                 ClearSpacingPopulation.Legs);
    }

    private static MinimumBarSpacingResult BuildClearSpacing(
        Var phi, double aggregateSize_mm, BarClearSpacingK1 k1, Expr clearSpacing,
        string minimumDescription, string providedDescription, ClearSpacingPopulation population)
    {
        // Links and stirrup legs always take the within-layer k_1, and they never take the lap
        // floor.
        var spacingMin = MinimumClearSpacingStep(phi, aggregateSize_mm, k1, BarLayerRelation.Within, minimumDescription);
        var spacingProvided = Expr.Step("s_prov,clear", clearSpacing, providedDescription, UnitConversion.Millimeters);
        return new MinimumBarSpacingResult(spacingMin.AsCalcValue<UnitsNet.Length>(),
                                           spacingProvided.AsCalcValue<UnitsNet.Length>(),
                                           RatioCheck.For(spacingMin, spacingProvided),
                                           population);
    }

    /// <summary>
    /// The minimum clear spacing of EN 1992-1-1 clause 8.2(2) for a longitudinal bar, with the 2φ floor of
    /// 8.7.2(3) between adjacent laps.
    /// </summary>
    /// <returns>A step expression whose evaluation is the minimum spacing, in mm.</returns>
    private static StepExpr MinimumClearSpacingStep(
        Var phi,
        double aggregateSize_mm,
        BarClearSpacingK1 k1,
        BarLayerRelation layer,
        BarLapRelation lap)
    {
        // For adjacent laps, where k1·φ is below 2φ, the bar arm becomes 2φ and the k_1 factor
        // drops from the trace. For example, k1 = 1 and φ = 25 give a bar arm of 50 mm against
        // max(d_g + 5, 20).
        double k1Factor = layer.K1(k1);
        return lap switch
        {
            BarLapRelation.NotBothLapped => MinimumClearSpacingStep(phi,
                                                                    aggregateSize_mm,
                                                                    k1,
                                                                    layer,
                                                                    MinimumClearBarSpacing),
            // Where k1·φ falls below 2φ, the 2φ floor of 8.7.2(3) takes the bar arm's place.
            BarLapRelation.InAdjacentLaps => k1Factor < AdjacentLapsDiameterFactor
                ? MinimumClearSpacingStep(new Const(AdjacentLapsDiameterFactor) * phi,
                                          aggregateSize_mm,
                                          MinimumClearSpacingBetweenAdjacentLaps) with
                {
                    EurocodeRef = "EC2 8.2(2), 8.7.2(3)"
                }
                : MinimumClearSpacingStep(phi,
                                          aggregateSize_mm,
                                          k1,
                                          layer,
                                          MinimumClearSpacingBetweenAdjacentLaps) with
                {
                    EurocodeRef = "EC2 8.2(2), 8.7.2(3)"
                },
        };
    }

    private static StepExpr MinimumClearSpacingStep(
        Var phi,
        double aggregateSize_mm,
        BarClearSpacingK1 k1,
        BarLayerRelation layer,
        string description)
    {
        double k1Factor = layer.K1(k1);
        // A k_1 of exactly 1 is left out of the trace, so the bar arm shows as φ alone.
        Expr barArm = k1Factor == 1
            ? phi
            : (Expr.Var("k_1", k1Factor) with { Label = "clear spacing factor", Annotation = layer.K1Annotation })
            * phi;
        return MinimumClearSpacingStep(barArm, aggregateSize_mm, description);
    }

    private static StepExpr MinimumClearSpacingStep(Expr barArm, double aggregateSize_mm, string description)
    {
        var aggregate = Expr.Var("d_g", aggregateSize_mm, "mm") with { Label = "maximum aggregate size" };
        var plusFive = new Const(5.0);
        var floor = new Const(20.0);
        // s_min = max(k1·φ, d_g + 5, 20). For φ = 25 and d_g = 20 this is max(25, 25, 20) = 25 mm;
        // for φ = 16 and d_g = 20 the aggregate term governs at 25 mm.
        return Expr.Step("s_min", Expr.Max(barArm, Expr.Max(aggregate + plusFive, floor)), description,
                         UnitConversion.Millimeters) with
        {
            EurocodeRef = "EC2 8.2(2)"
        };
    }

    /// <summary>
    /// Builds the minimum clear tendon spacing check in one direction, optionally measured from a governing pair.
    /// </summary>
    /// <exception cref="ArgumentException">
    /// <paramref name="governingPair"/> disagrees with <paramref name="direction"/>,
    /// <paramref name="clearSpacingProvided_mm"/> or <paramref name="tendonDiameter_mm"/>.
    /// </exception>
    public static MinimumTendonSpacingResult BuildMinimumTendonSpacing(
        TendonSpacingEvaluator.TendonSpacingRule rule,
        TendonSpacingEvaluator.SpacingDirection direction,
        double tendonDiameter_mm,
        double clearSpacingProvided_mm,
        double aggregateSize_mm,
        TendonSpacingEvaluator.GoverningTendonPair? governingPair)
    {
        // The provided step is rebuilt from the pair's coordinates, but the overlap note reads
        // clearSpacingProvided_mm. The pair and the scalar arguments must therefore describe the
        // same measurement, to within 1e-6 mm, or the trace and its note could disagree. A null
        // pair skips all three checks.
        if (governingPair is { } pair)
        {
            if (pair.Direction != direction)
                throw new ArgumentException(
                    $"Governing pair answers to the {pair.Direction.Name} minimum, but {nameof(direction)} is {direction.Name}.",
                    nameof(governingPair));
            if (Math.Abs(pair.ClearSpacing_mm - clearSpacingProvided_mm) > PairAgreementTolerance_mm)
                throw new ArgumentException(
                    FormattableString.Invariant(
                        $"Governing pair measures {pair.ClearSpacing_mm:F3} mm clear, but {nameof(clearSpacingProvided_mm)} is {clearSpacingProvided_mm:F3} mm."),
                    nameof(governingPair));
            if (Math.Abs(pair.GoverningDiameter_mm - tendonDiameter_mm) > PairAgreementTolerance_mm)
                throw new ArgumentException(
                    FormattableString.Invariant(
                        $"Governing pair's larger tendon is Ø{pair.GoverningDiameter_mm:F3} mm, but {nameof(tendonDiameter_mm)} is {tendonDiameter_mm:F3} mm."),
                    nameof(governingPair));
        }
        var phi = new Var("\\phi", tendonDiameter_mm, "mm") { Label = "tendon diameter" };
        var aggregate = Expr.Var("d_g", aggregateSize_mm, "mm") with { Label = "maximum aggregate size" };
        var spacingMin = Expr.Step("s_min," + direction.Subscript, direction.MinimumSpacing(rule, phi, aggregate),
                                   "Minimum " + direction.Name + " clear tendon spacing",
                                   UnitConversion.Millimeters) with
        {
            EurocodeRef = rule.EurocodeRef
        };
        const string providedSymbol = "s_prov";
        // Without a pair the provided spacing is a bare constant, so the trace shows no geometry
        // behind it.
        Expr clearSpacing = governingPair is { } measured
            ? ClearSpacingFromPair(measured, phi)
            : new Const(clearSpacingProvided_mm);
        var spacingProvided = Expr.Step(providedSymbol, clearSpacing, "Provided clear tendon spacing",
                                        UnitConversion.Millimeters)
            .Noted(GoverningTendonPairNote(clearSpacingProvided_mm, governingPair));
        return new MinimumTendonSpacingResult(spacingMin.AsCalcValue<UnitsNet.Length>(),
                                              spacingProvided.AsCalcValue<UnitsNet.Length>(),
                                              RatioCheck.For(spacingMin, spacingProvided),
                                              direction);
    }

    /// <summary>
    /// The clear spacing of a governing tendon pair, as a tree: the straight offset where one offset is
    /// negligible, the diagonal otherwise, less the tendon diameter or the mean of the two.
    /// </summary>
    private static Expr ClearSpacingFromPair(TendonSpacingEvaluator.GoverningTendonPair pair, Var phi)
    {
        double deltaX = Math.Abs(pair.X2 - pair.X1);
        double deltaY = Math.Abs(pair.Y2 - pair.Y1);
        var deltaXVar = Expr.Var("Δ x", deltaX, "mm") with { Label = "horizontal offset between tendons" };
        var deltaYVar = Expr.Var("Δ y", deltaY, "mm") with { Label = "vertical offset between tendons" };
        // Tendons use a 0.05 mm threshold, the resolution of the F1 coordinates in the note. The
        // diagonal is drawn only when both offsets exceed it; otherwise the larger offset stands
        // alone. For Δx = 80 and Δy = 0.03 the trace shows 80 rather than √(6400.0009). This can
        // drop up to 0.05 mm from the other axis.
        Expr distance = Math.Min(deltaX, deltaY) > DisplayedZeroTolerance_mm
            ? Expr.Sqrt(deltaXVar.Squared() + deltaYVar.Squared())
            : deltaX >= deltaY ? deltaXVar : deltaYVar;
        Expr diameterTerm = Math.Abs(pair.Phi1 - pair.Phi2) <= EqualDiameterTolerance_mm
            ? phi
            : (new Var("\\phi_1", pair.Phi1, "mm") { Label = "diameter of the first tendon" }
               + new Var("\\phi_2", pair.Phi2, "mm") { Label = "diameter of the second tendon" })
            / new Const(2.0);
        return distance - diameterTerm;
    }

    /// <summary>The governing tendon pair as a note, or none where no pair was given.</summary>
    private static ExprNote GoverningTendonPairNote(
        double clearSpacingProvided_mm, TendonSpacingEvaluator.GoverningTendonPair? governingPair)
    {
        if (governingPair is not { } pair)
            return ExprNote.None;
        string words = FormattableString.Invariant(
            $"tendon at ({pair.X1:F1}, {pair.Y1:F1}) and tendon at ({pair.X2:F1}, {pair.Y2:F1})");
        // The overlap is judged from the scalar spacing, which the caller's checks hold equal to
        // the pair's own reading. A negative value puts the note on the step's surface; otherwise
        // the pair sits behind the glyph.
        return BarsOverlap(clearSpacingProvided_mm)
            ? new ExprNote.Surface(FormattableString.Invariant($"Tendons overlap by {-clearSpacingProvided_mm:F1} mm: {words}"))
            : new ExprNote.BehindGlyph("Governing pair: " + words);
    }

    /// <summary>
    /// The expression tree for the maximum bar spacing in slabs, EN 1992-1-1 9.3.1.1(3): the depth
    /// factor times the slab depth, capped.
    /// </summary>
    /// <param name="spacingProvided_mm">The bar spacing the section provides, in mm.</param>
    /// <param name="slabDepth_mm">The overall depth of the slab, in mm.</param>
    /// <param name="depthFactor">The factor on the slab depth.</param>
    /// <param name="cap_mm">The cap on the spacing, in mm.</param>
    public static SlabMaxBarSpacingResult BuildSlabMaxBarSpacing(
        double spacingProvided_mm, double slabDepth_mm, double depthFactor, double cap_mm)
    {
        var h = Expr.Var("h", slabDepth_mm, "mm") with { Label = "slab depth" };
        Expr depthSpacingLimit = new Const(depthFactor) * h;
        var capped = new Const(cap_mm, "mm");
        // With no lower bound, the clamp is simply the lesser of the depth limit and the cap. For
        // example, a factor of 3 on h = 150 gives 450, which the cap would hold at 400.
        var maxSpacing = Expr.Step("s_max,slabs", Expr.Clamp(depthSpacingLimit, null, capped),
                                   "Maximum bar spacing", UnitConversion.Millimeters) with
            {
                EurocodeRef = "EC2 9.3.1.1(3)"
            };
        var prov = Expr.Named(
            "s_prov",
            Expr.Var("s_prov", spacingProvided_mm, "mm") with { Label = "provided bar spacing" },
            UnitConversion.Millimeters);
        // This reads provided over maximum, so spacing wider than the limit gives a ratio above 1.
        return new SlabMaxBarSpacingResult(maxSpacing.AsCalcValue<UnitsNet.Length>(), prov.AsCalcValue<UnitsNet.Length>(),
                                           RatioCheck.For(prov, maxSpacing));
    }
}
