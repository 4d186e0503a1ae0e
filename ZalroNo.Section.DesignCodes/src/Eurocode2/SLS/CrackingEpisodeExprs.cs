using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Shared leaf exprs of the design-episode walk (<see cref="CrackingExpressionBuilder"/>):
/// the episode's effective tensile strength f_ct,eff,SLS — at the episode age or as the
/// long-term value — and the C766 cracking tensile strength f_ct,r.
/// </summary>
internal static class CrackingEpisodeExprs
{
    /// <summary>
    /// f_ct,eff,SLS per EN 1992-3 Eq.(7.8) — the full mean tensile strength at episode
    /// age, not its η-reduced form.
    /// </summary>
    internal static Expr FctEffAtAge(double fctm28_MPa, double sCement, double t_days) =>
        Expr
            .Step(
                "f_ct,eff",
                FctmAtAgeComposition(fctm28_MPa, sCement, t_days),
                "Mean tensile strength at the episode age (full $f_{ctm}(t)$,"
                    + " no sustained-load reduction)",
                conversion: UnitConversion.Megapascals)
            // Per-row inline citation — the βtc leaf inside the composition
            // carries EC2 3.1.2(8); leaves surface via DependencyLeaves.
            with
            {
                // The citation sits on the step row, while the composition's leaves keep their own
                // clauses. At t = 28 days EC2 (3.2) gives βtc = 1, so this step then equals the
                // given fctm28; at earlier ages βtc < 1 lowers it, which in turn lowers the
                // denominator of the crack check.
                EurocodeRef = "EC2 7.3.2(2)",
            };

    /// <summary>
    /// The concrete-at-age <c>f_ctm(t)</c> composition per EC2 (3.1)/(3.2) — the one
    /// shared construction: <c>f_ctm = βtc·f_ctm,28</c>, with <c>βtc</c> composed from
    /// the cement coefficient <c>s</c> and the age <c>t</c>.
    /// </summary>
    private static Expr FctmAtAgeComposition(double fctm28_MPa, double sCement, double t_days) =>
        ConcreteAtAge.ByAge(sCement, t_days).Fctm(fctm28_MPa).Expr;

    /// <summary>f_ct,eff,SLS long-term value — a plain <c>f_ct,eff</c> leaf at the
    /// given mean tensile strength.</summary>
    internal static Expr FctEffLongTerm(double fctm28_MPa) =>
        Expr.Var("f_ct,eff", fctm28_MPa, "MPa") with
        {
            Label = "effective tensile strength",
        };

    /// <summary>
    /// f_ct,r from C766 Eq.(3.12) — full <c>f_ctm(t)</c> per the shared at-age
    /// composition, × 0.7.
    /// </summary>
    internal static Expr CiriaFctREffAtAge(double fctm28_MPa, double sCement, double t_days) =>
        CiriaFctREff(FctmAtAgeComposition(fctm28_MPa, sCement, t_days));

    /// <summary>f_ct,r long-term value — 0.7·fctm, built from the shared
    /// <see cref="MaterialExprs.FctmLeaf"/>: C766 Eq.(3.12)
    /// <c>f_ct,r=f_ctk,0.05</c> with <c>f_ctk,0.05=0.7·fctm</c>.</summary>
    internal static Expr CiriaFctREffLongTerm(double fctm28_MPa) =>
        CiriaFctREff(MaterialExprs.FctmLeaf(fctm28_MPa));

    /// <summary>C766 Eq.(3.12) f_ct,r = 0.7·fctm over the shared composition/leaf.</summary>
    private static Expr CiriaFctREff(Expr fctm) =>
        Expr.Step(
            "f_ct,eff",
            new Const(0.7, null) * fctm,
            "C766 cracking tensile strength $f_{ct,r} = f_{ctk,0.05}$",
            conversion: UnitConversion.Megapascals)
        // Explicit inline citation rather than relying on
        // EurocodeRefResolver's structural Const*fctm match.
        with
        {
            // The step keeps the name f_ct,eff even though it holds f_ct,r, so the EN 1992-3 and
            // C766 paths fill the same denominator slot of the crack check. For example, fctm =
            // 2.9 MPa gives 0.7 · 2.9 = 2.03 MPa.
            EurocodeRef = "C766 Eq. 3.12",
            Annotation =
                "$f_{ctk,0.05}$ gives 70\u202F% of the EN 1992-3 end-restraint width"
                + " (C766 §3.3.2.2).",
        };
}
