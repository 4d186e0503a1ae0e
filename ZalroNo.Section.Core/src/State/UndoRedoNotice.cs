using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// What a move along the history summarises as: the number of
/// actions a batched move brought back in one step, or the single
/// action a single step did.
/// </summary>
public static class UndoRedoNotice
{
    /// <summary>
    /// What a move along the history from <paramref name="before"/> to
    /// <paramref name="after"/> summarises as, or nothing where the
    /// move did not move.
    /// </summary>
    public static string? For(Timeline before, Timeline after)
    {
        // A move that leaves the position where it was gets no notice.
        if (TimelineTravel.Between(before, after) is not { } travel)
            return null;

        // The switch has no default arm, so a direction other than these two throws at runtime.
        string travelled = travel.Direction switch
        {
            TravelDirection.Undo => "Undone",
            TravelDirection.Redo => "Redone",
        };

        // A batched move is told by count alone, with no edit named.
        if (travel.Rows > 1)
            return $"{travelled} {travel.Rows} actions";

        // A single step names the edit at the later position, read from before. Undoing 5→4 and
        // redoing 4→5 both name edit 5. With no edit there, there is no notice.
        return before.EditAt(travel.NewestPositionCrossed) is { } edit
            ? $"{travelled}: {edit.Label}"
            : null;
    }
}
