/*
 * Checks prestressing tendon stresses against EC2 limits at two stages, at jacking and just after
 * transfer, with the same steps in each method. Each method takes the magnitude of the stress as
 * the demand and computes a numeric cap as the smaller of two factored strengths. It also builds a
 * matching symbolic cap for the report, passes both to RatioCheck, and returns the demand, cap,
 * check and a LaTeX-style note in a TendonStressLimitResult.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

public static class EC2TendonStressLimitCalculator
{
    /// <summary>Check the jacking stress (EC2 5.10.2.1): σ_p0 ≤ min(k1·f_pk, k2·f_p0,1k), factors from the tendon's national annex.</summary>
    public static TendonStressLimitResult CheckJackingStress(
        Pressure sigma_p0,
        Pressure f_pk,
        Pressure f_p01k,
        PrestressStressLimitFactors factors,
        string? sigma_p0Source = null)
    {
        // Taking the absolute value lets the check accept either sign convention, so −1395 MPa is
        // checked as 1395 MPa.
        var demand = Pressure.FromMegapascals(Math.Abs(sigma_p0.Megapascals));
        var lim1   = factors.K1 * f_pk;     // k1 · f_pk
        var lim2   = factors.K2 * f_p01k;   // k2 · f_p0,1k
        // Worked example: k1 = 0.8 and f_pk = 1860 MPa give 1488 MPa, while k2 = 0.9 and f_p01k =
        // 1640 MPa give 1476 MPa. The cap is therefore 1476 MPa, so the proof stress governs.
        var capMpa = Math.Min(lim1.Megapascals, lim2.Megapascals);
        var cap    = Pressure.FromMegapascals(capMpa);

        var fpk = (Expr.Var("f_pk", f_pk, PressureUnit.Megapascal) with { Label = "tendon tensile strength" });
        var fp01 = (Expr.Var("f_p0,1k", f_p01k, PressureUnit.Megapascal) with { Label = "tendon 0.1 % proof stress" });
        var k1 = (Expr.Var("k_1", factors.K1) with { Label = "tensile strength factor" });
        var k2 = (Expr.Var("k_2", factors.K2) with { Label = "proof stress factor" });
        // Uses the absolute demand, so the reported σ_p0 matches the figure in the note;
        // Annotation is null unless a source text was passed.
        var demandVar = (Expr.Var("σ_p0", demand, PressureUnit.Megapascal) with { Label = "tendon stress at tensioning", Annotation = sigma_p0Source })!;
        // Rebuilds the same min as lim1/lim2 symbolically so the calculation shows the formula;
        // keep both in step when changing factors.
        var stepCap = Expr.Step("σ_p,max", Expr.Min(k1 * fpk, k2 * fp01),
                "Maximum stressing stress", UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 5.10.2.1" };

        var check = RatioCheck.For(demandVar, stepCap);
        // Formats the raw MPa values computed above rather than re-evaluating the expressions.
        var (demandFmt, capFmt) = check.NoteFigures(demand.Megapascals, capMpa);

        // The factors are printed with default double formatting, unlike the demand and cap
        // figures.
        var note = $"EC2 5.10.2.1: $\\sigma_{{p0}}$ = {demandFmt} MPa {check.ComparisonSign} " +
                   $"min({factors.K1}·$f_{{pk}}$, {factors.K2}·$f_{{p0,1k}}$) = {capFmt} MPa";

        return new TendonStressLimitResult(demand, cap, check, note);
    }

    /// <summary>Check the initial prestress immediately after transfer at a section (EC2 5.10.3): σ_pm0 ≤ min(k7·f_pk, k8·f_p0,1k), factors from the tendon's national annex.</summary>
    public static TendonStressLimitResult CheckInitialPrestress(
        Pressure sigma_pm0,
        Pressure f_pk,
        Pressure f_p01k,
        PrestressStressLimitFactors factors)
    {
        // Same sequence as CheckJackingStress, with k7/k8 in place of k1/k2 and no source
        // annotation on the demand.
        var demand = Pressure.FromMegapascals(Math.Abs(sigma_pm0.Megapascals));
        var lim1 = factors.K7 * f_pk;
        var lim2 = factors.K8 * f_p01k;
        // Worked example: k7 = 0.75 and f_pk = 1860 MPa give 1395 MPa, while k8 = 0.85 and f_p01k
        // = 1640 MPa give 1394 MPa, so the cap is 1394 MPa.
        var capMpa = Math.Min(lim1.Megapascals, lim2.Megapascals);
        var cap = Pressure.FromMegapascals(capMpa);

        var fpk = (Expr.Var("f_pk", f_pk, PressureUnit.Megapascal) with { Label = "tendon tensile strength" });
        var fp01 = (Expr.Var("f_p0,1k", f_p01k, PressureUnit.Megapascal) with { Label = "tendon 0.1 % proof stress" });
        var k7 = (Expr.Var("k_7", factors.K7) with { Label = "tensile strength factor" });
        var k8 = (Expr.Var("k_8", factors.K8) with { Label = "proof stress factor" });
        var demandVar = (Expr.Var("σ_pm0", demand, PressureUnit.Megapascal) with { Label = "prestress immediately after transfer" })!;
        var stepCap = Expr.Step("σ_pm0,max", Expr.Min(k7 * fpk, k8 * fp01),
                "Initial prestress limit", UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 5.10.3" };

        var check = RatioCheck.For(demandVar, stepCap);
        var (demandFmt, capFmt) = check.NoteFigures(demand.Megapascals, capMpa);

        var note = $"EC2 5.10.3: $\\sigma_{{pm0}}$ = {demandFmt} MPa {check.ComparisonSign} " +
                   $"min({factors.K7}·$f_{{pk}}$, {factors.K8}·$f_{{p0,1k}}$) = {capFmt} MPa";

        return new TendonStressLimitResult(demand, cap, check, note);
    }
}
