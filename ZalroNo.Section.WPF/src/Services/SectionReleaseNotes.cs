using Microsoft.Extensions.Configuration;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// The Section wiring for the "What's New?" dialog: which product's notes to fetch and where
/// they are hosted.
/// </summary>
public static class SectionReleaseNotes
{
    /// <summary>
    /// One shared instance is created on first use, and every caller receives that same instance.
    /// </summary>
    public static ReleaseNotesOptions Options { get; } = new()
    {
        BlobBaseUrl = "https://releases.example/section/releases",
        ProductName = "Section"
    };

    /// <summary>Configuration key of the release notes' address; unset, <see cref="Options"/>' own.</summary>
    public const string BaseUrlKey = "Update:ReleaseNotesUrl";

    /// <summary><see cref="Options"/> at the address the configuration names, if it names one.</summary>
    public static ReleaseNotesOptions From(IConfiguration configuration) =>
        configuration[BaseUrlKey] is { } address ? Options with { BlobBaseUrl = address } : Options;
}
