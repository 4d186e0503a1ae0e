namespace ZalroNo.Persistence;

/// <summary>
/// Thrown when a project file cannot be saved, read or migrated.
/// </summary>
public sealed class ProjectFileException : Exception
{
    public ProjectFileException(string message)
        : base(message)
    {
    }

    public ProjectFileException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
