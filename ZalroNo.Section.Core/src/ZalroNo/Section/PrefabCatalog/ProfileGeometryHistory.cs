using System.Collections.Immutable;
using System.Runtime.InteropServices;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// One change to the geometry of a catalog card, kept so that a file saved at an earlier
/// revision can still be read as what the card measured then.
/// <see cref="ProfileGeometryHistory.PublishedAt(HollowCoreProfile,int)"/> reads the boundary
/// each change superseded.
/// </summary>
public sealed record ProfileGeometryChange
{
    /// <summary>The card's revision once this intervention had run.</summary>
    public required int Revision { get; init; }
    /// <summary>Why.</summary>
    public required CatalogChangeCause Cause { get; init; }
    /// <summary>Why, as a sentence.</summary>
    public required string Note { get; init; }
    /// <summary>What the card described before this intervention ran.</summary>
    public required TracedProfileBoundary SupersededBoundary { get; init; }
}

/// <summary>
/// Keeps an edition intelligible after the source it read from changed underneath it.
/// </summary>
public static class ProfileGeometryHistory
{
    /// <summary>
    /// The interventions made to the card after <paramref name="savedRevision"/>, oldest first.
    /// The card's own list of moves is enough, and is kept with the card.
    /// </summary>
    /// <remarks>
    /// A savedRevision at or past the card's own yields no interventions.
    /// </remarks>
    public static ImmutableArray<ProfileGeometryChange> Since(HollowCoreProfile profile, int savedRevision)
    {
        // A null profile throws here rather than failing later on its change list.
        ArgumentNullException.ThrowIfNull(profile);
        // Only changes strictly after the saved revision count, since one at that revision was
        // already in force when the file was saved. The sort is stable, so changes sharing a
        // revision keep their stored order. The freshly built array is wrapped without a second
        // copy, and nothing else holds it.
        return ImmutableCollectionsMarshal.AsImmutableArray(profile.GeometryChanges
            .Where(c => c.Revision > savedRevision)
            .OrderBy(c => c.Revision)
            .ToArray());
    }

    /// <summary>
    /// What the card described when it was saved at <paramref name="savedRevision"/>, or
    /// <see langword="null"/> if it had not been moved away from then.
    /// </summary>
    /// <remarks>
    /// A savedRevision at or past the card's own yields <see langword="null"/> — there is
    /// nothing later to roll back — and the card is read as it stands.
    /// </remarks>
    public static TracedProfileBoundary? PublishedAt(HollowCoreProfile profile, int savedRevision)
    {
        // The earliest later change replaced exactly the boundary the file was saved against. For
        // example, saved at 3 with changes at 4 and 6, change 4's superseded boundary is returned.
        var since = Since(profile, savedRevision);
        // An empty list means nothing moved since, so the caller reads the card as it stands.
        return since.Length > 0 ? since[0].SupersededBoundary : null;
    }
}
