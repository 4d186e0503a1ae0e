namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// The note on a stale set, by cause — what the engineer is told to blame.
/// </summary>
public static class ProposalSetStalenessCopy
{
    /// <summary>The section, or its loads, changed.</summary>
    public const string TheDesignChanged =
        "The section or its loads changed since this run. Run again to refresh the proposals.";

    /// <summary>The brief, and only the brief.</summary>
    public const string TheBriefChanged =
        "You changed the brief after this run. Run design again to update the list.";

    /// <summary>The rates — what the ranking is ranked against.</summary>
    public const string TheRatesChanged =
        "You changed the rates after this run. Run design again to re-rank with them.";

    /// <summary>The note for a run, by which input changed.</summary>
    public static string Note(StaleInput changed) =>
        changed.Match(
            design: () => TheDesignChanged,
            brief: () => TheBriefChanged,
            rates: () => TheRatesChanged);
}
