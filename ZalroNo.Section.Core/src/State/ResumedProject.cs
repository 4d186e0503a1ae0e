using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// What was in play the last time the user had the app open: unsaved work, a file saved on disk, or a new untitled
/// document.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "kind")]
[JsonDerivedType(typeof(UnsavedWork), "unsavedWork")]
[JsonDerivedType(typeof(SavedFile), "savedFile")]
[JsonDerivedType(typeof(Untitled), "untitled")]
public abstract record ResumedProject
{
    /// <summary>
    /// The private constructor keeps every subtype nested here, so the three registered
    /// discriminators cover all cases.
    /// </summary>
    private ResumedProject()
    {
    }

    /// <summary>
    /// The user had changes that were not saved. The snapshot itself is not on this record.
    /// </summary>
    public sealed record UnsavedWork : ResumedProject;

    /// <summary>In play: the <see cref="Path"/> of a file the user already has on disk.</summary>
    public sealed record SavedFile(string Path) : ResumedProject;

    /// <summary>
    /// A new document that had not been saved anywhere yet.
    /// </summary>
    public sealed record Untitled : ResumedProject;
}
