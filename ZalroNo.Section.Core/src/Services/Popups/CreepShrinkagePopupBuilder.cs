/*
 * Turns creep-panel projection results into popup content. BuildReports evaluates the creep
 * coefficient and the shrinkage strain from one set of report inputs and returns them together
 * with the notional-size report. BuildEcEff and BuildNEff do the same for the effective moduli.
 * Each result is matched. A success becomes a Derivation rendered from the model's root
 * expression, and a failure becomes a NotComputable popup that carries the reason. Clause
 * references come from the creep-panel clauses of the inputs' code version, so every popup cites
 * that version.
 */
using System.Collections.Immutable;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Services.Popups;

public static class CreepShrinkagePopupBuilder
{
    public static (CalcPopup PhiCalc, CalcPopup EpsCalc, PopupContent H0Calc) BuildReports(CreepShrinkageReportInputs i)
    {
        // The clauses are read once, so the three popups returned here cite the same version.
        var clauses = i.Version.CreepPanelClauses;

        // Match needs both branches. A projection that cannot be evaluated still yields a popup
        // that states the reason, instead of no popup.
        var phiCalc = CreepPanelProjection.CreepCoefficient(i).Match<CalcPopup>(
            creep => Derived(creep.Expr, "Creep Coefficient", "\\varphi(t,t_0)",
                clauses.CreepCoefficient, clauses.CreepCoefficientResult),
            reason => NotComputable("Creep Coefficient", "\\varphi(t,t_0)",
                clauses.CreepCoefficient, reason));

        // Uses the same success and failure pattern as the creep coefficient, with the shrinkage
        // clause and result title.
        var epsCalc = CreepPanelProjection.ShrinkageStrain(i).Match<CalcPopup>(
            shrinkage => Derived(shrinkage.Expr, "Shrinkage Strain", "\\varepsilon_{\\mathrm{cs}}",
                clauses.ShrinkageStrain, clauses.ShrinkageStrainResult),
            reason => NotComputable("Shrinkage Strain", "\\varepsilon_{\\mathrm{cs}}",
                clauses.ShrinkageStrain, reason));

        // Passes the version's notional-size clause. GeometryPopupBuilder.BuildH0 instead always
        // uses the 2004 clause.
        var h0Calc = H0CalculationReport.Build(i.Geometry, i.Exposure, clauses.NotionalSize);

        return (phiCalc, epsCalc, h0Calc);
    }

    /// <summary>
    /// Drill-in for the effective elastic modulus.
    /// </summary>
    public static CalcPopup BuildEcEff(
        CreepPanelResult<EffectiveModuli> moduli, CreepPanelClauses clauses) =>
        moduli.Match<CalcPopup>(
            m => Derived(
                m.EcEff.Expr,
                "Effective Elastic Modulus",
                "E_{\\mathrm{c,eff}}",
                clauses.EffectiveModulus,
                "",
                CreepShrinkageCopy.EffectiveElasticModulusDescription(clauses.Deflection)),
            reason => NotComputable("Effective Elastic Modulus", "E_{\\mathrm{c,eff}}",
                clauses.EffectiveModulus, reason));

    /// <summary>
    /// Drill-in for the effective modular ratio.
    /// </summary>
    public static CalcPopup BuildNEff(
        CreepPanelResult<EffectiveModuli> moduli, CreepPanelClauses clauses) =>
        moduli.Match<CalcPopup>(
            m => Derived(
                m.AlphaEff.Expr,
                "Effective Modular Ratio",
                "\\alpha_{\\mathrm{eff}}",
                DesignCheckClause.Reference(clauses.Deflection),
                "Effective modular ratio",
                "On a reinforced section the quasi-permanent rows read the section on this ratio. The characteristic and frequent rows use the short-term ratio, taken on the secant modulus."),
            reason => NotComputable("Effective Modular Ratio", "\\alpha_{\\mathrm{eff}}",
                DesignCheckClause.Reference(clauses.Deflection), reason));

    /// <summary>
    /// Both creep-panel readouts share one shape: a derivation over the
    /// model's own root expression.
    /// </summary>
    private static CalcPopup Derived(Expr root, string title, string symbol,
        string reference, string resultTitle, string description = "")
    {
        // resultTitle and description are passed by name into PopupBuilder.BuildContent, and the
        // content is wrapped as a Derivation popup.
        return new CalcPopup.Derivation(
            PopupBuilder.BuildContent(root, title, symbol, reference,
                resultTitle: resultTitle, description: description));
    }

    /// <summary>
    /// The raw reason goes through CreepShrinkageCopy.NotComputableBecause before it is shown, so
    /// every failure popup words its reason the same way.
    /// </summary>
    private static CalcPopup NotComputable(string title, string symbol, string reference, string reason) =>
        new CalcPopup.NotComputable(title, symbol, reference,
            CreepShrinkageCopy.NotComputableBecause(reason));
}
