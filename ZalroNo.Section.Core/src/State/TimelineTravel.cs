using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// A move along a <see cref="Timeline"/>, measured from where
/// the move started: which way, how many actions it crossed, and the
/// later of the two positions it moved between.
/// </summary>
public readonly record struct TimelineTravel(
    TravelDirection Direction,
    int Rows,
    int NewestPositionCrossed)
{
    /// <summary>
    /// How far <paramref name="before"/> moved to become
    /// <paramref name="after"/>, or nothing where it did not move.
    /// </summary>
    public static TimelineTravel? Between(Timeline before, Timeline after)
    {
        // A drop in position is an undo. Going from 5 to 2 gives Undo, 3 rows, newest position
        // crossed 5.
        int delta = after.CurrentPosition - before.CurrentPosition;

        if (delta == 0)
            return null;

        return new TimelineTravel(
            delta < 0 ? TravelDirection.Undo : TravelDirection.Redo,
            Math.Abs(delta),
            Math.Max(before.CurrentPosition, after.CurrentPosition));
    }
}
