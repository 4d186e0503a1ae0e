namespace ZalroNo.Section.Core.Visualization.StrainThumbnail;

/// <summary>
/// A deferred strain-thumbnail payload: the drawing work is wrapped but not run until something reads it. The first
/// reader draws, and a concurrent reader that races it blocks then reuses the result.
/// </summary>
public sealed class DeferredStrainThumbnail
{
    private readonly Lazy<StrainThumbnailData> _data;

    /// <summary>
    /// Draw runs at most once. If it throws, Lazy caches the exception and every later Read
    /// rethrows it.
    /// </summary>
    public DeferredStrainThumbnail(Func<StrainThumbnailData> draw)
        => _data = new Lazy<StrainThumbnailData>(draw, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>Whether the drawing work has run - false until the thumbnail is first read.</summary>
    public bool IsDrawn => _data.IsValueCreated;

    /// <summary>Run the drawing work (or return its already-computed result).</summary>
    public StrainThumbnailData Read() => _data.Value;
}
