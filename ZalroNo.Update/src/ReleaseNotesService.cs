using System.IO;
using System.Net.Http;
using System.Text.Json;

namespace ZalroNo.Update;

/// <summary>
/// Service for fetching and caching release notes.
/// Fetches from blob storage with local disk caching.
/// </summary>
public class ReleaseNotesService
{
    /// <summary>
    /// Same file name is used for the bundled copy, the blob URL and the local cache file.
    /// </summary>
    private const string IndexFileName = "releases.json";
    private readonly HttpClient _httpClient;
    private readonly string _blobBaseUrl;
    private readonly string _cacheFolder;
    private readonly string? _bundledFolder;
    private readonly ILastSeenVersionProvider _versionProvider;
    private ReleaseIndex? _cachedIndex;

    /// <summary>
    /// Initializes a new instance of the ReleaseNotesService class.
    /// </summary>
    /// <param name="options">Configuration options.</param>
    /// <param name="versionProvider">Provider for last seen version persistence.</param>
    public ReleaseNotesService(ReleaseNotesOptions options, ILastSeenVersionProvider versionProvider)
    {
        _versionProvider = versionProvider;
        _blobBaseUrl = options.BlobBaseUrl.TrimEnd('/');
        _cacheFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZalroNo", options.ProductName, "releases");
        _bundledFolder = options.BundledReleasesFolder;

        _httpClient = new HttpClient
        {
            Timeout = options.HttpTimeout
        };
    }

    /// <summary>
    /// Gets the release index from bundled files, blob storage, or the local cache.
    /// </summary>
    public async Task<ReleaseIndex?> GetReleaseIndexAsync()
    {
        // The index is fetched at most once per service instance; later calls never see newer
        // online content until a new instance is made.
        if (_cachedIndex != null)
        {
            return _cachedIndex;
        }

        // Bundled files take precedence, so a bundled index stops any network request for the
        // index.
        var bundled = LoadBundledIndex();
        if (bundled != null)
        {
            _cachedIndex = bundled;
            return _cachedIndex;
        }

        try
        {
            var url = $"{_blobBaseUrl}/{IndexFileName}";
            var json = await _httpClient.GetStringAsync(url);
            // A JSON "null" body deserializes to null; then nothing is cached and null is returned
            // without trying the disk cache.
            _cachedIndex = JsonSerializer.Deserialize<ReleaseIndex>(json);

            if (_cachedIndex != null)
            {
                // Caching failures are swallowed inside CacheIndexAsync, so a read-only cache
                // folder does not turn a good download into a fallback.
                await CacheIndexAsync(json);
            }

            return _cachedIndex;
        }
        catch (Exception)
        {
            // Any failure, including timeout or malformed JSON, falls back to the last cached
            // copy, which may be null if none exists.
            return await LoadCachedIndexAsync();
        }
    }

    /// <summary>
    /// Gets release notes markdown for a specific version.
    /// </summary>
    /// <param name="version">The version (e.g., "0.0.4").</param>
    /// <returns>The markdown content, or null if not found.</returns>
    public async Task<string?> GetReleaseNotesMarkdownAsync(string version)
    {
        // Version "0.0.4" maps to "v0.0.4.md" in both the bundled folder and blob storage.
        var fileName = $"v{version}.md";

        var bundled = LoadBundledMarkdown(fileName);
        if (bundled != null)
        {
            return StripFrontMatter(bundled);
        }

        var cacheFile = Path.Combine(_cacheFolder, fileName);

        try
        {
            var url = $"{_blobBaseUrl}/{fileName}";
            var markdown = await _httpClient.GetStringAsync(url);

            // A write failure here jumps to the catch and returns the cached file instead of the
            // markdown already downloaded.
            Directory.CreateDirectory(_cacheFolder);
            await File.WriteAllTextAsync(cacheFile, markdown);

            return StripFrontMatter(markdown);
        }
        catch (Exception)
        {
            if (File.Exists(cacheFile))
            {
                var cached = await File.ReadAllTextAsync(cacheFile);
                return StripFrontMatter(cached);
            }

            return null;
        }
    }

