using System.Collections.Concurrent;

namespace ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// Formats clause citations for inline display, documents and reference columns.
/// Bare clauses are read as Eurocode 2 clauses; citations that already name their own
/// standard (the Norwegian annex, CIRIA C766, the fib Model Code) are kept as quoted.
/// </summary>
public static class ClauseCitation
{
    public const string Eurocode2 = "EN 1992-1-1";
    public const string CiriaC766 = "CIRIA C766";
    /// <summary>
    /// The trailing space means "fib Model Code" only counts as a standard when text follows it
    /// after a space.
    /// </summary>
    private const string FibModelCode = "fib Model Code ";
    private const string NorwegianAnnexDesignation = "NS-EN ";

    /// <summary>
    /// Only bare clauses are cached, keyed by ordinal comparison. The cache grows by one entry per
    /// distinct clause and can be shared across threads.
    /// </summary>
    private static readonly ConcurrentDictionary<string, string> References = new(StringComparer.Ordinal);

    /// <summary>A bare clause becomes <c>EC2 §6.2.3(3)</c>; a citation naming its own
    /// standard is returned unchanged.</summary>
    public static string Full(string clause)
    {
        // Null, empty and whitespace-only clauses all yield an empty string.
        if (CitesNothing(clause)) return "";
        // Standard detection is an ordinal, case-sensitive prefix test, so "en 1992-1-1" is
        // treated as a bare clause.
        return NamesItsOwnStandard(clause) ? clause : $"EC2 §{clause}";
    }

    /// <summary>The short form: a Norwegian annex citation is cut back to its final
    /// component (<c>NS-EN 1992-1-1, Table 7.2N (B)</c> → <c>Table 7.2N (B)</c>);
    /// a bare clause becomes <c>§6.2.3(3)</c>.</summary>
    public static string Short(string clause)
    {
        if (CitesNothing(clause)) return "";
        // This must run before NamesItsOwnStandard. Annex citations also match there and would
        // otherwise come back whole.
        var annex = NorwegianAnnexTableOf(clause);
        if (annex != null) return annex;
        return NamesItsOwnStandard(clause) ? clause : $"§{clause}";
    }

    /// <summary>
    /// Like Short, except that a bare clause takes the full designation, for example "EN 1992-1-1
    /// §6.2.3(3)".
    /// </summary>
    public static string Document(string clause)
    {
        if (CitesNothing(clause)) return "";
        var annex = NorwegianAnnexTableOf(clause);
        if (annex != null) return annex;
        return NamesItsOwnStandard(clause) ? clause : $"{Eurocode2} §{clause}";
    }

    /// <summary>The text for a References column: <c>EC2 6.2.3(3)</c> for a bare clause,
    /// other standards unprefixed. The string is cached per clause.</summary>
    public static string Reference(string clause)
    {
        if (CitesNothing(clause)) return "";
        return NamesItsOwnStandard(clause) ? clause : References.GetOrAdd(clause, static c => $"EC2 {c}");
    }

    private static bool CitesNothing(string clause) => string.IsNullOrWhiteSpace(clause);

    /// <summary><c>NS-EN 1992-1-1, Table 7.2N (B)</c> → <c>Table 7.2N (B)</c>: the part
    /// after the last comma; null when the clause is not a Norwegian annex citation.</summary>
    private static string? NorwegianAnnexTableOf(string clause)
    {
        if (!clause.StartsWith(NorwegianAnnexDesignation, StringComparison.Ordinal)) return null;
        var comma = clause.LastIndexOf(", ", StringComparison.Ordinal);
        // The split is on comma-space only. A citation without one is returned whole.
        return comma >= 0 ? clause[(comma + 2)..] : clause;
    }

    /// <summary>Citations already naming a standard of their own — <c>EN ...</c>,
    /// the Norwegian annex, <c>CIRIA C766</c> and the fib Model Code — are used as quoted;
    /// only a bare Eurocode clause takes a prefix.</summary>
    private static bool NamesItsOwnStandard(string clause) =>
        clause.StartsWith("EN ", StringComparison.Ordinal)
        || clause.StartsWith(NorwegianAnnexDesignation, StringComparison.Ordinal)
        || clause.StartsWith(CiriaC766, StringComparison.Ordinal)
        || clause.StartsWith(FibModelCode, StringComparison.Ordinal);
}
