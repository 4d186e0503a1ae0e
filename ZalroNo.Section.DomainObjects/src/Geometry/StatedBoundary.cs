namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// The boundary a design states as a list of corners, taken as it is written.
/// A clockwise ring is read rather than refused: it is reversed to the
/// counter-clockwise order the rest of the system requires.
/// </summary>
public static class StatedBoundary
{
    /// <returns>
    /// The ring, closed at its first corner and, where it is clockwise, reversed.
    /// Throws for whatever else <see cref="BoundaryRing.Create"/> refuses.
    /// </returns>
    public static BoundaryRing Ring(IReadOnlyList<Point> corners)
    {
        ArgumentNullException.ThrowIfNull(corners);

        // An empty list stays empty, so BoundaryRing refuses it itself.
        var closed = ClosedOrTooShort(corners);
        // Only a clockwise verdict triggers reversal; other refusals reach Create unchanged.
        return BoundaryRing.Create(
            BoundaryRing.Inspect(closed) == BoundaryRingRefusal.Clockwise
                ? Reversed(closed) : closed);
    }

    /// <returns>
    /// What <see cref="BoundaryRing.Inspect"/> says about the stated ring once it
    /// is closed and, where clockwise, reversed.
    /// </returns>
    public static BoundaryRingRefusal Inspect(IReadOnlyList<Point> corners)
    {
        ArgumentNullException.ThrowIfNull(corners);

        var closed = ClosedOrTooShort(corners);
        var refusal = BoundaryRing.Inspect(closed);

        // This reports on the reversed ring, the one Ring would pass to Create.
        return refusal == BoundaryRingRefusal.Clockwise
            ? BoundaryRing.Inspect(Reversed(closed))
            : refusal;
    }

    /// <remarks>
    /// A non-empty ring is closed by repeating its first corner at the end; an
    /// empty one is passed on as it is.
    /// </remarks>
    private static IReadOnlyList<Point> ClosedOrTooShort(IReadOnlyList<Point> corners) =>
        corners.Count == 0
            ? corners
            : [.. corners, corners[0]];

    /// <summary>
    /// Reversing a closed ring keeps its first and last corners equal, so it stays closed.
    /// </summary>
    private static IReadOnlyList<Point> Reversed(IReadOnlyList<Point> closed) =>
        [.. closed.Reverse()];
}
