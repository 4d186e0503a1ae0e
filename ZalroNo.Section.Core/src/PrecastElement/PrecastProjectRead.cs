namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The outcome of reading a Precast Element project file. Either the project
/// came back, with the schema version it was read from, or the file was
/// refused; there is no partial result a caller could mistake for a usable
/// project.
/// </summary>
public abstract record PrecastProjectRead
{
    /// <summary>
    /// Private, so Opened and Refused are the only outcomes. Opened's SchemaVersion is the version
    /// the file stated, not the current one.
    /// </summary>
    private PrecastProjectRead()
    {
    }

    /// <summary>The file was read into a project.</summary>
    /// <param name="Project">the project read from it; never null.</param>
    /// <param name="SchemaVersion">the schema version the file was at before migration began.</param>
    public sealed record Opened(PrecastProject Project, int SchemaVersion)
        : PrecastProjectRead;

    /// <summary>The file belonged to a newer build, could not be read, or was not a project file at all.</summary>
    /// <param name="Reason">why the file was refused, in words the user can act on; never blank.</param>
    public sealed record Refused(string Reason) : PrecastProjectRead;
}
