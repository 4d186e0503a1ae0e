using ZalroNo.Persistence;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The <see cref="ProjectStore"/>'s change signal and payload: the newest accepted state of the
/// current project, serialised to the exact <c>.ascproj</c> text the next save would write.
/// </summary>
public sealed record AutosaveProject
{
    // The serialised .ascproj text.
    public required string ProjectJson { get; init; }

    /// <summary>
    /// The text is serialised with the same options as the project file, so it matches what a save
    /// would write.
    /// </summary>
    public static AutosaveProject Of(ApplicationState state) => new()
    {
        ProjectJson = JsonMigrator.Serialize(new ProjectFile { State = state }, ProjectFileJson.Options)
    };

    /// <summary>
    /// The change signal rather than a project: it carries no project text.
    /// </summary>
    public static AutosaveProject ChangeSignal { get; } = new() { ProjectJson = "" };
}
