using System.Text.Json.Nodes;

namespace ZalroNo.Section.Materials.Services.PersistedLibraries;

/// <summary>What opening an <c>.aslib</c> container gave: the library it names with its root, or why it was refused.</summary>
public abstract record ZalroNoLibraryFileOpen
{
    private ZalroNoLibraryFileOpen()
    {
    }

    /// <summary>The file names a library this build knows, at a version it reads.</summary>
    public sealed record Opened(ZalroNoLibraryKind Kind, JsonObject Root) : ZalroNoLibraryFileOpen;

    /// <summary>The file was not taken, and why.</summary>
    public sealed record Refused(ZalroNoLibraryRefusal Reason) : ZalroNoLibraryFileOpen;
}

/// <summary>Why an <c>.aslib</c> container was refused.</summary>
public abstract record ZalroNoLibraryRefusal
{
    private ZalroNoLibraryRefusal()
    {
    }

    /// <summary>The file names a library this build does not know.</summary>
    public sealed record UnknownKind(string StatedKind) : ZalroNoLibraryRefusal;

    /// <summary>The file could not be read, or is newer than this build.</summary>
    public sealed record FileFault(LibraryFileFault Fault) : ZalroNoLibraryRefusal;
}
