using System.Diagnostics.CodeAnalysis;

using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// One ring of the section, and that which reads and writes it, because the same two
/// questions are asked of a ring from two pages at once: its points from the point editor
/// and, in the same breat, the number of holes from the ring table. The outline and a hole
/// are not two copies of one another. A hole can be stated not at all; which ring a point
/// belongs to decides also which boundary condition a refused placement is quoted against,
/// and every fact that distinction rests on lived in this refactoring too.
/// </summary>
public abstract record StatedRingSlot {
    /// <summary>
    /// The private constructor closes the hierarchy: only the nested Outline and Hole can derive,
    /// so a slot is always one or the other.
    /// </summary>
    private StatedRingSlot() {
    }

    /// <summary>
    /// The ring as the state of the geometry has it: the outline resolved to its ring, and a
    /// hole where the geometry states it as points. A hole that is not stated so has none.
    /// This is what a point editor opens on.
    /// </summary>
    /// <param name="geometry">The section's stated state.</param>
    public abstract BoundaryRing StoredIn(VoidedOutlineGeometryState geometry);

    /// <summary>
    /// Whether the geometry states this ring as points. The outline is when the geometry
    /// states it explicitly; a hole is when the geometry states explicit points at its index,
    /// or when its index is the next one a hole would be appended at.
    /// </summary>
    /// <param name="geometry">The section's stated state.</param>
    public abstract bool ExistsIn(VoidedOutlineGeometryState geometry);

    /// <summary>
    /// The geometry stating this ring as that boundary: the outline, or that hole, replaced
    /// or appended. The two answer to different states.
    /// </summary>
    /// <param name="geometry">The section's stated state.</param>
    /// <param name="ring">The ring as stated.</param>
    public abstract VoidedOutlineGeometryState Restated(VoidedOutlineGeometryState geometry, BoundaryRing ring);

    /// <summary>
    /// Speaks of why the outline will not hold its holes, in the words this slot's own guard
    /// uses.
    /// </summary>
    /// <param name="refusal">Which holes would no longer fit.</param>
    public abstract string WhyItDoesNotNest(VoidNestingRefusal refusal);

    /// <summary>The edit of <paramref name="number"/>th point of this ring.</summary>
    /// <param name="number">1 based, as quoted to the user.</param>
    public abstract EditDescriptor MovePoint(int number);

    /// <summary>The edit of another point, asked of this ring.</summary>
    public abstract EditDescriptor AddPoint();

    /// <summary>The edit of the <paramref name="number"/>th point of this ring being removed.</summary>
    /// <param name="number">1 based, as quoted to the user.</param>
    public abstract EditDescriptor RemovePoint(int number);

    /// <summary>
    /// The rings the outline holds, as the outline's own guard judges them, were this ring
    /// stated as this boundary: the outline and every hole of the restated geometry.
    /// </summary>
    /// <param name="geometry">The section's stated state.</param>
    /// <param name="ring">This ring as stated.</param>
    public VoidNestingRefusal Nesting(VoidedOutlineGeometryState geometry, BoundaryRing ring) {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(ring);
        // The check runs on the geometry as it would be after the edit, so the new ring is judged
        // together with every other ring, circular holes included.
        var stated = Restated(geometry, ring);
        var outline = stated.Outline.ResolveRing();
        List<BoundaryRing> holes = [];
        holes.AddRange(stated.Voids.Select(v => v.ResolveRing()));
        return VoidedOutline.Inspect(outline, holes);
    }

    public sealed record Outline : StatedRingSlot {
        public override BoundaryRing StoredIn(VoidedOutlineGeometryState geometry) {
            ArgumentNullException.ThrowIfNull(geometry);
            return geometry.Outline.ResolveRing();
        }

        public override bool ExistsIn(VoidedOutlineGeometryState geometry) {
            ArgumentNullException.ThrowIfNull(geometry);
            // An outline in any other form still resolves to a ring in StoredIn but does not count
            // as stated.
            return geometry.Outline is SectionOutline.Explicit;
        }

        public override VoidedOutlineGeometryState Restated(VoidedOutlineGeometryState geometry, BoundaryRing ring) {
            ArgumentNullException.ThrowIfNull(geometry);
            // Restating always makes the outline explicit, whatever form it had before.
            return geometry with { Outline = SectionOutline.Explicit.Of(ring) };
        }

        public override string WhyItDoesNotNest(VoidNestingRefusal refusal) => StatedBoundaryCopy.WhyTheOutlineNoLongerHoldsItsHoles(refusal);

        public override EditDescriptor MovePoint(int number) => EditDescriptors.MoveBoundaryPoint(number);
        public override EditDescriptor AddPoint() => EditDescriptors.AddBoundaryPoint();
        public override EditDescriptor RemovePoint(int number) => EditDescriptors.RemoveBoundaryPoint(number);
    }

    public sealed record Hole : StatedRingSlot {
        public required int Index { get; init; }
        /// <summary>1 based, as quoted to the user and as the editors name a hole.</summary>
        public int Number => Index + 1;

        public override BoundaryRing? StoredIn(VoidedOutlineGeometryState geometry) {
            ArgumentNullException.ThrowIfNull(geometry);
            return Stated(geometry)?.ResolveRing();
        }

        public override bool ExistsIn(VoidedOutlineGeometryState geometry) {
            ArgumentNullException.ThrowIfNull(geometry);
            // The index one past the last hole counts as existing, so a hole about to be added
            // opens in the editor even though StoredIn has no ring for it yet.
            return Index == geometry.Voids.Count || Stated(geometry) is not null;
        }

        public override VoidedOutlineGeometryState Restated(VoidedOutlineGeometryState geometry, BoundaryRing ring) {
            ArgumentNullException.ThrowIfNull(geometry);
            var explicitVoid = VoidShape.Explicit.Of(ring);
            // An index inside the list replaces that hole and any other index appends at the end.
            // With 3 holes, index 3 and index 5 both land at index 3.
            return geometry with {
                Voids = Index < geometry.Voids.Count
                    ? geometry.Voids.SetItem(Index, explicitVoid)
                    : geometry.Voids.Add(explicitVoid)
            };
        }

        public override string WhyItDoesNotNest(VoidNestingRefusal refusal) => StatedBoundaryCopy.WhyThisHoleDoesNotFit(refusal);

        /// <summary>
        /// The hole's number goes with the point's, so the edit names both.
        /// </summary>
        public override EditDescriptor MovePoint(int number) => EditDescriptors.MoveHolePoint(Number, number);
        public override EditDescriptor AddPoint() => EditDescriptors.AddHolePoint(Number);
        public override EditDescriptor RemovePoint(int number) => EditDescriptors.RemoveHolePoint(Number, number);

        /// <summary>
        /// The state of this hole where the geometry states it as points. A circular hole is
        /// matched as none rather than resolved to a ring, and a hole that is not yet there
        /// is none.
        /// </summary>
        /// <param name="geometry">The section's stated state.</param>
        private VoidShape.Explicit? Stated(VoidedOutlineGeometryState geometry) {
            // An index out of range answers none instead of letting the indexer throw.
            if (Index < 0 || Index >= geometry.Voids.Count) {
                return null;
            }
            // A circular hole has no points to edit, so it reads as none here. StoredIn then gives
            // null, and ExistsIn is false unless the index is the append one.
            return geometry.Voids[Index].Match<VoidShape.Explicit?>(
                circular: _ => null,
                @explicit: hole => hole
            );
        }
    }
}
