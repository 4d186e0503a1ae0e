using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The identity of one equation wherever it is resolved: the <see cref="CombinationEquationSet"/> it is
/// published by together with its <see cref="EquationInSet.Named"/>, which supplies the navigation label and
/// the report citation. Identity is value identity of the pair.
/// </summary>
public sealed record ResolvedEquation
{
    /// <summary>Gets the <see cref="CombinationEquationSet"/> the resolved equation is published by.</summary>
    public required CombinationEquationSet PublishedBy { get; init; }

    /// <summary>Gets the <see cref="EquationInSet.Named"/> the applicable set names the equation with.</summary>
    public required EquationInSet.Named Equation { get; init; }

    /// <summary>
    /// Gets the short name the designer first sees in the equation's report block and its navigation item, a
    /// phrase such as <c>flexural normal-stress check</c>.
    /// </summary>
    public string ShortName => Equation.ShortName;

    /// <summary>
    /// Gets the bare §6.10 label, such as <c>(6.10b)</c>.
    /// </summary>
    public string Citation => Equation.Citation;

    /// <summary>
    /// Gets the non-label parenthetical the navigation item and report heading append to disambiguate an
    /// equation that two sets number with the same label, <c>fundamental</c> in <c>(6.10) (fundamental)</c>.
    /// </summary>
    public string Disambiguator => Equation.Disambiguator;

    /// <summary>Gets the full citation the designer reads after the report block, the label plus any disambiguator.</summary>
    public string QualifiedCitation =>
        Disambiguator is null ? Citation : Citation + " (" + Disambiguator + ")";

    /// <summary>Gets the short description of the equation.</summary>
    public string Description => Equation.Description;

    /// <summary>
    /// Gets the symbolic formula under its <c>E_d</c> heading, in the report's unitless symbolic style.
    /// </summary>
    public string Formula => "E_{\\mathrm{d}} = " + Equation.Formula;
}
