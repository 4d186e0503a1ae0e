using System.Text.Json.Serialization;

namespace ZalroNo.Update;

/// <summary>
/// Model for the releases.json index file.
/// </summary>
public class ReleaseIndex
{
    /// <summary>
    /// Gets or sets the list of releases.
    /// </summary>
    [JsonPropertyName("releases")]
    public List<ReleaseInfo> Releases { get; set; } = [];
}

/// <summary>
/// Model for a single release entry in the index.
/// </summary>
public class ReleaseInfo
{
    /// <summary>
    /// Gets or sets the version string.
    /// </summary>
    [JsonPropertyName("version")]
    public string Version { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the release date (YYYY-MM-DD).
    /// </summary>
    [JsonPropertyName("date")]
    public string? Date { get; set; }

    /// <summary>
    /// Gets or sets the release title.
    /// </summary>
    [JsonPropertyName("title")]
    public string? Title { get; set; }
}
