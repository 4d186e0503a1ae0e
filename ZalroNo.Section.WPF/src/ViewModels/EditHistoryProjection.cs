using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Controls.EditHistory;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// Projects the edit history's rows and the undo/redo tool tips from timeline state, so the
/// history window and the undo/redo buttons share one version of these rules rather than
/// each inlining its own. A row is Behind strictly before the current position, Current at
/// it, and Ahead after it.
/// </summary>
public static class EditHistoryProjection
{
    /// <summary>The window's row view: every entry, in order, with its side relative to the
    /// current position, whether it is the saved position, and its merged-count caption.</summary>
    public static IReadOnlyList<EditHistoryRow> Rows(Timeline timeline) =>
        [.. timeline.Entries.Select(entry => new EditHistoryRow(
            entry.Position,
            entry.Label,
            Detail(entry),
            Side(entry.Position, timeline.CurrentPosition),
            entry.Position == timeline.SavePosition,
            entry is TimelineEntry.Origin))];

    /// <summary>
    /// The undo button's tool tip: the gesture, with the label of the edit it would undo
    /// when there is one.
    /// </summary>
    public static string UndoToolTip(Timeline timeline) => Promise("Undo", "Ctrl+Z", NextUndo(timeline));

    /// <inheritdoc cref="UndoToolTip"/>
    public static string RedoToolTip(Timeline timeline) => Promise("Redo", "Ctrl+Y", NextRedo(timeline));

    /// <summary>
    /// A chevron's tool tip: "Show edit history" whenever the timeline holds any edit,
    /// otherwise "Nothing to undo"/"Nothing to redo".
    /// </summary>
    public static string UndoChevronToolTip(Timeline timeline) =>
        ChevronPromise(timeline, "Nothing to undo");

    /// <inheritdoc cref="UndoChevronToolTip"/>
    public static string RedoChevronToolTip(Timeline timeline) =>
        ChevronPromise(timeline, "Nothing to redo");

    /// <summary>
    /// Whether the timeline carries any edit entry at all.
    /// </summary>
    public static bool HasHistory(Timeline timeline) =>
        timeline.Entries.Any(entry => entry is TimelineEntry.Edit);

    /// <summary>The chevrons' shared rule: the window is offered once anything happened.</summary>
    private static string ChevronPromise(Timeline timeline, string nothingToShow) =>
        HasHistory(timeline) ? "Show edit history" : nothingToShow;

    /// <summary>The edit Ctrl+Z would undo -- <c>null</c> when there is none.</summary>
    private static TimelineEntry.Edit? NextUndo(Timeline timeline) =>
        timeline.EditAt(timeline.CurrentPosition);

    /// <summary>The edit Ctrl+Y would replay -- <c>null</c> when there is none.</summary>
    private static TimelineEntry.Edit? NextRedo(Timeline timeline) =>
        timeline.EditAt(timeline.CurrentPosition + 1);

    /// <summary>The shared tool tip shape: the verb and gesture always, with the next edit's
    /// label inserted when there is one.</summary>
    private static string Promise(string verb, string gesture, TimelineEntry.Edit? next) =>
        next is { } edit ? $"{verb}: {edit.Label} ({gesture})" : $"{verb} ({gesture})";

    /// <summary>
    /// The merged-count caption: present only for an edit that merged more than one change.
    /// </summary>
    private static string? Detail(TimelineEntry entry) =>
        entry is TimelineEntry.Edit { ChangeCount: > 1 } edit
            ? $"({edit.ChangeCount} changes)"
            : null;

    /// <summary>Behind when strictly before the cursor, Current at it, Ahead after it.</summary>
    private static EditHistoryRowSide Side(int position, int currentPosition) =>
        position < currentPosition
            ? EditHistoryRowSide.Behind
            : position == currentPosition ? EditHistoryRowSide.Current : EditHistoryRowSide.Ahead;
}
