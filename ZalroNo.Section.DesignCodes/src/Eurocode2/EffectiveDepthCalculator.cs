using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2
{
    /// <summary>
    /// Effective depth and tension-side reinforcement of concrete sections for the
    /// bending and shear checks.
    /// </summary>
    public static class EffectiveDepthCalculator
    {
        /// <summary>
        /// Per-section cache of the concrete extents: min X, max X, min Y, max Y (metres).
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ConcreteSection, double[]> ConcreteFaces = new();

        /// <summary>
        /// Effective depth of a concrete section.
        /// </summary>
        /// <param name="section">Concrete section.</param>
        /// <returns>The effective depth d from <see cref="CalculateTensile(ConcreteSection)"/>.</returns>
        public static UnitsNet.Length Calculate(ConcreteSection section)
        {
            return CalculateTensile(section).D;
        }

        ///<summary>
        /// Effective depth for a concrete section under the given actions.
        /// Uses <see cref="ConcreteSection.PartitionTensionBars"/> to find the net-tension bars.
        /// </summary>
        /// <param name="section">Concrete section.</param>
        /// <param name="N">Axial force.</param>
        /// <param name="M_x">Bending moment about the X axis (out-of-plane, Vy shear).</param>
        /// <param name="M_y">Bending moment about the Y axis (in-plane, Vx shear).</param>
        /// <returns>Partition <c>(D, A_s, Pieces)</c> for the net-tension rebars.</returns>
        public static TensionPartition CalculateTensile(ConcreteSection section, Force N, Torque M_x,
                                                        Torque M_y = default(Torque))
        {
            return section.PartitionTensionBars(N, M_x, M_y);
        }

        /// <summary>
        /// Effective depth and tension steel area from the reinforcement below the elastic
        /// centroid. On a prestressed section the bars are taken first and, when none lies
        /// below the centroid, the bonded strands. When no piece lies below the centroid the
        /// whole reinforcement set is used.
        /// </summary>
        /// <param name="section">The concrete section to inspect.</param>
        /// <returns>
        /// Effective depth <c>d</c>, tension steel area <c>A_s</c> and the pieces used. A section
        /// without any reinforcement gets <c>0.9·h</c> with zero area and no pieces.
        /// </returns>
        public static TensileReinforcement CalculateTensile(ConcreteSection section)
        {
            var centroid = section.ElasticCentroid;
            // Only the pieces are kept and the flag is dropped, so a set lying wholly above the
            // centroid still gives the depth to its own centroid. A null result means there is no
            // reinforcement at all, and the default tuple then carries null pieces.
            var tensile = TensionSideSet(section, g => g.Centroid.Y < centroid.Y)
                .GetValueOrDefault().pieces;
            // The fallback is d = 0.9·h, so a 500 mm deep section gives 450 mm.
            if (tensile is null)
                return new TensileReinforcement(CalculateSectionDepth(section) * 0.9,
                                                Area.Zero,
                [ ]);

            return FromPartition(section, tensile);
        }

        /// <summary>
        /// Effective depth over the bars only, taking the bars below the elastic centroid.
        /// </summary>
        /// <param name="section">The concrete section to inspect.</param>
        /// <returns><c>null</c> when no bar but at least one bonded strand lies below the
        /// centroid; the depth to all bars when none lies below it; <c>0.9·h</c> for a section
        /// without any reinforcement.</returns>
        public static TensileReinforcement? CalculateTensileBars(ConcreteSection section)
        {
            var centroid = section.ElasticCentroid;
            var reinforcement = section.LumpedReinforcementGeometries
                                       .Select(r => r.Geom)
                                       .ToList();
            // The comparison is strict, so a bar exactly at centroid height is not counted as
            // tension steel.
            var tensile = reinforcement.Where(g => g.Centroid.Y < centroid.Y).ToList();
            if (tensile.Count > 0)
                return FromPartition(section, tensile);

            // The tension below the centroid is carried by strands only.
            if (section.BondedStrandGeometries.Any(s => s.Geom.Centroid.Y < centroid.Y))
                return null;

            // No steel below the centroid: the depth is taken to the centroid of all bars.
            if (reinforcement.Count > 0)
                return FromPartition(section, reinforcement);

            return new TensileReinforcement(CalculateSectionDepth(section) * 0.9,
                                            Area.Zero,
                                            [ ]);
        }

        /// <summary>
        /// The reinforcement on the side selected by <paramref name="onTensionSide"/>, flagged
        /// <c>true</c>, or the whole set flagged <c>false</c> when nothing qualifies. On a
        /// prestressed section the bars are tried first, then the bonded strands.
        /// <c>null</c> when the section has no reinforcement at all.
        /// </summary>
        private static (List<CPGeom> pieces, bool onTensionSide)? TensionSideSet(ConcreteSection section,
                                                                                Func<CPGeom, bool> onTensionSide)
        {
            // On a prestressed section the order is bars on the tension side first, then strands.
            // Once strands exist, bars elsewhere are never mixed in, and when no strand is on the
            // tension side all strands are returned, flagged false. A prestressed section without
            // strands falls through to the pooled set below.
            if (section is PrestressedSection)
            {
                var bars = section.LumpedReinforcementGeometries
                                  .Select(r => r.Geom)
                                  .Where(onTensionSide)
                                  .ToList();
                if (bars.Count > 0)
                    return (bars, true);

                var strands = section.BondedStrandGeometries.Select(s => s.Geom).ToList();
                if (strands.Count > 0)
                {
                    var tensileStrands = strands.Where(onTensionSide).ToList();
                    return tensileStrands.Count > 0 ? (tensileStrands, true) : (strands, false);
                }
            }

            // On a section that is not prestressed, bars and strands are pooled before the side
            // test.
            List<CPGeom> reinforcement = [
                .. section.LumpedReinforcementGeometries.Select(r => r.Geom),
                .. section.BondedStrandGeometries.Select(s => s.Geom),
            ];
            // Null signals that there is no reinforcement at all.
            if (reinforcement.Count == 0)
                return null;

            var tensile = reinforcement.Where(onTensionSide).ToList();
            return tensile.Count > 0 ? (tensile, true) : (reinforcement, false);
        }

        /// <summary>
        /// The shear tensile partition with the maximum fibre in compression.
        /// </summary>
        public static ShearTensilePartition? CalculateShearTensilePartition(ConcreteSection section, ShearAxis axis)
            => CalculateShearTensilePartition(section, axis, true);

        /// <summary>
        /// Whether the maximum concrete fibre sits in compression for this shear plane:
        /// Vx reads <paramref name="M_y"/>, Vy reads <paramref name="M_x"/>, and a
        /// non-negative moment compresses the maximum fibre.
        /// </summary>
        public static bool CompressesMaxFibre(ShearAxis axis, Torque M_x, Torque M_y)
        {
            var bias = axis == ShearAxis.Vx ? M_y : M_x;
            // A zero moment counts as compressing the maximum fibre.
            return bias.NewtonMeters >= 0.0;
        }

        public static ShearTensilePartition? CalculateShearTensilePartition(
            ConcreteSection section, ShearAxis axis, bool compressionAtMaxFibre)
        {
            // The reinforced partition is null only when the section has no bars and no bonded
            // strands.
            ShearTensilePartition? partition = ReinforcedShearTensilePartition(section, axis, compressionAtMaxFibre);
            if (partition is not null)
                return partition;

            // No reinforcement at all: 0.9 of the concrete extent along the shear direction.
            if (axis != ShearAxis.Vx)
                return new ShearTensilePartition(CalculateSectionDepth(section) * 0.9, Area.Zero,
                                                 compressionAtMaxFibre,
                                                 ShearLeverArmOrigin.Shortcut);

            // The Vx fallback takes 0.9 of the concrete extent along X, so a 300 mm wide section
            // gives 270 mm. The Vy branch above applies the same rule along Y.
            partition = new ShearTensilePartition((0.9 * ConcreteExtent(section, ShearAxis.Vx)).Meters(),
                                                  Area.Zero,
                                                  compressionAtMaxFibre,
                                                  ShearLeverArmOrigin.Shortcut);
            return partition;
        }

        /// <summary>
        /// The axis's own partition over its reinforcement with the maximum fibre in
        /// compression, or <c>null</c> when the section has no reinforcement.
        /// </summary>
        public static ShearTensilePartition? ReinforcedShearTensilePartition(ConcreteSection section, ShearAxis axis)
            => ReinforcedShearTensilePartition(section, axis, true);

        /// <summary>
        /// Of both compression senses, the partition with tension-side steel
        /// (<c>A_sl &gt; 0</c>) and the smaller effective depth <c>D</c>; <c>null</c> when
        /// neither sense has steel on its tension side.
        /// </summary>
        public static ShearTensilePartition? ShallowerSenseWithTensionSideSteel(ConcreteSection section, ShearAxis axis)
        {
            var senses = new[] { true, false };
            var candidates = senses
                .Select(s => ReinforcedShearTensilePartition(section, axis, s))
                .Where(p => p is not null && p.A_sl.SquareMillimeters > 0.0);
            // MinBy returns null when neither sense has tension-side steel. On equal depths it
            // keeps the first entry, which is the sense with the maximum fibre compressed.
            return candidates.MinBy(p => p!.D);
        }

        private static ShearTensilePartition? ReinforcedShearTensilePartition(
            ConcreteSection section, ShearAxis axis, bool compressionAtMaxFibre)
        {
            if (axis == ShearAxis.Vx)
                return ReinforcedPartitionForVx(section, compressionAtMaxFibre);
            else
                return ReinforcedPartitionForVy(section, compressionAtMaxFibre);
        }

        /// <summary>
        /// Vy partition: the tension side lies below the elastic centroid when the maximum
        /// fibre is compressed, above it otherwise.
        /// </summary>
        private static ShearTensilePartition? ReinforcedPartitionForVy(ConcreteSection section, bool compressionAtMaxFibre)
        {
            var centroidY = section.ElasticCentroid.Y;
            var tensionSide = TensionSideSet(section,
                                             g => compressionAtMaxFibre
                                                  ? g.Centroid.Y < centroidY
                                                  : g.Centroid.Y > centroidY);
            // Null only when the section has neither bars nor bonded strands.
            if (tensionSide is null)
                return null;

            (List<CPGeom> pieces, bool onTensionSide) = tensionSide.Value;
            return TensionSidePartition(section, pieces, onTensionSide, ShearAxis.Vy, compressionAtMaxFibre);
        }

        /// <summary>
        /// The tension-side partition over a rebar set: A<sub>sl</sub> is the set's own
        /// area when it lies in tension, and zero when the set does not lie on the
        /// tension side.
        /// </summary>
        private static ShearTensilePartition TensionSidePartition(ConcreteSection section,
                                                                   List<CPGeom> pieces,
                                                                   bool onTensionSide,
                                                                   ShearAxis axis,
                                                                   bool compressionAtMaxFibre)
        {
            var b = section;
            List<(Point Point, Area Area)> reinforcement = [ ];
            reinforcement.AddRange(pieces.Select(g => (g.Centroid, g.Area)));
            var PartlyAnchored = PartlyAnchoredTension.Of(pieces);
            var projected = ProjectShearPartition(b, reinforcement, axis, ShearLeverArmOrigin.Shortcut, compressionAtMaxFibre, PartlyAnchored);
            // The depth still comes from the given set, but A_sl is zeroed when that set is not on
            // the tension side, so no steel is credited to tension.
            return onTensionSide
                   ? projected
                   : new ShearTensilePartition(projected.D, Area.Zero,
                                               compressionAtMaxFibre,
                                               projected.LeverArmOrigin);
        }

        /// <summary>
        /// Vx partition over bars and bonded strands: the tension side lies left of the
        /// elastic centroid when the maximum fibre is compressed, right of it otherwise.
        /// </summary>
        private static ShearTensilePartition? ReinforcedPartitionForVx(ConcreteSection section, bool compressionAtMaxFibre)
        {
            var centroidX = section.ElasticCentroid.X.Meters;
            List<CPGeom> reinforcement = [
                .. section.LumpedReinforcementGeometries.Select(r => r.Geom),
                .. section.BondedStrandGeometries.Select(s => s.Geom),
            ];
            if (reinforcement.Count == 0)
                return null;

            // Unlike Vy, Vx does not try bars before strands on a prestressed section; both are
            // pooled. Pieces exactly at the centroid count on neither side.
            var tensile = reinforcement
                         .Where(g => compressionAtMaxFibre
                                     ? Along(ShearAxis.Vx, g.Centroid) < centroidX
                                     : Along(ShearAxis.Vx, g.Centroid) > centroidX)
                         .ToList();
            return tensile.Count == 0
                   ? TensionSidePartition(section, reinforcement, false, ShearAxis.Vx, compressionAtMaxFibre)
                   : TensionSidePartition(section, tensile, true, ShearAxis.Vx, compressionAtMaxFibre);
        }

        /// <summary>
        /// Partition over a given net-tension set, with the compressed face taken from the
        /// moments' sign.
        /// </summary>
        /// <exception cref="InvalidOperationException">The set is empty.</exception>
        public static ShearTensilePartition ProjectShearPartition(ConcreteSection section, IReadOnlyList<CPGeom> reinforcement,
                                                                  ShearAxis axis, Torque M_x, Torque M_y)
        {
            // An empty set would give 0/0 for the centroid and a NaN depth, so it is rejected here
            // instead.
            if (reinforcement.Count == 0)
                throw new InvalidOperationException(
                    "ProjectShearPartition requires a non-empty net-tension set; guard the call with NetTensionReinforcement.HasNetTension.");

            return ProjectShearPartition(section,
                                         reinforcement.Select(g => (g.Centroid, g.Area)).ToList(),
                                         axis,
                                         ShearLeverArmOrigin.Shortcut,
                                         CompressesMaxFibre(axis, M_x, M_y),
                                         PartlyAnchoredTension.Of(reinforcement));
        }

        /// <summary>
        /// Depth of the Vy tension-side steel (bars and bonded strands) for the sign of
        /// <paramref name="M_x"/>, or <c>null</c> when no steel lies on that side.
        /// </summary>
        public static Length? TensionSideDepth(ConcreteSection section, Torque M_x)
        {
            // Only M_x is read here. A non-negative M_x puts the tension side below the centroid,
            // and steel exactly at the centroid is excluded.
            var sagging = CompressesMaxFibre(ShearAxis.Vy, M_x, Torque.Zero);
            var centroid = section.ElasticCentroid.Y;
            var reinforcement = section.LumpedReinforcementGeometries.Select(r => r.Geom)
                                       .Concat(section.BondedStrandGeometries.Select(s => s.Geom))
                                       .Where(g => sagging ? g.Centroid.Y < centroid : g.Centroid.Y > centroid)
                                       .Select(g => (g.Centroid, g.Area))
                                       .ToList();
            return reinforcement.Count == 0
                   ? null
                   : ProjectShearPartition(section, reinforcement, ShearAxis.Vy, ShearLeverArmOrigin.Shortcut, sagging).D;
        }

        /// <summary>
        /// The partition calculation: A<sub>sl</sub> is the reinforcement's total area and
        /// the depth is the distance of its centroid from the compressed face along the
        /// shear direction.
        /// </summary>
        internal static ShearTensilePartition ProjectShearPartition(
            ConcreteSection section, IReadOnlyList<(Point Point, Area Area)> reinforcement,
            ShearAxis axis, ShearLeverArmOrigin origin, bool compressionAtMaxFibre)
            => ProjectShearPartition(section, reinforcement, axis, origin, compressionAtMaxFibre, ImmutableArray<PartlyAnchoredTension>.Empty);

        /// <summary>
        /// <see cref="ProjectShearPartition(ConcreteSection, IReadOnlyList{ValueTuple{Point, Area}}, ShearAxis, ShearLeverArmOrigin, bool)"/>
        /// that additionally stores the set's partly-anchored structure.
        /// </summary>
        internal static ShearTensilePartition ProjectShearPartition(
            ConcreteSection section, IReadOnlyList<(Point Point, Area Area)> reinforcement,
            ShearAxis axis, ShearLeverArmOrigin origin, bool compressionAtMaxFibre,
            ImmutableArray<PartlyAnchoredTension> partlyAnchored)
        {
            // Reinforcement centroid along the shear direction.
            var totalArea = reinforcement.Sum(g => g.Area.SquareMeters);
            // This is the area-weighted position. For example, 314 mm² at 0.05 m and 628 mm² at
            // 0.10 m give (314·0.05 + 628·0.10)/942 ≈ 0.083 m. A set whose total area is zero
            // yields NaN.
            var alongFace = reinforcement.Sum(g => g.Area.SquareMeters * Along(axis, g.Point)) / totalArea;

            return new(DepthFromCompressedFace(section, axis, compressionAtMaxFibre, alongFace),
                       totalArea.SquareMeters(),
                       compressionAtMaxFibre,
                       origin,
                       partlyAnchored);
        }

        /// <summary>
        /// Distance of a position along the shear direction from the compressed face of
        /// the concrete section.
        /// </summary>
        internal static Length DepthFromCompressedFace(ConcreteSection section, ShearAxis axis,
                                                        bool compressionAtMaxFibre, double along)
        {
            // The extents are computed once per section instance and reused after that. The table
            // holds the section weakly, so the cache does not keep it alive.
            var faces = ConcreteFaces.GetValue(section, FacesOf);
            // Index layout matches FacesOf: Vx reads 0 or 1, Vy reads 2 or 3, and the +1 picks the
            // maximum face when the maximum fibre is compressed. With Y faces at 0 and 0.5 m and
            // steel at 0.05 m, compression at the maximum fibre gives 0.5 − 0.05 = 0.45 m, and the
            // other sense gives 0.05 − 0 = 0.05 m.
            var face = faces[(axis == ShearAxis.Vx ? 0 : 2) + (compressionAtMaxFibre ? 1 : 0)];
            return (compressionAtMaxFibre ? face - along : along - face).Meters();
        }

        /// <summary>
        /// The concrete extent along both shear directions, in one pass:
        /// min X, max X, min Y, max Y.
        /// </summary>
        /// <exception cref="InvalidOperationException">The section has no concrete points.</exception>
        private static double[] FacesOf(ConcreteSection section)
        {
            var x = new double[4];
            var any = false;
            foreach (var geom in section.ConcreteGeometries)
                foreach (var point in geom.Points)
                {
                    var px = Along(ShearAxis.Vx, point);
                    var py = Along(ShearAxis.Vy, point);
                    // The any flag seeds all four extents from the first point, so no infinity
                    // sentinels are needed.
                    if (!any || px < x[0]) x[0] = px;
                    if (!any || px > x[1]) x[1] = px;
                    if (!any || py < x[2]) x[2] = py;
                    if (!any || py > x[3]) x[3] = py;
                    any = true;
                }

            // Raised when the section has no concrete points at all.
            if (!any)
                throw new InvalidOperationException("Sequence contains no elements");

            return x;
        }

        /// <summary>
        /// A point's position along a shear direction: Vx projects to the X axis, Vy
        /// projects to the Y axis, both reported in metres.
        /// </summary>
        internal static double Along(ShearAxis axis, Point p)
            => axis == ShearAxis.Vx ? p.X.Meters : p.Y.Meters;

        /// <summary>
        /// Depth from the compressed face of the bars on the compression side of the
        /// elastic centroid, taken at their area-weighted centroid along the shear
        /// direction, or <c>null</c> when no bar lies on that side.
        /// </summary>
        public static Length? CompressionSideDepth(ConcreteSection section, ShearAxis axis, bool compressionAtMaxFibre)
        {
            // Only bars are considered here, not strands. The side is the opposite of the tension
            // side, and bars exactly at the centroid are excluded.
            var centroid = Along(axis, section.ElasticCentroid);
            var compressionSide = section.LumpedReinforcementGeometries.Select(r => r.Geom)
                                         .Where(g => compressionAtMaxFibre
                                                     ? Along(axis, g.Centroid) > centroid
                                                     : Along(axis, g.Centroid) < centroid)
                                         .ToList();
            if (compressionSide.Count == 0)
                return null;

            var total = compressionSide.Sum(g => g.Area.SquareMeters);
            var along = compressionSide.Sum(g => g.Area.SquareMeters * Along(axis, g.Centroid)) / total;
            return DepthFromCompressedFace(section, axis, compressionAtMaxFibre, along);
        }

        /// <summary>
        /// Cumulative tension sets: bars and bonded strands ordered from the deepest, each
        /// entry holding the area-weighted depth (mm) from the compressed face and the
        /// cumulative area (mm²) of the pieces so far.
        /// </summary>
        public static IReadOnlyList<EstimatedTensionSet> NeutralAxisTensionSets(
            ConcreteSection section, ShearTensilePartition partition, ShearAxis axis)
        {
            Func<Point, double> along = p => axis == ShearAxis.Vx ? p.X.Meters : p.Y.Meters;
            var faces = section.ConcreteGeometries.SelectMany(g => g.Points).Select(along).ToList();
            // The face is found here directly rather than from the cached extents. A section
            // without concrete points makes Max or Min throw.
            var face = partition.CompressionAtMaxFibre ? faces.Max() : faces.Min();

            // Every bar and bonded strand is taken whatever its side, and depth is an absolute
            // distance from the face. The sort is stable, so equal depths keep bars ahead of
            // strands.
            var bars = section.LumpedReinforcementGeometries.Select(r => r.Geom)
                              .Concat(section.BondedStrandGeometries.Select(s => s.Geom))
                              .Select(g => (Depth: Math.Abs(face - along(g.Centroid)).Meters().Millimeters,
                                            Area: g.Area.SquareMillimeters))
                              .OrderByDescending(b => b.Depth)
                              .ToList();

            var result = new List<EstimatedTensionSet>();
            var a1 = 0.0;
            var depthWeightedArea = 0.0;
            // Each entry holds the running area-weighted depth. Bars of 314 mm² at 450 mm and 400
            // mm give (450, 314) and then (425, 628). A section without steel gives an empty list.
            foreach (var bar in bars)
            {
                a1 += bar.Area;
                depthWeightedArea += bar.Area * bar.Depth;
                result.Add(new(depthWeightedArea / a1, a1));
            }

            return result;
        }

        /// <summary>
        /// Effective depth from the top concrete fibre to the centroid of the given pieces,
        /// with their total area.
        /// </summary>
        private static TensileReinforcement FromPartition(ConcreteSection section, List<CPGeom> tensile)
        {
            var centroid = CalculateReinforcementCentroid(tensile);
            // Depth is always measured from the topmost concrete Y, whatever the sense of bending,
            // so only the Y axis matters here. With the top at 0.5 m and the steel centroid at
            // 0.05 m, d = 0.45 m.
            var depth = (section.ConcreteGeometries.SelectMany(g => g.Points).Max(p => p.Y.Meters)
                         - centroid.Meters).Meters();
            var area = Area.FromSquareMeters(tensile.Sum(g => g.Area.SquareMeters));
            return new TensileReinforcement(depth, area, tensile);
        }

        /// <summary>
        /// Extent of the concrete along a shear direction, in metres.
        /// </summary>
        internal static double ConcreteExtent(ConcreteSection section, ShearAxis axis)
        {
            var min = double.PositiveInfinity;
            var max = double.NegativeInfinity;
            foreach (var geom in section.ConcreteGeometries)
                foreach (var point in geom.Points)
                {
                    var along = Along(axis, point);
                    min = Math.Min(min, along);
                    max = Math.Max(max, along);
                }

            // With no concrete points this returns negative infinity rather than throwing.
            return max - min;
        }

        private static Length CalculateSectionDepth(ConcreteSection section)
        {
            return ConcreteExtent(section, ShearAxis.Vy).Meters();
        }

        private static Length CalculateReinforcementCentroid(List<CPGeom> reinforcement)
        {
            // The centroid is taken along Y only, matching the Y-only depth in FromPartition.
            var totalArea = reinforcement.Sum(g => g.Area.SquareMeters);
            return (reinforcement.Sum(g => g.Area.SquareMeters * g.Centroid.Y.Meters) / totalArea).Meters();
        }

        /// <summary>
        /// Effective depth, tension steel area and the reinforcement pieces they come from.
        /// </summary>
        public readonly record struct TensileReinforcement(Length D, Area A_s, IReadOnlyList<CPGeom> Pieces);
    }
}
