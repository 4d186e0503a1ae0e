namespace ZalroNo.Persistence;

/// <summary>
/// Marks a class as versioned for JSON persistence with migration support.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class MigratableAttribute : Attribute
{
    /// <summary>
    /// The current (latest) version number of this schema.
    /// </summary>
    public int CurrentVersion { get; }

    /// <summary>
    /// Creates a new MigratableAttribute with the specified current version.
    /// </summary>
    /// <param name="currentVersion">The current schema version (must be 1 or higher)</param>
    public MigratableAttribute(int currentVersion)
    {
        // Version 0 means a file with no version property, so the current version must be higher
        // to have something to migrate to.
        if (currentVersion < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(currentVersion), "Version must be at least 1");
        }

        CurrentVersion = currentVersion;
    }
}
