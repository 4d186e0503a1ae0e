using System.Text.Json.Nodes;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>Where this session's copy of one library file currently stands.</summary>
public abstract record LibraryDocument
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so Absent, Opened and Faulted
    /// are the only states a document can take.
    /// </summary>
    private LibraryDocument()
    {
    }

    /// <summary>No file is in play: this is the session's first load, or one that found no file (a brand new library).</summary>
    public sealed record Absent() : LibraryDocument;

    /// <summary>The file reads; its root is held as it was read.</summary>
    public sealed record Opened(JsonObject Root) : LibraryDocument;

    /// <summary>The file is present but cannot be read, for the reason held here.</summary>
    public sealed record Faulted(LibraryFileFault Fault) : LibraryDocument;
}
