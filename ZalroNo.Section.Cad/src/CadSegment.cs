using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>An open piece read from one drawing entity, waiting to be joined end to end into a ring.</summary>
/// <param name="Entity">The entity the piece was read from, as messages name it.</param>
/// <param name="Layer">The layer the entity is drawn on.</param>
/// <param name="Corners">The piece's corners in drawing order, each with the bulge of the arc to the next.</param>
/// <param name="Placements">The symbol placements the entity was drawn by, as indexes into the drawing's symbols.</param>
internal sealed record CadSegment(string Entity, string Layer, ImmutableArray<TracedVertex> Corners, ImmutableArray<int> Placements);
