namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The most overloaded failing per-node limit state, across every converged layout attempt the iterative
/// geometry search tried; <see langword="null" /> when it resolved, or when the first converged attempt
/// itself passes every enabled check.
/// </summary>
public sealed record HeaviestLayoutFailure
{
    /// <summary>Human-readable name of the check that failed.</summary>
    public required string BindingCheckName { get; init; }

    /// <summary>That failing check's utilization (&gt; 1.0).</summary>
    public required double Utilization { get; init; }
}
