using System.Collections.Immutable;

using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// Shared fallback when a popup-builder input expression is not
/// <c>NamedExpr</c> — the builders take it declared as <c>Expr</c>, so any
/// other shape is a reachable case the builder turns into a message
/// instead of a fallthrough.
/// </summary>
public static class EmptyPopupContent
{
    /// <summary>
    /// The message fills the Calculation slot. Reference, inputs and steps are left empty, so
    /// nothing else renders.
    /// </summary>
    public static PopupContent WithMessage(string title, string symbol, string message) => new(
        Title: title,
        Symbol: symbol,
        Reference: "",
        Description: message,
        Inputs: ImmutableArray<InputParameter>.Empty,
        Steps: ImmutableArray<CalculationStep>.Empty);
}
