namespace ZalroNo.Section.DomainObjects;

/// <summary>
/// The country codes of the national annexes the program knows, in canonical (lower-case) form.
/// </summary>
public static class NationalAnnexCodes
{
    public const string EU = "eu";
    public const string SE = "se";
    public const string NO = "no";
    public const string DK = "dk";
    public const string FI = "fi";

    /// <summary>
    /// The canonical form of <paramref name="countryCode"/>: lower case, with "en" read as the general
    /// annex "eu". Throws <see cref="ArgumentOutOfRangeException"/> for a code no annex has.
    /// </summary>
    public static string Canonical(string countryCode) =>
        countryCode.Trim().ToLowerInvariant() switch
        {
            EU or "en" => EU,
            SE => SE,
            NO => NO,
            DK => DK,
            FI => FI,
            _ => throw Unknown(countryCode),
        };

    /// <summary>The error for a country code that no national annex has.</summary>
    public static ArgumentOutOfRangeException Unknown(string countryCode) =>
        new(nameof(countryCode), countryCode, "No National Annex has this country code.");
}
