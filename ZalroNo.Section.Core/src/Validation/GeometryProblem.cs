using System.Linq;

namespace ZalroNo.Section.Core.Validation;

/// <summary>
/// A geometric problem with a placed piece —
/// <see cref="T:ZalroNo.Section.Core.Validation.GeometryProblem.Outside" />,
/// <see cref="T:ZalroNo.Section.Core.Validation.GeometryProblem.Overlap" />,
/// <see cref="T:ZalroNo.Section.Core.Validation.GeometryProblem.TooClose" />, or
/// <see cref="T:ZalroNo.Section.Core.Validation.GeometryProblem.NoCover" />.
/// </summary>
public abstract record GeometryProblem(global::System.Guid PieceId, ElementKind Kind)
{
    /// <summary>
    /// The causes in the order <see cref="M:ZalroNo.Section.Core.Validation.GeometryProblem.Governing(System.Collections.Generic.IReadOnlyList{ZalroNo.Section.Core.Validation.GeometryProblem})" />
    /// tries them; the first that matches is the one spoken of.
    /// </summary>
    public static readonly global::System.Collections.Generic.IReadOnlyList<Cause> RankedCauses = [Cause.Outside, Cause.LinkClash, Cause.NoCover, Cause.Overlap, Cause.TooClose];

    /// <summary>
    /// Whether this <paramref name="problem" /> is one of <paramref name="cause" />'s causes. An
    /// <see cref="T:ZalroNo.Section.Core.Validation.GeometryProblem.Overlap" /> with a link is a
    /// <see cref="F:ZalroNo.Section.Core.Validation.GeometryProblem.Cause.LinkClash" />; any other overlap is an
    /// <see cref="F:ZalroNo.Section.Core.Validation.GeometryProblem.Cause.Overlap" />.
    /// </summary>
    private static bool Matches(global::ZalroNo.Section.Core.Validation.GeometryProblem problem, Cause cause) => cause switch
    {
        Cause.Outside => problem is Outside,
        Cause.LinkClash => problem is Overlap { OtherKind: ElementKind.Link },
        Cause.NoCover => problem is NoCover,
        Cause.Overlap => problem is Overlap { OtherKind: not ElementKind.Link },
        Cause.TooClose => problem is TooClose,
        _ => throw new global::System.Runtime.CompilerServices.SwitchExpressionException(cause),
    };

    /// <summary>
    /// The one cause to speak of for a placement's <paramref name="problems" />, in
    /// <see cref="P:ZalroNo.Section.Core.Validation.GeometryProblem.RankedCauses" />.
    /// </summary>
    /// <exception cref="T:System.ArgumentException">
    /// An empty <paramref name="problems" />, or a problem that matches no cause in
    /// <see cref="P:ZalroNo.Section.Core.Validation.GeometryProblem.RankedCauses" />.
    /// </exception>
    public static Cause Governing(global::System.Collections.Generic.IReadOnlyList<global::ZalroNo.Section.Core.Validation.GeometryProblem> problems)
    {
        // Checked first because an empty list would otherwise reach the unranked throw, where
        // problems[0] is out of range.
        if (problems.Count == 0) throw new global::System.ArgumentException("A placement rejection must carry at least one problem to be worded.", "problems");
        foreach (Cause item in RankedCauses)
        {
            // Each cause is tried across the whole list before the next, so rank beats list order:
            // [TooClose, Outside] yields Outside.
            if (problems.Any((global::ZalroNo.Section.Core.Validation.GeometryProblem p) => Matches(p, item))) return item;
        }

        // Every subtype declared here matches a ranked cause, since Overlap splits on OtherKind
        // into LinkClash or Overlap; only some other subtype gets here.
        throw new global::System.ArgumentException("Unranked placement problem: " + problems[0].GetType().Name + ". Add it to RankedCauses.", "problems");
    }

    /// <summary>
    /// The first of <paramref name="problems" /> for each piece, in their order.
    /// </summary>
    public static global::System.Collections.Generic.IReadOnlyList<T> DistinctPieces<T>(global::System.Collections.Generic.IEnumerable<T> problems) where T : GeometryProblem
    {
        // Keyed by PieceId alone, so a piece's problems of different types still count as one.
        global::System.Collections.Generic.HashSet<global::System.Guid> hashSet = new global::System.Collections.Generic.HashSet<global::System.Guid>();
        global::System.Collections.Generic.List<T> list = new global::System.Collections.Generic.List<T>();
        foreach (T item in problems)
        {
            // Add returns false on a repeated id, so only the first problem per piece is kept and
            // the caller's order decides which: [Overlap A, TooClose B, NoCover A] gives [Overlap
            // A, TooClose B].
            if (hashSet.Add(item.PieceId)) list.Add(item);
        }

        // An empty input gives an empty list, not an error.
        return list;
    }

    /// <summary>
    /// The piece overlaps another piece.
    /// </summary>
    public sealed record Overlap(global::System.Guid PieceId, ElementKind Kind, global::System.Guid OtherId, ElementKind OtherKind) : GeometryProblem(PieceId, Kind);

    /// <summary>
    /// The piece is too close to another piece.
    /// </summary>
    public sealed record TooClose(global::System.Guid PieceId, ElementKind Kind, global::System.Guid OtherId, ElementKind OtherKind) : GeometryProblem(PieceId, Kind);

    /// <summary>
    /// The piece lies outside the section.
    /// </summary>
    public sealed record Outside(global::System.Guid PieceId, ElementKind Kind) : GeometryProblem(PieceId, Kind)
    {
        /// <summary>
        /// Whether the piece lies in a void.
        /// </summary>
        public bool InAVoid { get; init; }
    }

    /// <summary>
    /// The piece has no cover.
    /// </summary>
    public sealed record NoCover(global::System.Guid PieceId, ElementKind Kind) : GeometryProblem(PieceId, Kind);

    /// <summary>
    /// A cause to speak of for a rejected placement.
    /// </summary>
    public enum Cause
    {
        /// <summary>
        /// Ranking comes from RankedCauses, not from these values; reordering members here changes
        /// no wording.
        /// </summary>
        Outside,
        LinkClash,
        NoCover,
        Overlap,
        TooClose,
    }
}
