using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Member;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement
{
    /// <summary>
    /// The across-the-width plan of a slab — the one rendering contract for the element drawing
    /// and its 3D twin. Every input is in audited section geometry (width and discrete strands in
    /// millimetres, the outline carried whole) and the output is a consumer's coordinates, so no
    /// viewmodel does section arithmetic and <see cref="PrecastSection"/> stays the producer with
    /// no consumer vocabulary.
    /// </summary>
    public sealed record SlabAcross(double Width_mm,
                                    ImmutableArray<PlanBand> Cores,
                                    ImmutableArray<(double Across_mm, DebondedLengths Debonding)> Strands,
                                    double StrandFootprint_mm)
    {
        /// <summary>
        /// The voids' across-the-width bands, ordered by their start, in millimetres from the
        /// section's left edge. Empty for a geometry without voids.
        /// </summary>
        public ImmutableArray<PlanBand> Cores { get; init; } = Cores;

        /// <summary>
        /// The strand positions across the width, ordered, each with its debonding
        /// (the default where the section has no own strand layout).
        /// </summary>
        public ImmutableArray<(double Across_mm, DebondedLengths Debonding)> Strands { get; init; } = Strands;

        /// <summary>
        /// The strands' across-the-width footprint in millimetres; zero where the layout holds no
        /// discrete strands.
        /// </summary>
        public double StrandFootprint_mm { get; init; } = StrandFootprint_mm;

        /// <summary>
        /// Builds the across-the-width contract from an audited strand-bearing section: the voids'
        /// bands, the strands ordered with their own debonding resolved beside each position, their
        /// across footprint taken from the system's diameter, and the section's bars.
        /// </summary>
        public static SlabAcross Of(PrecastSection section)
        {
            ArgumentNullException.ThrowIfNull(section);
            var geometry = section.Geometry;
            var width = geometry.OverallWidth;
            // A geometry without voids keeps the offset at zero, so strands and bars stay in the
            // section's own frame and the plan has no bands.
            var (minX_mm, cores) = geometry is VoidedOutlineGeometryState voided
                                         ? Voided(voided)
                                         : (0d, ImmutableArray<PlanBand>.Empty);
            var prestressing = section.Prestressing;
            var system = prestressing.System;
            var discrete = prestressing.Layout as DiscreteStrands;
            // A layout that is not discrete strands gives a zero footprint, so each strand then
            // counts as cut only at its bare position.
            var footprint = discrete is null
                                ? 0d
                                : ReinforcementOccupancy.StrandFootprint(system, discrete.IndividualStrandDiameter_mm).footprint_mm;
            // the plan contract is build-local, so the section's absolute frame recenters here.
            // Y stays absolute: a bar's side is read off the absolute centroid.
            var own = section.OwnStrands;
            // The shift is applied to the output only. Debonding is looked up at the unshifted
            // position, because own strands are matched in the section's absolute frame. A strand
            // with no own layout, or no match, gets the default debonding. The shift is uniform,
            // so ordering after it matches ordering before.
            return new SlabAcross(width, cores,
                                  prestressing.Layout
                                              .ResolvePlacements(width)
                                              .Select(placement => (Across_mm: placement.X - minX_mm,
                                                                    Debonding: own?.DebondingAt(geometry, placement.X,
                                                                                               placement.Y) ?? default))
                                              .OrderBy(strand => strand.Across_mm)
                                              .ToArray()
                                              .ToImmutableArray(),
                                  footprint)
            {
                // Bars take the same offset as the strands so both share the left edge. The
                // comparison is strict, so a bar exactly at the centroid is flagged as not above.
                Bars = section.Reinforcement
                              .Bars
                              .Select(bar => new PlanBar(bar.X - minX_mm, bar.Diameter, bar.Y > geometry.CentroidY_mm))
                              .ToArray()
                              .ToImmutableArray()
            };
        }

        private static (double MinX_mm, ImmutableArray<PlanBand> Bands) Voided(VoidedOutlineGeometryState voided)
        {
            var polygon = voided.Resolve()
                                .Polygon;
            // The polygon is in metres and the plan is in millimetres. For example, a MinX of -0.6
            // gives an offset of -600, and a hole spanning -0.4 to -0.2 becomes the band 200 to
            // 400.
            var minX_mm = polygon.EnvelopeInternal.MinX * 1000d;
            // Each void is reduced to the x-extent of its bounding box. Overlapping boxes are not
            // merged, and no holes gives an empty set of bands.
            var bands = polygon.Holes
                               .Select(hole => hole.EnvelopeInternal)
                               .Select(box => new PlanBand(box.MinX * 1000d - minX_mm, box.MaxX * 1000d - minX_mm))
                               .OrderBy(band => band.From_mm)
                               .ToArray()
                               .ToImmutableArray();
            return (minX_mm, bands);
        }

        /// <summary>
        /// The count of strands the cut <paramref name="block"/> crosses, each taken at its
        /// across-the-width footprint.
        /// </summary>
        public int StrandsCutBy(PrecastCutBlock block) =>
            Strands.Count(strand => block.Cuts(strand.Across_mm, this.StrandFootprint_mm));

        /// <summary>
        /// The count of this section's bars the cut <paramref name="block"/> crosses.
        /// </summary>
        public int BarsCutBy(PrecastCutBlock block) =>
            this.Bars.Count(bar => block.Cuts(bar.Y_mm, bar.Diameter_mm));

        /// <summary>
        /// The section's bars across the width, in millimetres from the section's left edge, each
        /// flagged where it lies above the centroid.
        /// </summary>
        public ImmutableArray<PlanBar> Bars { get; init; } = ImmutableArray<PlanBar>.Empty;
    }
}
