using System.Collections.Immutable;

namespace ZalroNo.UI.Models;

/// <summary>
/// Structured content for the help popup, including calculations and steps.
/// </summary>
public sealed record PopupContent(
    string Title,
    string Symbol,
    string Reference,
    string Description,
    ImmutableArray<InputParameter> Inputs,
    ImmutableArray<CalculationStep> Steps)
{
    /// <summary>
    /// Uses empty arrays, not default ImmutableArray, so consumers can enumerate without checking
    /// IsDefault.
    /// </summary>
    public static PopupContent Empty { get; } = new(
        "", "", "", "",
        ImmutableArray<InputParameter>.Empty,
        ImmutableArray<CalculationStep>.Empty);
}
