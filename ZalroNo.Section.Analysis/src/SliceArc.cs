namespace ZalroNo.Section.Analysis;

/// <summary>
/// The result of solving one interaction slice: the arcs it produced, the converged control
/// points, and the cause when the slice lies outside the section's axial capacity.
/// </summary>
/// <remarks>
/// Two solved points from different arcs must never be joined by a segment, so a drawing writes
/// one ring per arc.
/// </remarks>
public sealed record SlicedInteractionCurve(
	IReadOnlyList<SliceArc> Arcs,
	IReadOnlyList<SolvedEnvelopePoint> ControlPoints,
	AxialCapacityExceededError? OutOfRangeCause = null)
{
	/// <summary>
	/// The single closed ring when the slice produced exactly one arc and that arc is closed;
	/// otherwise <see langword="null"/>. A slice with several arcs, or with one open arc, must be
	/// accessed via <see cref="Arcs"/> instead.
	/// </summary>
	public IReadOnlyList<SolvedEnvelopePoint>? ClosedRing
		=> Arcs is [{ IsClosed: true } only] ? only.Vertices : null;

	/// <summary>
	/// Every solved point across every arc in <see cref="Arcs"/>, in arc order and within each arc
	/// in the ordering that arc declares. A consumer that needs to close a polygon must walk
	/// <see cref="Arcs"/>, dispatching on <see cref="SliceArc.IsClosed"/>.
	/// </summary>
	public IEnumerable<SolvedEnvelopePoint> AllVertices => Arcs.SelectMany(arc => arc.Vertices);
}

/// <summary>
/// One arc of a <see cref="SlicedInteractionCurve"/>: the control points a slice
/// converged at, in the ordering that slice's predicate defines, and whether that ordering runs
/// the whole loop.
/// </summary>
public sealed record SliceArc(IReadOnlyList<SolvedEnvelopePoint> Vertices, bool IsClosed);
