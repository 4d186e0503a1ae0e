/*
 * Checks concrete compression at prestress transfer against a coefficient times the concrete
 * strength at the transfer age. The demand comes from a StressReading as an expression evaluated
 * to MPa. The transfer-age strength comes from ConcreteAtAge.After, built from the transfer basis,
 * grade, cement coefficient and age. The allowance choice selects the standard coefficient or the
 * pretensioned k_6 coefficient, and that one value drives both the numeric limit and the symbolic
 * step given to RatioCheck. Sentences on the comparison, the cracked state, any raised limit and
 * the strength source are joined into a single note.
 */
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Materials.Prestress;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The EC2 check of the concrete stress at prestress transfer (EC2 5.10.2.2(5)): the compression
/// at <c>t = t<sub>0</sub></c> is limited to a coefficient times <c>f<sub>ck</sub>(t<sub>0</sub>)</c>,
/// raised to <c>k<sub>6</sub> · f<sub>ck</sub>(t<sub>0</sub>)</c> in pretensioned members where the
/// increase is declared. The state (cracked vs uncracked) is reported in the note.
/// </summary>
public static class EC2TransferConcreteStressCalculator
{
    public static TransferConcreteStressResult CheckTransferCompression(
        StressReading stress,
        bool isCracked,
        ConcreteGrade grade,
        TransferBasis transfer,
        double cementCoefficient_s,
        PrestressStressLimitFactors factors,
        TransferCompressionAllowance allowance,
        string? statedStrengthSource = null)
    {
        // One demand expression serves as both the numeric demand and the check's demand, so the
        // reported and computed values cannot drift apart.
        var demandExpr = stress.Demand("σ_c", "concrete compressive stress");
        var demand = Pressure.FromMegapascals(demandExpr.Evaluate());

        var atTransfer = ConcreteAtAge.After(
            transfer, grade, cementCoefficient_s, transfer.AgeAtTransfer_days, statedStrengthSource);

        var fck = atTransfer.Fck(grade);
        var fckT = Pressure.FromMegapascals(fck.Expr.Evaluate());

        // A stated release strength takes precedence over the age warning. A stated strength above
        // the grade gives the note that f_ck(t) equals f_ck. The under-3-days warning appears only
        // when no strength is stated, for example at 2 days. Otherwise the note is null and adds
        // no sentence.
        string? strengthNote = atTransfer.StrengthIsStated
            ? atTransfer.StatedStrengthIsAboveTheGrade
                ? "The release strength stated at transfer is above $f_{ck}$, so $f_{ck}(t)$ = $f_{ck}$."
                : "$f_{ck}(t)$ is the release strength stated at transfer."
            : atTransfer.Age_days < 3.0
                ? "Concrete age at transfer is below 3 days: $f_{ck}(t)$ from the $\\beta_{cc}$ formula (EC2 3.1.2(6)) is approximate; confirm the strength at release by test."
                : null;

        // The switch has no default arm, so an enum value outside the two listed throws at
        // runtime.
        var (allowanceCoefficient, pretensionedCoefficientExpr) = allowance switch
        {
            TransferCompressionAllowance.Standard => (factors.TransferConcreteCompressionCoefficient, (Expr?)null),
            TransferCompressionAllowance.PretensionedIncreaseAsserted => (
                factors.TransferConcretePretensionedCoefficient,
                Expr.Var("k_6", factors.TransferConcretePretensionedCoefficient) with
                {
                    Label = "pretensioned transfer stress factor"
                })
        };

        // Worked example: coefficient 0.6 and f_ck(t) = 30 MPa give an allowed stress of 18 MPa,
        // and k_6 = 0.7 gives 21 MPa.
        var allowed = allowanceCoefficient * fckT;

        // The pretensioned case multiplies by the named k_6 variable so the report shows the
        // symbol, while the standard case uses the bare number.
        var allowanceExpr = pretensionedCoefficientExpr is not null
            ? pretensionedCoefficientExpr * fck.Expr
            : allowanceCoefficient * fck.Expr;
        var sigmaCAllow = Expr.Step("σ_c,allow", allowanceExpr,
                "Allowable compressive stress at transfer", UnitConversion.Megapascals)
            with
            { EurocodeRef = "EC2 5.10.2.2(5)" };

        var check = RatioCheck.For(demandExpr, sigmaCAllow);

        var (demandFmt, capFmt) = check.NoteFigures(demand.Megapascals, allowed.Megapascals, 2);
        var state = isCracked ? "cracked" : "uncracked";
        // The note shows the number for the standard limit and the symbol k_6 for the raised
        // limit. The following sentence then states k_6's value and the standard coefficient it
        // replaces.
        var coefficientSymbol = pretensionedCoefficientExpr is null ? $"{allowanceCoefficient}" : "$k_6$";
        var noteParts = new List<string>
        {
            $"EC2 5.10.2.2(5): $\\sigma_c$ = {demandFmt} MPa {check.ComparisonSign} " +
            $"{coefficientSymbol}·$f_{{ck}}(t)$ = {capFmt} MPa (transfer section is {state})."
        };
        if (pretensionedCoefficientExpr is not null)
            noteParts.Add($"Raised pretensioned limit $k_6$ = {allowanceCoefficient} " +
                          $"instead of {factors.TransferConcreteCompressionCoefficient}, on your declaration " +
                          "that tests or experience show longitudinal cracking is prevented at transfer.");
        if (strengthNote is not null)
            noteParts.Add(strengthNote);

        // The note parts are joined with single spaces, and the original stress reading is
        // returned with the result.
        return new TransferConcreteStressResult(demand, allowed, isCracked, check, string.Join(" ", noteParts),
            stress);
    }
}
