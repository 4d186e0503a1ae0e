/*
 * Turns concrete property expressions into popup content. The five simple properties share Build,
 * which gives no popup when the expression is a named constant and otherwise gives one step that
 * cites the source alongside the expression's derivation. BuildFcd instead lays out the full
 * derivation steps and takes its reference and closing sentence from the Eurocode 2 version.
 */
using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.UI.Models;
using CalculationStep = ZalroNo.UI.Models.CalculationStep;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Builds the popups for a concrete material's strength and stiffness properties.
/// </summary>
internal static class ConcretePopupBuilder
{
    /// <summary>
    /// Each simple property passes its title and LaTeX symbol to Build; citedIn becomes both the
    /// popup's reference and the step's "From" text, and convertedFrom, when non-empty, becomes the
    /// description.
    /// </summary>
    public static PopupContent BuildFcm(Expr expr, string? citedIn, string? convertedFrom = null)
        => Build(ConcreteMaterialCopy.MeanCompressiveStrengthTitle, "f_{\\mathrm{cm}}", expr, citedIn, convertedFrom);

    public static PopupContent BuildFctm(Expr expr, string? citedIn, string? convertedFrom = null)
        => Build("Mean Tensile Strength", "f_{\\mathrm{ctm}}", expr, citedIn, convertedFrom);

    public static PopupContent BuildFctk(Expr expr, string? citedIn, string? convertedFrom = null)
        => Build(ConcreteMaterialCopy.CharacteristicTensileStrengthTitle, "f_{\\mathrm{ctk,0.05}}", expr, citedIn, convertedFrom);

    public static PopupContent BuildEcm(Expr expr, string? citedIn, string? convertedFrom = null)
        => Build("Secant Modulus of Elasticity", "E_{\\mathrm{cm}}", expr, citedIn, convertedFrom);

    public static PopupContent BuildEcu3(Expr expr, string? citedIn, string? convertedFrom = null)
        => Build("Ultimate Compressive Strain", "\\varepsilon_{\\mathrm{cu3}}", expr, citedIn, convertedFrom);

    /// <summary>
    /// The popup for the design compressive strength, shown as the steps of its derivation with the
    /// version's conclusion as the final step.
    /// </summary>
    /// <param name="expr">Design compressive strength expression</param>
    /// <param name="version">Eurocode 2 version, which supplies the popup's reference and conclusion</param>
    public static PopupContent BuildFcd(Expr expr, IEurocode2Version version)
    {
        var (reference, conclusion) = version.FcdPopupReference;

        var derivationSteps = PopupBuilder.DerivationSteps(expr).ToImmutableArray();
        var finalStep = new CalculationStep(conclusion, expr.ToDerivation(), null);
        // The last derivation step is replaced first and the first step is flagged after, so for
        // steps [a, b, c] the result is [a flagged, b, conclusion], while for a single step [a]
        // the conclusion overwrites it and then gets the flag. At least one derivation step is
        // needed, since an empty list gives index -1 here.
        var steps = derivationSteps.SetItem(derivationSteps.Length - 1, finalStep);
        steps = steps.SetItem(0, steps[0] with { IsFirstSection = true });

        return new(
            Title: "Design Compressive Strength",
            Symbol: "f_{\\mathrm{cd}}",
            Reference: reference,
            Description: "",
            Inputs: [],
            Steps: steps);
    }

    private static PopupContent? Build(
         string title,
         string symbol,
         Expr expr,
         string? citedIn,
         string? convertedFrom = null)
    {
        // A named constant gets no popup.
        bool publishedStrength = expr is NamedExpr { Inner: Const };

        // The description is set only when convertedFrom has at least one character; null and
        // empty both leave it blank.
        return publishedStrength
            ? null
            : new(title, symbol, citedIn, convertedFrom is { Length: > 0 }
                ? ConcreteMaterialCopy.DerivedFrom(convertedFrom)
                : "",
                [],
                [new CalculationStep(ConcreteMaterialCopy.LookedUpStep(citedIn), expr.ToDerivation(), null, IsFirstSection: true)]);
    }
}
