namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// A successful (non-throwing) result of a chord-propagation query, in
/// one of two shapes:
/// <list type="bullet">
///   <item><see cref="Checked"/> — the query ran through; carries the
///         chord result.</item>
///   <item><see cref="Unresolved"/> — the query could not run end-to-end.
///         Carries a human-readable reason so callers can skip the sample
///         with a log line rather than a silent absence.</item>
/// </list>
/// </summary>
public abstract record StrainPlaneChordOutcome
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Checked and Unresolved are
    /// the only possible outcomes.
    /// </summary>
    private StrainPlaneChordOutcome() { }

    public sealed record Checked(StrainPlaneChordResult Result) : StrainPlaneChordOutcome;

    /// <summary>
    /// Reason is meant for a log line when the sample is skipped.
    /// </summary>
    public sealed record Unresolved(string Reason) : StrainPlaneChordOutcome;
}
