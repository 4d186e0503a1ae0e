namespace ZalroNo.Update;

/// <summary>
/// How a version policy treats versions below its minimum.
/// </summary>
public enum EnforcementLevel
{
    /// <summary>No enforcement: every version may run.</summary>
    None,

    /// <summary>The update is recommended; the app runs on.</summary>
    Warning,

    /// <summary>The update is required and nagged for, but the app still runs.</summary>
    SoftMinimum,

    /// <summary>The version may not run: the update is forced.</summary>
    HardMinimum
}
