using System.Collections.Immutable;

namespace ZalroNo.UI.Models;

/// <summary>
/// Content model for a help popup. Holds a title, symbol, reference and
/// description, followed by the input parameters and the calculation steps.
/// </summary>
public sealed record PopupContent(
    string                          Title,
    string                          Symbol,
    string                          Reference,
    string                          Description,
    ImmutableArray<InputParameter>  Inputs,
    ImmutableArray<CalculationStep> Steps)
{
    /// <summary>
    /// Content with empty texts and no inputs or steps.
    /// </summary>
    public static PopupContent Empty { get; } = new(
        "",
        "",
        "",
        "",
        ImmutableArray<InputParameter>.Empty,
        ImmutableArray<CalculationStep>.Empty);

    /// <summary>
    /// Convenience factory for a simple value popup: Title, Reference and a
    /// single formula step, with optional symbol, description and step heading.
    /// </summary>
    public static PopupContent Simple(
        string title,
        string reference,
        string formula,
        string description = "",
        string stepHeading = "",
        string titleSymbol = "")
    {
        // IsFirstSection is passed by name: CalculationStep's third parameter is Annotation.
        CalculationStep formulaStep = new(stepHeading, formula, IsFirstSection: true);
        // Symbol comes from titleSymbol, so a caller who omits it gets an empty symbol rather than
        // the title.
        return new PopupContent(
            title,
            titleSymbol,
            reference,
            description,
            ImmutableArray<InputParameter>.Empty,
            [formulaStep]);
    }

    /// <summary>
    /// Factory for a steps-only popup (no top-level inputs).
    /// </summary>
    public static PopupContent WithSteps(
        string title,
        string reference,
        IEnumerable<CalculationStep> steps,
        string titleSymbol = "",
        string   description = "") =>
        new(
            title,
            titleSymbol,
            reference,
            description,
            ImmutableArray<InputParameter>.Empty,
            [.. steps]);
}