    /// <summary>
    /// Fetches a version's release notes into the local cache, so they can be read without a
    /// connection.
    /// </summary>
    public Task CacheAsync(string version) => GetReleaseNotesMarkdownAsync(version);

    /// <summary>
    /// Gets release notes for the current version.
    /// </summary>
    public async Task<string?> GetCurrentVersionNotesAsync()
    {
        var version = VersionHelper.GetCurrentVersion();
        return await GetReleaseNotesMarkdownAsync(version);
    }

    /// <summary>
    /// Checks if there are unseen release notes (version changed since last seen).
    /// </summary>
    /// <returns>True if the current version differs from last seen version.</returns>
    public bool HasUnseenReleaseNotes()
    {
        var currentVersion = VersionHelper.GetCurrentVersion();
        var lastSeenVersion = _versionProvider.GetLastSeenVersion();

        // First run with no stored version records the current one and reports nothing unseen, so
        // fresh installs do not show notes.
        if (string.IsNullOrEmpty(lastSeenVersion))
        {
            _versionProvider.SetLastSeenVersion(currentVersion);
            return false;
        }

        // Any difference counts, including a downgrade; versions are compared as strings, not
        // ordered.
        return !string.Equals(currentVersion, lastSeenVersion, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Marks the current version's release notes as seen.
    /// </summary>
    public void MarkCurrentVersionAsSeen()
    {
        var currentVersion = VersionHelper.GetCurrentVersion();
        _versionProvider.SetLastSeenVersion(currentVersion);
    }

    private async Task CacheIndexAsync(string json)
    {
        try
        {
            Directory.CreateDirectory(_cacheFolder);
            var indexFile = Path.Combine(_cacheFolder, IndexFileName);
            await File.WriteAllTextAsync(indexFile, json);
        }
        catch
        {
        }
    }

    private async Task<ReleaseIndex?> LoadCachedIndexAsync()
    {
        try
        {
            var indexFile = Path.Combine(_cacheFolder, IndexFileName);
            if (File.Exists(indexFile))
            {
                var json = await File.ReadAllTextAsync(indexFile);
                return JsonSerializer.Deserialize<ReleaseIndex>(json);
            }
        }
        catch
        {
        }

        return null;
    }

    private ReleaseIndex? LoadBundledIndex()
    {
        if (_bundledFolder == null)
        {
            return null;
        }

        var indexFile = Path.Combine(_bundledFolder, IndexFileName);
        if (!File.Exists(indexFile))
        {
            return null;
        }

        try
        {
            var json = File.ReadAllText(indexFile);
            return JsonSerializer.Deserialize<ReleaseIndex>(json);
        }
        catch
        {
            return null;
        }
    }

    private string? LoadBundledMarkdown(string fileName)
    {
        if (_bundledFolder == null)
        {
            return null;
        }

        var mdFile = Path.Combine(_bundledFolder, fileName);
        if (!File.Exists(mdFile))
        {
            return null;
        }

        try
        {
            return File.ReadAllText(mdFile);
        }
        catch
        {
            return null;
        }
    }

    private static string? StripFrontMatter(string markdown)
    {
        if (!markdown.StartsWith("---"))
        {
            return markdown;
        }

        // Search starts after the opening marker, so the closing "---" is the next occurrence; a
        // "---" inside a front matter value would end it early.
        var endIndex = markdown.IndexOf("---", 3, StringComparison.Ordinal);
        if (endIndex < 0)
        {
            // Unclosed front matter is returned unchanged rather than dropped.
            return markdown;
        }

        // Removes the closing marker plus leading line breaks, e.g. "---\ntitle: x\n---\n# Notes"
        // becomes "# Notes".
        return markdown[(endIndex + 3)..].TrimStart('\r', '\n');
    }
}
