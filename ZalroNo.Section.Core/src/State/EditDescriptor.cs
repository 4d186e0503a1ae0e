namespace ZalroNo.Section.Core.State;

/// <summary>
/// Classification of an edit's intent:
///   UserEdit         — user-initiated edit.
///   Undo / Redo      — stack traversal.
///   ProgrammaticEdit — internal code-driven change.
///   ProjectNew / FileLoad / CrashRecover — a project replaced wholesale: new, opened, recovered.
///   PageRead         — results read on a page; no edit.
/// </summary>
public enum EditCause { UserEdit, Undo, Redo, ProgrammaticEdit, ProjectNew, FileLoad, CrashRecover, PageRead }

/// <summary>
/// Carries identity, intent, and payload for a state-store commit.
///
/// Name       — stable key.
/// Label      — user-visible text.
/// Cause      — UserEdit by default.
/// ChangeCount— optional count supplied by the caller.
/// </summary>
public sealed record EditDescriptor(
    string Name,
    string Label,
    EditCause Cause      = EditCause.UserEdit,
    int?     ChangeCount = null);
