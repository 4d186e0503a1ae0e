namespace ZalroNo.Section.Core.State;

/// <summary>
/// What a navigation did: the point it left and the point
/// it arrived at.
///
/// <para>
/// Every reaction to a move is a comparison, and the pair is
/// the comparison's whole content: which way it moved and
/// over how much is answered once, by the model.
/// </para>
/// </summary>
public readonly record struct TimelineMove(Timeline Before, Timeline After)
{
    /// <summary>
    /// How far the move reached along the history, or nothing
    /// where it moved none.
    /// </summary>
    public TimelineTravel? Travel => TimelineTravel.Between(Before, After);
}
