namespace ZalroNo.Section.Cad;

/// <summary>Where the drafter has recorded a boundary to have stood closed. Hand-picked, never
/// listed alongside the ordinary ways a boundary may be accepted.</summary>
public sealed record CadRecordedClosure
{
    /// <summary>
    /// Matched ordinally, so a difference in case alone means the statement does not apply.
    /// </summary>
    public required string Entity { get; init; }

    /// <summary>
    /// A recorded 2.35 still agrees with a measured 2.42, but not with 2.50.
    /// </summary>
    public required double EndsStoodApart_mm { get; init; }

    /// <summary>
    /// Describes never reads this.
    /// </summary>
    public required string Because { get; init; }

    /// <summary>How near the recorded and the measured ends must agree for the closure to still
    /// stand — a drawing changed under the agreement is refused, since the figure is absolute in
    /// drawing units.</summary>
    public const double EndsMustAgreeWithin_mm = 0.1;

    /// <summary>The only kind of agreement admitted to hold.</summary>
    public const string TheOpeningPieceIsRetraced
        = "its last corner is its second, because the polyline retraces its opening piece before going round";

    /// <summary>Whether this statement is about the boundary that stood apart by that much.</summary>
    public bool Describes(string entity, double endsStoodApart_mm)
        => string.Equals(Entity, entity, StringComparison.Ordinal) &&
           Math.Abs(EndsStoodApart_mm - endsStoodApart_mm) <= EndsMustAgreeWithin_mm;
}
