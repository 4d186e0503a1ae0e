using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// A national annex display + API code pair, with optional version dimension.
/// When Versions is set, the API code refers to a specific edition of the annex
/// (e.g. se + bfs2024_6). When Versions is null, the annex is version-less.
/// </summary>
public record NationalAnnexOption(
    string CountryCode,
    string CountryName,
    string StandardReference,
    string ShortReference,
    bool IsComingSoon = false,
    IReadOnlyList<NationalAnnexVersionOption>? Versions = null,
    string? EditionsNote = null)
{
    /// <summary>
    /// A single-edition list counts as not multiple, as do null and empty lists.
    /// </summary>
    public bool HasMultipleVersions => Versions is { Count: > 1 };
    /// <summary>
    /// The first entry flagged IsDefault wins. If none is flagged, the first entry is used. The
    /// result is null when Versions is null or empty.
    /// </summary>
    public NationalAnnexVersionOption? DefaultVersion =>
        Versions?.FirstOrDefault(v => v.IsDefault) ?? Versions?.FirstOrDefault();

    /// <summary>
    /// Returns the reference to show in report headers for a given
    /// version code. E.g. "eks12" → "EKS 12".
    /// If Versions is null, the country-wide StandardReference is used.
    /// If version code is null, falls back to DefaultVersion.
    /// </summary>
    public string ReferenceIn(string? versionCode)
    {
        // The version code is ignored for version-less annexes.
        if (Versions is null) return StandardReference;
        // Version codes match case-insensitively. An unknown code or two matching entries makes
        // Single throw. With a null code and an empty Versions list, DefaultVersion is null and
        // the dereference throws.
        return versionCode is null
            ? DefaultVersion!.DisplayName
            : Versions.Single(v => string.Equals(v.VersionCode, versionCode, StringComparison.OrdinalIgnoreCase)).DisplayName;
    }
}

/// <summary>An Eurocode 2 version (2004 or 2023) with its ComingSoon flag.</summary>
public record EurocodeVersionOption(string Name, string VersionCode, string StandardReference, bool IsComingSoon);

/// <summary>
/// A safety class — its code identifier (e.g. "SK3") plus its γ_d display
/// string and factor.
/// </summary>
public record SafetyClassOption(string Code, string DisplayName, double Factor)
{
    /// <summary>
    /// Each DisplayName repeats its Factor as text, so both must be changed together.
    /// </summary>
    public static readonly IReadOnlyList<SafetyClassOption> SwedishSafetyClasses =
    [
        new("SK3", "SK 3 (γ_d = 1.00)", 1.00),
        new("SK2", "SK 2 (γ_d = 0.91)", 0.91),
        new("SK1", "SK 1 (γ_d = 0.83)", 0.83)
    ];
}

/// <summary>
/// Static data: available design-code options, versions, and their country pairing.
/// </summary>
public static class DesignCodeOptions
{
    /// <summary>
    /// VersionCode values within one annex must stay unique, ignoring case, or ReferenceIn throws
    /// for that code. The Sweden entry relies on bfs2024_6 being flagged as default.
    /// </summary>
    public static readonly IReadOnlyList<NationalAnnexOption> NationalAnnexes =
    [
        new(
            CountryCode: "se",
            CountryName: "Sweden",
            StandardReference: "BFS 2024:6 / SIS NA 2025",
            ShortReference: "BFS 2024:6 / SIS NA 2025",
            Versions:
            [
                new NationalAnnexVersionOption("bfs2024_6", "BFS 2024:6 / SIS NA 2025", "BFS 2024:6", IsDefault: true),
                new NationalAnnexVersionOption("eks12", "EKS 12", "BFS 2022:4"),
                new NationalAnnexVersionOption("eks11", "EKS 11", "BFS 2019:1")
            ],
            EditionsNote: "BFS 2024:6 replaces EKS 11 and EKS 12 from 1 July 2025; they may be used only under the transitional provisions in BFS 2024:14."),
        new(
            CountryCode: "no",
            CountryName: "Norway",
            StandardReference: "NS-EN 1992-1-1 NA:2024",
            ShortReference: "NS-EN NA:2024"),
        new(
            CountryCode: "eu",
            CountryName: "General",
            StandardReference: "EN 1992-1-1 (Recommended values)",
            ShortReference: "EN Recommended"),
        new(
            CountryCode: "dk",
            CountryName: "Denmark",
            StandardReference: "DS/EN 1992-1-1 DK NA:2024",
            ShortReference: "DK NA:2024",
            IsComingSoon: true),
        new(
            CountryCode: "fi",
            CountryName: "Finland",
            StandardReference: "SFS-EN 1992-1-1 + NA",
            ShortReference: "SFS-EN + NA",
            IsComingSoon: true)
    ];

    public static readonly IReadOnlyList<EurocodeVersionOption> EurocodeVersions =
    [
        new("Eurocode 2 (2004)", "2004", "EN 1992-1-1:2004", IsComingSoon: false),
        new("Eurocode 2 (2023)", "2023", "EN 1992-1-1:2023", IsComingSoon: true)
    ];
}
