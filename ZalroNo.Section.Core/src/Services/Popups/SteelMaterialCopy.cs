/*
 * Builds the popups that derive the design values of reinforcing steel. fyd and εyd are rebuilt
 * here from the grade's characteristic yield strength and gammaS through MaterialExprs, while fscd
 * arrives already computed, together with its clause. Every popup's steps come from
 * PopupBuilder.DerivationSteps and pass through FirstSectionOpened. SteelMaterialCopy supplies the
 * titles and wording.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.NumericExtensions;
using ZalroNo.UI.Models;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Holds the titles and the compressive-strength description that SteelPopupBuilder puts in its
/// popups.
/// </summary>
public static class SteelMaterialCopy
{
    public const string DesignYieldStrengthTitle = "Design Yield Strength";
    public const string DesignCompressiveStrengthTitle = "Design Compressive Strength";
    public const string YieldStrainTitle = "Yield Strain";

    /// <summary>
    /// Example: ("G", "C") gives "G reinforcement in compression. C halves the strength of a
    /// cold-worked bar; EC2 does not."
    /// </summary>
    public static string DesignCompressiveStrengthDescription(string gradeName, string clause) =>
        $"{gradeName} reinforcement in compression. {clause} halves the strength of a cold-worked bar; EC2 does not.";
}

internal static class SteelPopupBuilder
{
    public static PopupContent BuildFyd(ReinforcementGrade grade, double gammaS)
    {
        // Fyk_MPa is a plain number in MPa and is converted to a pressure before the expression is
        // built.
        var fyd = MaterialExprs.Fyd(grade.Fyk_MPa.Megapascals(), gammaS);
        return new PopupContent(
            SteelMaterialCopy.DesignYieldStrengthTitle,
            "f_{\\mathrm{yd}}",
            ClauseCitation.Full("3.2.7(2)"),
            "",
            [],
            FirstSectionOpened(PopupBuilder.DerivationSteps(fyd.Expr)));
    }

    /// <summary>
    /// Unlike BuildFyd and BuildEpsY, this takes both the clause and the computed fscd from the
    /// caller, and the description quotes that same clause.
    /// </summary>
    public static PopupContent BuildFscd(ReinforcementGrade grade, ReinforcementCompressiveStrength fsck, CalcValue<UnitsNet.Pressure> fscd, string clause) =>
        new(
            SteelMaterialCopy.DesignCompressiveStrengthTitle,
            "f_{\\mathrm{scd}}",
            clause,
            SteelMaterialCopy.DesignCompressiveStrengthDescription(grade.Name, clause),
            [],
            FirstSectionOpened(PopupBuilder.DerivationSteps(fscd.Expr)));

    /// <summary>
    /// Rebuilds fyd the same way as BuildFyd, so the strain's derivation carries the whole chain.
    /// The grade must have an elastic modulus, because Es_GPa!.Value throws when it is null.
    /// </summary>
    public static CalcExpr YieldStrain(ReinforcementGrade grade, double gammaS)
    {
        var fyd = MaterialExprs.Fyd(grade.Fyk_MPa.Megapascals(), gammaS);
        return MaterialExprs.Eyd(fyd, grade.Es_GPa!.Value.Gigapascals());
    }

    public static PopupContent BuildEpsY(ReinforcementGrade grade, double gammaS)
    {
        return new PopupContent(
            SteelMaterialCopy.YieldStrainTitle,
            "\\varepsilon_{\\mathrm{yd}}",
            ClauseCitation.Full("3.2.7"),
            "",
            [],
            FirstSectionOpened(PopupBuilder.DerivationSteps(YieldStrain(grade, gammaS).Expr)));
    }

    private static System.Collections.Immutable.ImmutableArray<CalculationStep> FirstSectionOpened(
        IEnumerable<CalculationStep> walked)
    {
        // Materialises the walked steps so the first one can be replaced; SetItem returns a new
        // array with only that step changed. The walk must yield at least one step, otherwise
        // steps[0] throws.
        var steps = System.Collections.Immutable.ImmutableArray.ToImmutableArray(walked);
        return steps.SetItem(0, steps[0] with { IsFirstSection = true });
    }
}
