namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The provenance each reinforcement axis carries for its input row: the clause reference above the limit, below the top of the range.
/// </summary>
/// <remarks>
/// Null on both axes is what a custom grade carries: the code's limits describe IS 1786's own steel and say nothing about a grade the designer declared.
/// </remarks>
public readonly record struct ReinforcementAxisNotes(string? Bars, string? Stirrups)
{
    /// <summary>
    /// Default leaves both axes null, which is the shape a custom grade carries, so no clause is
    /// shown.
    /// </summary>
    public static ReinforcementAxisNotes None { get; } = default;
}
