namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One application parameter of a combination equation, with its value.
/// </summary>
public sealed record ResolvedCombinationParameter
{
    /// <summary>
    /// LaTeX-style text, matched ordinally against the equation's formula.
    /// </summary>
    public required string Symbol { get; init; }

    /// <summary>
    /// Already formatted for display.
    /// </summary>
    public required string Value { get; init; }

    public required string Meaning { get; init; }
}
