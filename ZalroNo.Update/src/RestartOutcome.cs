namespace ZalroNo.Update;

/// <summary>
/// What became of a request to apply the staged update and restart.
/// </summary>
public enum RestartOutcome
{
    /// <summary>No downloaded update was staged, or the one offered is gone.</summary>
    NothingStaged,

    /// <summary>The user declined the restart; the update stays staged.</summary>
    Declined,

    /// <summary>The update is being applied and the app restarts.</summary>
    Restarting,

    /// <summary>Applying the update failed.</summary>
    Failed
}
