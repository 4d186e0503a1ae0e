using System;
using System.IO;

namespace ZalroNo.Section.Core.Services;

public abstract record SaveFailure
{
    public const string Title = "Save Failed";

    /// <summary>
    /// Private so only the nested records below can derive from it; Message relies on that closed
    /// set of six cases.
    /// </summary>
    private SaveFailure() { }

    // The subtype describes the user's situation, so the body can say what went wrong in plain
    // words: "this file is read-only" is a different problem to "you cannot write here" or "that
    // folder has been deleted". Unknown failures keep the generic wording, so nothing the save
    // can hit gets swallowed.
    public static SaveFailure Of(string path, Exception failure) => failure switch
    {
        UnauthorizedAccessException when IsReadOnly(path) => new FileReadOnly(),
        UnauthorizedAccessException => new NoPermission(),
        DirectoryNotFoundException => new FolderGone(),
        IOException { HResult: SharingViolation or LockViolation } => new OpenInAnotherProgram(),
        IOException { HResult: HandleDiskFull or DiskFull } => new DiskIsFull(),
        _ => new WriteFailed(),
    };

    // Win32 codes behind the cases above, spelled out because .NET only maps some of them to exceptions.
    private const int SharingViolation = unchecked((int)0x80070020);
    private const int LockViolation = unchecked((int)0x80070021);
    private const int HandleDiskFull = unchecked((int)0x80070027);
    private const int DiskFull = unchecked((int)0x80070070);

    /// <summary>
    /// The path supplies only the file name. Every wording tells the user their edits are kept, and
    /// points to Save As or a retry.
    /// </summary>
    public string Message(string path)
    {
        // Only the name, in quotes: a path ending in \work\beam.sec shows as "beam.sec", so the
        // folder never appears in the text.
        var file = $"\"{Path.GetFileName(path)}\"";

        return this switch
        {
            FileReadOnly => $"{file} was not saved because the file is read-only. Your changes are still open here. Use Save As to save them under another name.",
            OpenInAnotherProgram => $"{file} was not saved because another program has the file open. Your changes are still open here. Close it in that program and save again, or use Save As.",
            NoPermission => $"{file} was not saved because you do not have permission to write to it or its folder. Your changes are still open here. Use Save As to save them in another folder.",
            FolderGone => $"{file} was not saved because its folder no longer exists. Your changes are still open here. Use Save As to choose another folder.",
            DiskIsFull => $"{file} was not saved because the disk is full. Your changes are still open here. Free some space and save again, or use Save As to save on another disk.",
            WriteFailed => $"{file} was not saved because the file could not be written. Your changes are still open here. Use Save As to save them somewhere else; the details say what went wrong.",
        };
    }

    // The read-only attribute is the reason that is different from the other kinds of refusal,
    // so the message can tell the user which case they hit.
    private static bool IsReadOnly(string path)
    {
        // A missing file or unreadable attributes count as not read-only, so Of falls back to
        // NoPermission instead of throwing from inside save-error handling.
        try { return File.Exists(path) && File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    public sealed record FileReadOnly : SaveFailure;
    public sealed record OpenInAnotherProgram : SaveFailure;
    public sealed record NoPermission : SaveFailure;
    public sealed record FolderGone : SaveFailure;
    public sealed record DiskIsFull : SaveFailure;
    public sealed record WriteFailed : SaveFailure;
}
