/*
 * Builds the CIRIA C766 early-age and long-term cracking strains as named expression trees, so
 * each result carries its symbols, labels, clause references and per-mille display instead of a
 * bare number. The public methods assemble the restrained strain, the tensile strain capacity and
 * the crack-inducing strain. CrackInducingStrain combines a restrained-strain expression and a
 * capacity expression, such as the steps the other methods return. Stage1 is shared by the
 * early-age and long-term restrained strains, Thermal builds every α_c·T term, and
 * TensileStrainCapacity serves both the 3-day and 28-day capacities with only the coefficient and
 * wording changed. No state is held between calls.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Restraint;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// The restrained-strain and tensile-strain formulae of CIRIA C766, as calculation steps:
/// the restrained strain (Eqs. 3.1, 3.4), the tensile strain capacity (Eqs. 4.8, 4.9) and the
/// crack-inducing strain (Eq. 3.6).
/// </summary>
public static class CiriaRestrainedStrainExprs
{
    /// <summary>
    /// The C766 factor <c>K_c1</c> applied to the restrained strain.
    /// </summary>
    private const double K_c1 = 0.65;

    /// <summary>
    /// The C766 long-term factor <c>K_c2</c>.
    /// </summary>
    private const double K_c2 = 0.50;

    /// <summary>
    /// <c>ε_r</c> = <c>K_c1</c> · (<c>ε_T1</c> + <c>ε_ca,3</c>) · <c>R_1</c> — the first-stage
    /// restrained strain, C766 Eq. 3.1 (first stage).
    /// </summary>
    public static StepExpr RestrainedStrainEarlyAge(
        AggregateType aggregate,
        AggregateSand sand,
        double t1_degC,
        double epsCa3_magnitude,
        double r1) => Expr
            .Step(
                "ε_r",
                Stage1(aggregate, sand, t1_degC, epsCa3_magnitude, r1),
                "Restrained strain, early age (C766 Eq. 3.1, first stage)",
                UnitConversion.Dimensionless) with
            { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.1" };

    /// <summary>
    /// <c>ε_r</c> = <c>K_c1</c> · <c>ε_ΔT</c> · <c>R_1</c> — the restrained strain from internal
    /// restraint alone, C766 Eq. 3.4 with <c>R_1 = 0.42</c>. Per C766 §3.2.2 and §4.8.5 only the
    /// differential thermal strain applies.
    /// </summary>
    public static StepExpr RestrainedStrainInternal(
        AggregateType aggregate,
        AggregateSand sand,
        double deltaT_degC)
    {
        // α_c is looked up from the aggregate and sand pair, so the same ΔT gives a different
        // strain for different aggregates.
        var epsDeltaT = Thermal(
            symbol: "ε_ΔT",
            tSymbol: "ΔT",
            tLabel: "centre to surface temperature difference",
            alphaC_perK: new AggregateSelection(aggregate, sand).ThermalExpansion_perDegC,
            t_degC: deltaT_degC,
            description: "Differential thermal contraction (centre-to-surface temperature " +
                "differential ΔT)");
        // R_1 is fixed at 0.42 here rather than taken from the caller. Example: α_c = 10×10⁻⁶/K
        // and ΔT = 20 give ε_ΔT = 200×10⁻⁶, then 0.65 × 200×10⁻⁶ × 0.42 = 54.6×10⁻⁶, shown as
        // 0.0546‰.
        Expr expr = new Const(K_c1) *
                        epsDeltaT *
                        (Expr.Var("R_1", 0.42) with { Label = "internal restraint factor" });
        return Expr
            .Step(
                "ε_r",
                expr,
                "Restrained strain, internal restraint (C766 Eq. 3.4)",
                UnitConversion.Dimensionless) with
            {
                Display = RatioDisplay.PerMille,
                EurocodeRef = "C766 Eq. 3.4",
                Explanation = "$R_1=0.42$ and $K_{c1}=0.65$; only differential thermal strain applies (" +
                    "C766 §3.2.2, §4.8.5).",
            };
    }

    /// <summary>
    /// <c>ε_r</c> = <c>K_c1</c> · (<c>ε_T1</c> + <c>ε_ca,3</c>) · <c>R_1</c> +
    /// <c>K_c1</c> · (<c>ε_T2</c> + (<c>ε_ca,28</c> − <c>ε_ca,3</c>)) · <c>R_2</c> +
    /// ½ · <c>ε_cd</c> · <c>R_3</c> — the three-stage restrained strain, C766 Eq. 3.1.
    /// </summary>
    public static StepExpr RestrainedStrainLongTerm(
        AggregateType aggregate,
        AggregateSand sand,
        double t1_degC,
        double t2_degC,
        double epsCa3_magnitude,
        double epsCa28_magnitude,
        Expr epsCd,
        double r1,
        double r2,
        double r3)
    {
        // Each stage is wrapped as its own named step so the three terms show separately before
        // being summed. Stage 1 uses the same Stage1 expression as RestrainedStrainEarlyAge, so
        // the two agree for the same inputs.
        var epsR1 = ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
            symbol: "ε_r,1",
            inner: Stage1(aggregate, sand, t1_degC, epsCa3_magnitude, r1),
            description: "Restrained strain stage 1 (early thermal + autogenous, $R_1$)",
            conversion: UnitConversion.Dimensionless) with
        { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.1" };
        // Both autogenous values are passed as positive magnitudes, so the increment is their
        // difference. For example, 50×10⁻⁶ at 28 days less 30×10⁻⁶ at 3 days gives 20×10⁻⁶. A
        // 28-day value below the 3-day value makes this term negative and lowers ε_r,2.
        var deltaCa = (Expr.Var(
            (SymbolDef)"\\varepsilon_{\\mathrm{ca}}(28)",
            epsCa28_magnitude) with { Label = "autogenous shrinkage at 28 days" }) -
                      (Expr.Var(
                          (SymbolDef)"\\varepsilon_{\\mathrm{ca}}(3)",
                          epsCa3_magnitude) with { Label = "autogenous shrinkage at 3 days" });
        // Naming the difference Δε_ca lets stage 2 show it as a single term beside ε_T2.
        var deltaCaStep = ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
            "Δε_ca",
            deltaCa,
            description: "Autogenous shrinkage increment from 3 to 28 days",
            conversion: UnitConversion.Dimensionless) with
        { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.1" };
        // T2 goes through the same Thermal helper as T1, so it also carries the Table 4.6
        // reference and per-mille display, plus its own explanation text.
        var epsT2 = Thermal(
            symbol: "ε_T2",
            tSymbol: "T2",
            tLabel: "seasonal temperature drop",
            alphaC_perK: new AggregateSelection(aggregate, sand).ThermalExpansion_perDegC,
            t_degC: t2_degC,
            description: "Long-term thermal contraction (seasonal temperature range $T_2$)",
            explanation:
                        "$T_2$ is the seasonal difference between the member and restraining element (" +
                        "C766 §4.7.3).");

        // K_c1 and the caller's r2 multiply the sum of seasonal thermal strain and autogenous
        // increment, not each term separately.
        var epsR2Expr = new Const(K_c1) *
            (epsT2 + deltaCaStep) *
            (Expr.Var("R_2", r2) with { Label = "stage 2 restraint factor" });
        var epsR2 = ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
            symbol: "ε_r,2",
            inner: epsR2Expr,
            description: "Restrained strain stage 2 " + "(seasonal thermal + autogenous increment, $R_2$)",
            conversion: UnitConversion.Dimensionless) with
        { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.1" };

        // Drying shrinkage is a caller-built expression, so its own derivation shows through. It
        // is scaled by a plain 0.5 with no K_c1. Example: ε_cd = 300×10⁻⁶ and r3 = 0.5 give 0.5 ×
        // 300×10⁻⁶ × 0.5 = 75×10⁻⁶.
        var epsR3Expr = new Const(0.5) * epsCd * (Expr.Var("R_3", r3) with { Label = "stage 3 restraint factor" });
        var epsR3 = ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
            symbol: "ε_r,3",
            inner: epsR3Expr,
            description: "Restrained strain stage 3 (drying shrinkage, $R_3$; $K_{c2}$ = 0.50 applies here only)",
            conversion: UnitConversion.Dimensionless) with
        {
            Display = RatioDisplay.PerMille,
            EurocodeRef = "C766 Eq. 3.1",
            Explanation = "Restraining element taken as dimensionally stable (C766 §4.7.3).",
        };

        // The total is the plain sum of the three named stages. Stage values of 75, 20 and 75
        // ×10⁻⁶ give ε_r = 170×10⁻⁶, or 0.17‰.
        return
            ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
                "ε_r",
                epsR1 + epsR2 + epsR3,
                "Restrained strain, long term (C766 Eq. 3.1, three-stage sum)",
                UnitConversion.Dimensionless) with
            { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.1" };
    }

    /// <summary>
    /// <c>ε_ct,u</c> = 1.54 · <c>f_ct,r</c>(3) / (<c>k_E</c> · <c>E_c,m</c>(3)) — C766 Eq. 4.8,
    /// the tensile strain capacity at early age. <c>k_E</c> is the aggregate stiffness
    /// coefficient (Table 4.14).
    /// </summary>
    public static StepExpr TensileStrainCapacityEarlyAge(
        AggregateType aggregate,
        double fctm3_MPa,
        double EcmEn3_MPa) =>
        TensileStrainCapacity(
            aggregate,
            fctm3_MPa,
            EcmEn3_MPa,
            coefficient: 1.54,
            eurocodeRef: "C766 Eq. 4.8",
            description:
            "Tensile strain capacity $\\varepsilon_{ctu} = 1.54 f_{ct,r}(3)/E_{cm}(3)$",
            coefficientExplanation:
            "$1.54$ gives the early-age sustained-load factor $0.7/K_{c1}=1.08$.");

    /// <summary>
    /// <c>ε_ct,u</c> = 2.0 · <c>f_ct,r</c>(28) / (<c>k_E</c> · <c>E_c,m</c>(28)) — C766 Eq. 4.9,
    /// the tensile strain capacity in the long term.
    /// </summary>
    public static StepExpr TensileStrainCapacityLongTerm(
        AggregateType aggregate,
        double fctm28_MPa,
        double EcmEn28_MPa) =>
        TensileStrainCapacity(
            aggregate,
            fctm28_MPa,
            EcmEn28_MPa,
            coefficient: 2.0,
            eurocodeRef: "C766 Eq. 4.9",
            description:
            "Tensile strain capacity $\\varepsilon_{ctu} = 2.0 f_{ct,r}(28)/E_{cm}(28)$",
            coefficientExplanation:
            "$2.0$ gives the long-term sustained-load factor $0.7/K_{c2}=1.40$.");

    /// <summary>
    /// <c>ε_cr</c> = <c>ε_r</c> − 0.5 · <c>ε_ctu</c> — C766 Eq. 3.6, the crack-inducing strain.
    /// </summary>
    public static StepExpr CrackInducingStrain(Expr epsR, Expr epsCtu) =>
        ZalroNo.Section.DomainObjects.Expressions.Expr.Step(
            "ε_cr",
            epsR - new Const(0.5) * epsCtu,
            "Crack-inducing strain (C766 Eq. 3.6)",
            UnitConversion.Dimensionless) with
        { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Eq. 3.6" };

    /// <summary>
    /// Returns a bare expression rather than a step, so each caller picks its own symbol:
    /// RestrainedStrainEarlyAge names it ε_r, RestrainedStrainLongTerm names it ε_r,1. Example: α_c
    /// = 10×10⁻⁶/K, T1 = 20, ε_ca(3) = 30×10⁻⁶ and r1 = 0.5 give 0.65 × 230×10⁻⁶ × 0.5 =
    /// 74.75×10⁻⁶.
    /// </summary>
    private static ZalroNo.Section.DomainObjects.Expressions.Expr Stage1(
        AggregateType aggregate,
        AggregateSand sand,
        double t1_degC,
        double epsCa3_magnitude,
        double r1)
    {
        var epsT1 = Thermal(
            symbol: "ε_T1",
            tSymbol: "T1",
            tLabel: "early-age temperature drop",
            alphaC_perK: new AggregateSelection(aggregate, sand).ThermalExpansion_perDegC,
            t_degC: t1_degC,
            description: "Early-age thermal contraction " + "(hydration peak-to-ambient drop $T_" + "1$)");
        // This LaTeX symbol and label match the 3-day term in the long-term increment, so both
        // display as the same quantity.
        var epsCa3 = Expr.Var(
            (SymbolDef)"\\varepsilon_{\\mathrm{ca}}(3)",
            epsCa3_magnitude) with { Label = "autogenous shrinkage at 3 days" };
        return new Const(K_c1) * (epsT1 + epsCa3) * (Expr.Var("R_1", r1) with { Label = "stage 1 restraint factor" });
    }

    /// <summary>
    /// Every thermal strain here passes through this helper, so all of them carry the Table 4.6
    /// reference. The explanation stays null unless a caller supplies one.
    /// </summary>
    private static StepExpr Thermal(
        [NaturalNotation] string symbol,
        [NaturalNotation] string tSymbol,
        string tLabel,
        double alphaC_perK,
        double t_degC,
        string description,
        string? explanation = null)
    {
        Var alphaC = Expr.Var("α_c", alphaC_perK, "1/K") with
        {
            Label = "concrete thermal expansion coefficient",
        };
        // The temperature is given in °C but carries the unit K. For a temperature change, one
        // degree Celsius equals one kelvin, so α_c in 1/K times it is dimensionless.
        var t = Expr.Var(tSymbol, t_degC, "K") with { Label = tLabel };
        return Expr
            .Step(symbol, alphaC * t, description, UnitConversion.Dimensionless) with
            { Display = RatioDisplay.PerMille, EurocodeRef = "C766 Table 4.6", Explanation = explanation };
    }

    /// <summary>
    /// Shared by Eqs. 4.8 and 4.9, which differ only in coefficient, reference and wording. The
    /// strength and modulus passed in must therefore be for the matching age, 3 or 28 days, as the
    /// two public callers supply.
    /// </summary>
    private static StepExpr TensileStrainCapacity(
        AggregateType aggregate,
        double fctm_MPa,
        double EcmEn_MPa,
        double coefficient,
        string eurocodeRef,
        string description,
        string coefficientExplanation)
    {
        // f_ct,r is taken as 0.7·f_ctm, which the description ties to EC2's 5% fractile tensile
        // strength. Example: f_ctm = 3.0 MPa gives f_ct,r = 2.1 MPa.
        var fctr = Expr
            .Step(
                "f_ct,r",
                new Const(0.7) * MaterialExprs.FctmLeaf(fctm_MPa),
                description: "Cracking tensile strength " + "$f_{ct,r} = 0.7 f_{ctm}$ " + "($f_{ctk,0.05}$, EC2 Table 3.1)",
                conversion: UnitConversion.Megapascals) with
        { EurocodeRef = "C766 Eq. 3.12" };
        // The sand is fixed to sand from the same rock for this lookup, so only the aggregate type
        // changes k_E here.
        double kE = new AggregateSelection(aggregate, AggregateSand.SandFromSameRock).StiffnessCoefficient;
        // The supplied modulus is labelled as the quartzite-aggregate value, and k_E scales it to
        // the chosen aggregate.
        var es = Expr
            .Step(
                "E_cm",
                (Expr.Var("k_E", kE) with { Label = "aggregate stiffness coefficient" }) *
                (Expr.Var("E_cm,q", EcmEn_MPa, "MPa") with { Label = "elastic modulus for quartzite aggregate" }),
                "Elastic modulus with the Table 4.14 aggregate stiffness coefficient " +
                "(BS EN 1992-1-1 assumes quartz)",
                conversion: UnitConversion.Megapascals) with
        { EurocodeRef = "C766 Table 4.14" };

        // Both f_ct,r and E_cm are in MPa, so the ratio is dimensionless. Example: coefficient
        // 1.54, f_ct,r = 2.1 MPa, k_E = 1.0 and E_cm = 30000 MPa give 1.54 × 2.1 / 30000 ≈
        // 107.8×10⁻⁶, about 0.108‰.
        return
            Expr.Step(
                "ε_ctu",
                new Const(coefficient) * fctr / es,
                description,
                UnitConversion.Dimensionless) with
            { Display = RatioDisplay.PerMille, EurocodeRef = eurocodeRef, Explanation = coefficientExplanation };
    }
}
