using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Where a session stands in its edit history — the project origin, each applied
/// edit and each undone one, ordered newest first. The boundary between undone and
/// applied entries is <see cref="CurrentPosition"/>.
/// </summary>
public sealed record Timeline(
    IReadOnlyList<TimelineEntry> Entries,
    int CurrentPosition,
    int? SavePosition)
{
    /// <summary>
    /// The edit recorded at <paramref name="position"/>. Null for the origin position
    /// and for positions not present in <see cref="Entries"/>.
    /// </summary>
    public TimelineEntry.Edit? EditAt(int position) =>
        Entries.FirstOrDefault(entry => entry.Position == position) as TimelineEntry.Edit;

    internal static Timeline Build(
        IReadOnlyList<(EditDescriptor Descriptor, int? ChangeCount)> undo,
        IReadOnlyList<(EditDescriptor Descriptor, int? ChangeCount)> redo,
        int currentPosition,
        int? savePosition,
        SessionOrigin origin)
    {
        // Capacity covers every undo and redo entry plus the origin.
        var entries = new List<TimelineEntry>(undo.Count + redo.Count + 1);

        // Redo runs backwards so entries stay newest first. redo[0] is the next edit to redo, at
        // currentPosition + 1; at position 3 with two redos this adds 5, then 4.
        for (var i = redo.Count - 1; i >= 0; i--)
        {
            entries.Add(new TimelineEntry.Edit(currentPosition + 1 + i, redo[i].Descriptor, redo[i].ChangeCount));
        }

        for (var i = 0; i < undo.Count; i++)
        {
            // undo[0] is the edit at currentPosition itself; at position 3 with three undos this
            // adds 3, 2, 1.
            entries.Add(new TimelineEntry.Edit(currentPosition - i, undo[i].Descriptor, undo[i].ChangeCount));
        }

        // The stack bottoms out at the project origin — no further undo.
        if (currentPosition - undo.Count == 0)
        {
            entries.Add(new TimelineEntry.Origin(0, origin));
        }

        return new Timeline(entries, currentPosition, savePosition);
    }
}
