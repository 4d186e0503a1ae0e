using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>A closed boundary together with the drawing entity it was closed from.</summary>
/// <param name="Placements">Where it stood in the drafter's own drawing — once where it is
/// drawn, and once more for every copy of it the bar sits inside. A closed polyline is reported
/// once per placement, so the same boundary can arrive
/// more than once.</param>
/// <param name="ClosureGap_mm">How far apart the polyline's own two ends stand, were it left
/// open. Zero when it stood closed, and when the ring was not a polyline at all — a trimmed
/// entity closes by itself, and an inconsistent figure would be worse than none.</param>
/// <param name="Recorded">The drafter's own statement that this boundary is to stand closed, where
/// there is one.</param>
internal sealed record CadNamedRing(string Entity, string Layer, BoundaryRing Ring,
    ImmutableArray<int> Placements, double ClosureGap_mm = 0.0, CadRecordedClosure? Recorded = null);
