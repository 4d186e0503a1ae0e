/*
 * Gives out one shared national annex object per supported profile, each built once from its data
 * profile, and lets callers pick one by country code. NationalAnnex exposes the instances through
 * accessor methods. NationalAnnexFactory maps a country code, plus an optional edition code for
 * Sweden, onto those accessors, so both routes return the very same object.
 */
using System;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public static class NationalAnnex
{
    /// <summary>
    /// Each instance is built once, when the class is first used. Every accessor returns its field,
    /// so repeated calls and factory lookups give the same instance.
    /// </summary>
    static readonly DataDrivenNationalAnnex GeneralInstance = new(NationalAnnexProfiles.General);
    static readonly DataDrivenNationalAnnex NorwegianInstance = new(NationalAnnexProfiles.Norwegian);
    static readonly DataDrivenNationalAnnex DanishInstance = new(NationalAnnexProfiles.Danish);
    static readonly DataDrivenNationalAnnex FinnishInstance = new(NationalAnnexProfiles.Finnish);
    static readonly DataDrivenNationalAnnex SwedishEks11Instance = new(NationalAnnexProfiles.SwedishEks11);
    static readonly DataDrivenNationalAnnex SwedishEks12Instance = new(NationalAnnexProfiles.SwedishEks12);
    static readonly DataDrivenNationalAnnex SwedishBfs2024_6Instance = new(NationalAnnexProfiles.SwedishBfs2024_6);

    /// <summary>Generic EN 1992-1-1 values, used for the country codes "eu" and "en".</summary>
    public static IEurocode2NationalAnnex General() => GeneralInstance;

    /// <summary>Norway's national annex.</summary>
    public static IEurocode2NationalAnnex Norwegian() => NorwegianInstance;

    /// <summary>Denmark's national annex.</summary>
    public static IEurocode2NationalAnnex Danish() => DanishInstance;

    /// <summary>Finland's national annex.</summary>
    public static IEurocode2NationalAnnex Finnish() => FinnishInstance;

    /// <summary>Sweden's national annex (EKS 11).</summary>
    public static IEurocode2NationalAnnex SwedishEks11() => SwedishEks11Instance;
    /// <summary>Sweden's national annex (EKS 12).</summary>
    public static IEurocode2NationalAnnex SwedishEks12() => SwedishEks12Instance;
    /// <summary>Sweden's national annex (BFS 2024:6).</summary>
    public static IEurocode2NationalAnnex SwedishBfs2024_6() => SwedishBfs2024_6Instance;

    /// <summary>Alias for Sweden's EKS 11 edition.</summary>
    public static IEurocode2NationalAnnex Swedish() => SwedishEks11Instance;
}

public static class NationalAnnexFactory
{
    /// <summary>
    /// The code is lower-cased with the invariant culture, so "NO" and "no" match alike, and it
    /// must not be null. versionCode is read only for "se" and is ignored for other countries. An
    /// unknown code throws ArgumentOutOfRangeException with the code attached.
    /// </summary>
    public static IEurocode2NationalAnnex Create(string countryCode, string versionCode = null) =>
        countryCode.ToLowerInvariant() switch
        {
            "se" => CreateSwedish(versionCode),
            "no" => NationalAnnex.Norwegian(),
            "dk" => NationalAnnex.Danish(),
            "fi" => NationalAnnex.Finnish(),
            "eu" or "en" => NationalAnnex.General(),
            _ => throw new ArgumentOutOfRangeException(nameof(countryCode), countryCode,
                    "No National Annex has this country code.")
        };

    /// <summary>
    /// A null edition selects BFS 2024:6, whereas NationalAnnex.Swedish() returns EKS 11, so the
    /// two defaults differ. For example, Create("SE") gives BFS 2024:6, Create("se", "EKS12") gives
    /// EKS 12, and an empty string is not null and throws.
    /// </summary>
    private static IEurocode2NationalAnnex CreateSwedish(string versionCode) =>
        versionCode?.ToLowerInvariant() switch
        {
            "eks11" => NationalAnnex.SwedishEks11(),
            "eks12" => NationalAnnex.SwedishEks12(),
            "bfs2024_6" => NationalAnnex.SwedishBfs2024_6(),
            null => NationalAnnex.SwedishBfs2024_6(),
            _ => throw new ArgumentOutOfRangeException(nameof(versionCode), versionCode,
                    "No Swedish National Annex edition has this code.")
        };
}
