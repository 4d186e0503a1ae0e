namespace ZalroNo.Section.Core.State;

/// <summary>
/// The one atomic unit a session's state travels in - the project along with
/// the record it was last saved under, so <see cref="SessionState"/> cannot
/// ask what was saved without going through the project rather than beside it.
/// </summary>
public sealed record HeldProject
{
    /// <summary>
    /// The constructor is internal, so only this assembly pairs a state with its saved hash and
    /// origin. All three are set together and never change.
    /// </summary>
    internal HeldProject(ApplicationState state, int savedStateHash, SessionOrigin origin)
    {
        State = state;
        SavedStateHash = savedStateHash;
        Origin = origin;
    }

    /// <summary>
    /// This is the project as currently held, which may differ from what SavedStateHash
    /// fingerprints.
    /// </summary>
    public ApplicationState State { get; }

    /// <summary>
    /// The <see cref="ProjectStateHashCodec"/> hash of the saved state, rather
    /// than the state itself - every consumer needs the fingerprint, never the
    /// state it came from, and storing only the fingerprint leaves
    /// <see cref="SessionState"/> nothing saved-side to hold a second, stale
    /// copy of. Comparable across sessions, unlike an object reference.
    /// </summary>
    internal int SavedStateHash { get; }

    /// <summary>
    /// Whether this project came through the save path's translator rather
    /// than out of an editor's read-back seam - so a record the session no
    /// longer stands on is translated once into a geometry it can re-mint
    /// under the revision it stands on, and a token that cannot re-mint again.
    /// </summary>
    internal SessionOrigin Origin { get; }
}
