namespace ZalroNo.Licensing.Trial;

/// <summary>
/// Reads and writes the locally persisted trial state.
/// </summary>
public interface ITrialStore
{
    /// <summary>Returns the persisted record, or <see langword="null"/> when there is
    /// no trial state yet.</summary>
    TrialRecord? Load();

    /// <summary>
    /// Writes the persisted trial state that Load later reads back.
    /// </summary>
    void Save(TrialRecord record);
}
