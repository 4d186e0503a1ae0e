/*
 * Checks decompression by turning the stress at the governing fibre into a utilisation against
 * f_ctm. The two public methods differ only in how they build the stress expression: one uses a
 * single value, the other a staged sum. Both attach the same fibre-based annotation and
 * explanation. They then pass to one private Check, which works out the number, the symbolic
 * formula and the verdict text.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// Decompression check of a prestressed concrete element: the stress the governing combination leaves at
/// the critical fibre, measured against $f_{ctm}$.
/// </summary>
public static class EC2DecompressionCalculator
{
    /// <summary>
    /// Decompression at the governing load case's stress at its critical fibre.
    /// </summary>
    public static DecompressionResult CheckDecompression(Pressure criticalConcreteStress, Pressure f_ctm,
        DecompressionRequirement requirement, string checkedUnder, string governingCaseName,
        DecompressionFibre criticalFibre)
        => Check(
            Expr.Var("σ_c,crit", criticalConcreteStress, PressureUnit.Megapascal) with
            {
                Label = "stress at the critical fibre",
                Annotation = DecompressionCopy.CriticalStressRead(criticalFibre, requirement),
                Explanation = DecompressionCopy.CriticalStressReadAt(criticalFibre, requirement)
            },
            criticalConcreteStress, f_ctm, requirement, checkedUnder, governingCaseName);

    /// <summary>
    /// Decompression at the same fibre, the critical stress built as a <see cref="StagedStressExpr.Sum"/>
    /// across the loading conditions.
    /// </summary>
    public static DecompressionResult CheckStagedDecompression(StagedStress criticalConcreteStress,
        Pressure f_ctm, DecompressionRequirement requirement, string checkedUnder, string governingCaseName,
        DecompressionFibre criticalFibre)
        => Check(
            StagedStressExpr.Sum("σ_c,crit", criticalConcreteStress, 1.0,
                    "Stress under the loads in both loading conditions and the differential shrinkage") with
                {
                    Annotation = DecompressionCopy.CriticalStressRead(criticalFibre, requirement),
                    Explanation = DecompressionCopy.CriticalStressReadAt(criticalFibre, requirement)
                },
            criticalConcreteStress.Total, f_ctm, requirement, checkedUnder, governingCaseName);

    /// <summary>
    /// sigmaVar is used only for display. criticalConcreteStress drives the numeric ratio and the
    /// verdict; the staged caller passes its Total here.
    /// </summary>
    private static DecompressionResult Check(Expr sigmaVar, Pressure criticalConcreteStress, Pressure f_ctm,
        DecompressionRequirement requirement, string checkedUnder, string governingCaseName)
    {
        // A stress of zero or below sets the flag, so a fibre at exactly zero stress counts as
        // tension present.
        var tensionPresent = criticalConcreteStress.Megapascals <= 0;
        // For example, σ = −1.5 MPa with f_ctm = 3 MPa gives max(0, 1 − 0.5) = 0.5. Any σ at or
        // below −f_ctm is clamped to 0.
        var numeric = Math.Max(0.0, 1.0 + criticalConcreteStress.Megapascals / f_ctm.Megapascals);
        // f_ctm is wrapped as the material's leaf expression so the formula shows it under its
        // usual symbol.
        var fctm = MaterialExprs.FctmLeaf(f_ctm.Megapascals);
        // This is the same max(0, 1 + σ/f_ctm) built symbolically, so the report shows how the
        // numeric value above was reached.
        var utilisation = (Expr.Max((Expr)0.0, (Expr)1.0 + sigmaVar / fctm))
            .Utilization();
        // The verdict text is built from the raw stress and the tension flag, not from the
        // utilisation.
        var verdict = DecompressionCopy.Verdict(requirement, checkedUnder, governingCaseName,
            criticalConcreteStress, tensionPresent);

        // The result keeps both the symbolic utilisation and the numeric one, together with the
        // depth that the requirement sets.
        return new DecompressionResult(criticalConcreteStress, f_ctm, requirement.Depth, utilisation, numeric,
            tensionPresent, verdict);
    }
}
