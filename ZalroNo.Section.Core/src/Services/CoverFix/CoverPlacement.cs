namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// What "move this bar" answers: a new position, or the reason why there is none.
/// </summary>
public abstract record CoverPlacement
{
    /// <summary>
    /// Only the nested records can derive from this. A new case needs its own arm in Match, or the
    /// switch there throws at run time.
    /// </summary>
    private CoverPlacement()
    {
    }

    /// <summary>
    /// Millimetres, converted back from the metre geometry.
    /// </summary>
    public sealed record Placed(double X_mm, double Y_mm) : CoverPlacement;

    public sealed record AlreadyAtThisCover : CoverPlacement;

    /// <summary>
    /// The inset, with any exposed-face keep-out, leaves nothing, whatever the neighbours or
    /// reachability.
    /// </summary>
    public sealed record NoPositionInSection : CoverPlacement;

    /// <summary>
    /// The section has room at this cover, but none of it can be reached from the bar along a
    /// straight line inside the concrete. That is NOT the same as <see cref="BlockedByANeighbour"/>.
    /// </summary>
    public sealed record NoPositionNearThisBar : CoverPlacement;

    /// <summary>
    /// Reachable room exists, but the neighbouring bars take it.
    /// </summary>
    public sealed record BlockedByANeighbour : CoverPlacement;

    public sealed record CastAtSawnFace : CoverPlacement;

    /// <summary>
    /// Calls the callback for this case.
    /// </summary>
    public T Match<T>(
        Func<double, double, T> placed,
        Func<T> alreadyAtThisCover,
        Func<T> noPositionInSection,
        Func<T> noPositionNearThisBar,
        Func<T> blockedByANeighbour,
        Func<T> castAtSawnFace)
        => this switch
        {
            Placed p => placed(p.X_mm, p.Y_mm),
            AlreadyAtThisCover => alreadyAtThisCover(),
            NoPositionInSection => noPositionInSection(),
            NoPositionNearThisBar => noPositionNearThisBar(),
            BlockedByANeighbour => blockedByANeighbour(),
            CastAtSawnFace => castAtSawnFace()
        };
}
