namespace ZalroNo.Section.Core.Services;

using System.Collections.Concurrent;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Visualization.StrainThumbnail;
using UnitsNet;

/// <summary>
/// The one handle the envelope view holds on a snapshot-pinned strain profile. It reads the
/// ultimate-strain state and the thumbnail for a replay key against the same section, so a
/// thumbnail can never disagree with the profile beside it.
/// </summary>
/// <remarks>
/// Every reader stamps a fresh <see cref="Snapshot"/>. Keys from another snapshot are refused
/// rather than quietly computed against the wrong geometry.
/// </remarks>
public sealed class EnvelopeStrainProfileReader
{
    /// <summary>
    /// Adopts <paramref name="section"/> as-is. The caller must already own it.
    /// </summary>
    public EnvelopeStrainProfileReader(ConcreteSection section)
    {
        Section = section;
        // The snapshot is new for every reader, so keys from another reader over the same section
        // are still refused.
        Snapshot = SectionSnapshotId.New();
    }

    /// <summary>
    /// The section these readers were built from.
    /// </summary>
    public ConcreteSection Section { get; }

    /// <summary>Stamps every key this reader was built for; see the type remarks.</summary>
    public SectionSnapshotId Snapshot { get; }

    // A thumbnail is a pure function of the pinned section and of the replay key, so a memo
    // keyed by the replay key can never serve a drawing for another geometry.
    private readonly ConcurrentDictionary<EnvelopeReplayKey, StrainThumbnailData> _thumbnails = new();

    /// <summary>
    /// Snapshot identity is Guid equality through the record struct, not geometry, so equal
    /// sections in different readers never match.
    /// </summary>
    public bool IsFrom(EnvelopeReplayKey key) => key.Snapshot == Snapshot;

    public bool IsFrom(EnvelopePointState state) => IsFrom(state.ReplayKey);

    /// <summary>
    /// The full ultimate-strain state of the plane at <paramref name="key"/>. The fully-plastic
    /// tension plateau has no neutral-axis depth to evaluate a plane at - it is read from
    /// <see cref="ReadThumbnail"/> instead.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// Thrown for a key from a different snapshot, and for the fully-plastic tension plateau.
    /// </exception>
    public UltimateStrainState Read(EnvelopeReplayKey key)
    {
        // Pinning runs first, so a foreign key is refused for its snapshot before any plateau
        // check.
        Pin(key);

        // Only the tension plateau is refused here. A positive-infinite depth (the compression
        // plateau) goes on to the section.
        if (key.IsTensionPlateau)
            throw new InvalidOperationException(
                "The fully-plastic tension state has no neutral-axis depth to evaluate a strain plane at. "
                + "Read its thumbnail instead, which draws the plateau directly.");

        return Section.GetUltimateStrainState(key.DepthNA, key.Theta);
    }

    public UltimateStrainState Read(EnvelopePointState state) => Read(state.ReplayKey);

    /// <summary>
    /// Thumbnails on demand, so only the rows somebody hovers pay to trace. The result is a
    /// pure function of this reader's pinned section and the replay key, so it memoises: a
    /// drawing scrolled away and back, or hovered again, never recomputes.
    /// </summary>
    public StrainThumbnailData ReadThumbnail(EnvelopeReplayKey key)
    {
        Pin(key);
        // The memo is keyed by record equality over snapshot, angle and depth. Under concurrent
        // calls GetOrAdd may build a thumbnail more than once, but only one result is kept and
        // returned.
        return _thumbnails.GetOrAdd(key, k => StrainThumbnailProjection.Build(Section, k.Theta, k.DepthNA));
    }

    /// <summary>
    /// The drawing for a key this reader has already thumbnailed, or null - never computes one.
    /// </summary>
    public StrainThumbnailData? CachedThumbnail(EnvelopeReplayKey key) =>
        IsFrom(key) && _thumbnails.TryGetValue(key, out var thumbnail) ? thumbnail : null;

    /// <summary>
    /// Thumbnails <paramref name="key"/>'s plane early, so a later hover finds the drawing
    /// memoised.
    /// </summary>
    /// <remarks>
    /// Best-effort by design: a foreign-snapshot key is a no-op, and an engine refusal is
    /// swallowed, leaving the hover path's own <see cref="ReadThumbnail"/> call to surface it.
    /// </remarks>
    public void WarmThumbnail(EnvelopeReplayKey key)
    {
        // This check has to come before ReadThumbnail, because Pin's InvalidOperationException is
        // not caught below.
        if (!IsFrom(key))
            return;

        try
        {
            // Only AnalysisError is swallowed; any other exception still reaches the caller.
            ReadThumbnail(key);
        }
        catch (AnalysisError)
        {
            // Best-effort warm-up only: the hover path's own ReadThumbnail call surfaces the
            // engine's refusal where it matters.
        }
    }

    private void Pin(EnvelopeReplayKey key)
    {
        if (!IsFrom(key))
            throw new InvalidOperationException(
                $"This envelope point was solved from a different section snapshot than the reader holds. "
                + "Take the point and the reader from the same interaction result.");
    }
}

/// <summary>
/// Identifies one run's pinned snapshot inside an <see cref="EnvelopeReplayKey"/>. Fresh per
/// <see cref="EnvelopeStrainProfileReader"/>, so keys - and solved points - stamped for one run
/// can never address another run's geometry.
/// </summary>
public readonly record struct SectionSnapshotId(Guid Value)
{
    /// <summary>
    /// A random Guid per call, so two snapshots never compare equal even when they come from the
    /// same section.
    /// </summary>
    public static SectionSnapshotId New() => new(Guid.NewGuid());
}

/// <summary>
/// Addresses one strain plane of a pinned snapshot by its angle and neutral-axis depth. The
/// plateaus use an infinite depth: positive for full compression, negative for full tension.
/// </summary>
public sealed record EnvelopeReplayKey(SectionSnapshotId Snapshot, Angle Theta, Length DepthNA)
{
    /// <summary>
    /// The depth standing for an infinite one: UnitsNet refuses an infinite quantity, so the plateaus
    /// carry ±10¹⁵⁰ m, as the section (ZalroNo.Section.Analysis) does for its unbounded neutral-axis depth.
    /// </summary>
    public const double UnboundedDepth_m = UnboundedDepth.Meters;

    public static EnvelopeReplayKey CompressionPlateau(SectionSnapshotId snapshot, Angle theta) =>
        new(snapshot, theta, Length.FromMeters(UnboundedDepth_m));

    public static EnvelopeReplayKey TensionPlateau(SectionSnapshotId snapshot, Angle theta) =>
        new(snapshot, theta, Length.FromMeters(-UnboundedDepth_m));

    /// <summary>Whether the key is the fully-plastic tension plateau.</summary>
    public bool IsTensionPlateau => DepthNA.Meters <= -UnboundedDepth_m;
}
