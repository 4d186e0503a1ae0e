/*
 * Builds the popups that explain shear and torsion values. Each builder either passes a value's
 * expression to PopupBuilder.BuildContent with fixed titles, symbols and references, or returns an
 * EmptyPopupContent with a message when the value cannot be shown. Stirrup values come from
 * ShearPropertyData.Stirrups, where null means stirrups are not enabled.
 */
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// The stirrup data carried with the shear properties; absent when stirrups are not enabled.
/// </summary>
internal sealed record ShearStirrupData(StepExpr AswPerS, StepExpr AswMinPerS, string CageDescription);

/// <summary>
/// Each method returns a complete PopupContent and keeps no state between calls.
/// </summary>
internal static class ShearReinforcementPopupBuilder
{
    public static PopupContent BuildTRdmax(TorsionCapacityOutcome torsion)
    {
        // Only two outcome kinds are handled. Any other TorsionCapacityOutcome subtype ends in a
        // SwitchExpressionException rather than an empty popup.
        return torsion switch
        {
            TorsionCapacityOutcome.Stated stated => PopupBuilder.BuildContent(
                stated.Capacity.T_Rdmax.Expr,
                title: "Maximum Torsional Resistance",
                symbol: "T_{\\mathrm{Rd,max}}",
                reference: stated.Capacity.Crushing.PopupClause,
                resultTitle: "Maximum Torsional Resistance",
                inputsTitle: "Inputs",
                description: "",
                verification: null),
            TorsionCapacityOutcome.AxialStressNotBelowFcd axial => EmptyPopupContent.WithMessage(
                "Maximum Torsional Resistance",
                "T_{\\mathrm{Rd,max}}",
                TorsionCheckCopy.AxialStressNotBelowFcd(axial)),
            _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(torsion)
        };
    }

    public static PopupContent BuildAswPerS(ShearPropertyData d)
    {
        var stirrups = d.Stirrups;
        // With stirrups switched off, the popup names the value and asks the user to enable them
        // instead of showing a derivation.
        if (stirrups is null)
        {
            return EmptyPopupContent.WithMessage("Stirrup Area per Unit Length", "\\frac{A_{\\mathrm{sw}}}{s}",
                "Stirrups not enabled. Enable them for this calculation.");
        }
        // The reference is the fixed text "Geometry", and the description is the cage description
        // carried with the stirrup data.
        return PopupBuilder.BuildContent(
            stirrups.AswPerS,
            title: "Stirrup Area per Unit Length", 
            symbol: "\\frac{A_{\\mathrm{sw}}}{s}", 
            reference: "Geometry", 
            resultTitle: "Stirrup Area per Unit Length", 
            inputsTitle: "Inputs",
            description: stirrups.CageDescription,
            verification: null);
    }

    /// <summary>
    /// The description follows the expression's type. A StepExpr web width gets the wording about
    /// duct reduction, and any other expression gets the plain wording.
    /// </summary>
    public static PopupContent BuildWebWidth(ShearPropertyData d) => PopupBuilder.BuildContent(
        d.Shear.B_w, title: "Web Width", symbol: "b_{\\mathrm{w}}",
        reference: "EC2 §6.2.2(1)", resultTitle: "Web Width", inputsTitle: "Inputs",
        description: d.Shear.B_w is StepExpr
            ? "Narrowest width of the section, reduced for the prestressing ducts crossing it."
            : "Narrowest width of the section.",
        verification: null);

    public static PopupContent BuildAswMinPerS(ShearPropertyData d)
    {
        var stirrups = d.Stirrups;
        if (stirrups is null)
        {
            return EmptyPopupContent.WithMessage("Minimum Stirrup Reinforcement", "\\frac{A_{\\mathrm{sw,min}}}{s}",
                "Stirrups not enabled. Enable them for this calculation.");
        }
        // The reference is taken from the expression's own Eurocode reference, falling back to an
        // empty string when it has none.
        return PopupBuilder.BuildContent(
            stirrups.AswMinPerS, title: "Minimum Stirrup Reinforcement", 
            symbol: "\\frac{A_{\\mathrm{sw,min}}}{s}",
            reference: stirrups.AswMinPerS.EurocodeRef ?? "", 
            resultTitle: "Minimum Stirrup Reinforcement", inputsTitle: "Inputs",
            description: "",
            verification: null);
    }
}
