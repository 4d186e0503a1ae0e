using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

namespace ZalroNo.Section.DesignCodes.Common;

/// <summary>
///     A per-edition value table for design-code variables that are country-specific in their outcome, yet whose value is identified by the edition that
///     DIRECTS that country. Every country-specific outcome of such a variable is bound to the edition that prescribes it, so the lookup is DIRECTED by the
///     <see cref="IEurocode2NationalAnnex" />'s edition rather than by its country — two editions of the same country read different fields, exactly as two
///     countries reading one edition do. <see cref="General" /> is the no-national-document fallback, which is why it
///     alone is required.
/// </summary>
/// <remarks>
///     This is the FIELD-based counterpart to the per-edition partial method that binds a <em>method</em> to an edition: a variable whose value is a known set of
///     country-tabulated constants uses this table, whereas a variable whose value is an open-ended per-country algorithm uses a partial method.
/// </remarks>
public sealed record NationalAnnexEditionTable<T>
{
    /// <summary>The no-national-document fallback — the value used when no standard is opened. This is why it alone is required.</summary>
    public required T General { get; init; }

    /// <summary>The value of this variable under the Norwegian National Annex (NS-EN 1992-1-1:2004/NA:2025).</summary>
    public required T Norwegian { get; init; }

    /// <summary>The value of this variable under the Danish National Annex (DS/EN 1992-1-1 DK NA:2025).</summary>
    public required T Danish { get; init; }

    /// <summary>The value of this variable under the Finnish National Annex (SFS-EN 1992-1-1:2004 +AC:2008 + A1:2014 (en)).</summary>
    public required T Finnish { get; init; }

    /// <summary>The value of this variable under the Swedish National Annex, EKS 11 (Boverket).</summary>
    public required T SwedishEks11 { get; init; }

    /// <summary>The value of this variable under the Swedish National Annex, EKS 12 (Boverket).</summary>
    public required T SwedishEks12 { get; init; }

    /// <summary>The value of this variable under the Swedish National Annex, BFS 2024:6 (Boverket).</summary>
    public required T SwedishBfs2024_6 { get; init; }

    /// <summary>
    ///     Resolves the value for the given <see cref="IEurocode2NationalAnnex" /> — the country and edition it directs. The edition, not the country, selects
    ///     the field, and an unrecognised country-and-edition pair throws: a variable must answer for every platform-supported document, so a new
    ///     registered profile must add its field here.
    /// </summary>
    public T For(IEurocode2NationalAnnex nationalAnnex)
    {
        // Checks run in this order and the first match wins. If two profiles ever shared a country
        // and an edition, the later field would never be read.
        if (Is(nationalAnnex, NationalAnnexProfiles.General))
        {
            return General;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.Norwegian))
        {
            return Norwegian;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.Danish))
        {
            return Danish;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.Finnish))
        {
            return Finnish;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.SwedishEks11))
        {
            return SwedishEks11;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.SwedishEks12))
        {
            return SwedishEks12;
        }

        if (Is(nationalAnnex, NationalAnnexProfiles.SwedishBfs2024_6))
        {
            return SwedishBfs2024_6;
        }

        // Reaching here means no profile matched; there is never a silent fallback to General. A
        // null NaVersionCode is shown as "(no edition)" in the message.
        throw new ArgumentOutOfRangeException(nameof(nationalAnnex),
                                              nationalAnnex.CountryCode + " " + (nationalAnnex.NaVersionCode ?? "(no edition)"),
                                              "No registered National Annex profile has this country and edition; add its field to NationalAnnexEditionTable.");
    }

    /// <summary>
    /// Both the country and the edition must match, ignoring case, so editions of one country
    /// resolve to separate fields. A null edition equals only a null profile VersionCode, so an
    /// annex without an edition resolves only to a profile that also has none.
    /// </summary>
    private static bool Is(IEurocode2NationalAnnex nationalAnnex, NationalAnnexProfile edition) =>
        string.Equals(nationalAnnex.CountryCode, edition.CountryCode, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(nationalAnnex.NaVersionCode, edition.VersionCode, StringComparison.OrdinalIgnoreCase);
}
