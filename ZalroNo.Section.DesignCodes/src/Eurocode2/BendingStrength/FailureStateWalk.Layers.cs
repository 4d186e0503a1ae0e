using System.Diagnostics;
using System.Globalization;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

public static partial class FailureStateWalk
{
    /// <summary>
    /// Two layers share a depth when their depths agree within this many metres.
    /// </summary>
    private const double SameLayerDepthMargin = 1e-6;

    /// <summary>
    /// The bar and strand layers of a section, grouped by depth and law, with the grades that name their laws.
    /// </summary>
    private sealed partial record Layers
    {
        public static Layers Of(UltimateStateTerms terms, Length sectionDepth, IReadOnlySet<Guid> barsInTheLinksBend)
        {
            var bars = Clustered(terms.Bars, ShareABarLayer).OrderBy(layer => layer[0].DepthFromCompressionFace.Meters).ToList();

            var strands = Clustered(terms.BondedStrands, ShareABondedLayer)
                .Select(g => (StrandLayer)new StrandLayer.Bonded(g[0].DepthFromCompressionFace, g))
                .Concat(Clustered(terms.UnbondedStrands, ShareAnUnbondedLayer)
                    .Select(g => (StrandLayer)new StrandLayer.Unbonded(g[0].DepthFromCompressionFace, g)))
                .OrderBy(layer => layer.Depth.Meters)
                .ToList();

            var barGrades = bars.Select(layer => LawKey(layer[0].Bar.Material.StressStrainProfile)).Distinct().ToList();
            // Only bonded layers name strand grades. Null parameters are dropped by
            // OfType<object>, and Distinct uses the parameters' own equality.
            var strandGrades = strands.OfType<StrandLayer.Bonded>()
                .Select(layer => Curve(layer.Terms[0].Strand.Material.StressStrainProfile)?.Parameters)
                .OfType<object>().Distinct().ToList();
            // Tags follow depth order, since both lists come from depth-ordered layers. A bar key
            // equal to a strand key would make ToDictionary throw.
            var grades = barGrades.Select((key, i) => new Grade(key, GradeTag("s", i, barGrades.Count)))
                .Concat(strandGrades.Select((key, i) => new Grade(key, GradeTag("p", i, strandGrades.Count))))
                .ToDictionary(grade => grade.Key);

            return new Layers(bars, strands, grades, CornersInTheBendBesideARow(bars, sectionDepth, barsInTheLinksBend));
        }

        /// <summary>
        /// The bar layers in a link's bend that lie beside a layer outside the bend: within half their summed diameters of its depth, and further from the nearer face than it.
        /// </summary>
        private static HashSet<List<UltimateBarTerm>> CornersInTheBendBesideARow(
            List<List<UltimateBarTerm>> bars, Length sectionDepth, IReadOnlySet<Guid> barsInTheLinksBend)
        {
            // A layer whose members are not all BarGeom bars is never in the bend.
            bool InTheBend(List<UltimateBarTerm> layer) =>
                layer.All(t => t.Bar.Geom is BarGeom bar && barsInTheLinksBend.Contains(bar.BarId));

            // For a 0.5 m section, a layer at 0.45 m lies 0.05 m from the nearer face.
            double FromTheNearerFace(List<UltimateBarTerm> layer) =>
                Math.Min(layer[0].DepthFromCompressionFace.Meters,
                    (sectionDepth - layer[0].DepthFromCompressionFace).Meters);

            // The depth gap must be strictly less than half the summed diameters. For 20 mm and 16
            // mm bars that is 18 mm.
            bool BesideARow(List<UltimateBarTerm> layer) =>
                InTheBend(layer) &&
                bars.Any(other => !InTheBend(other) &&
                    Math.Abs((layer[0].DepthFromCompressionFace - other[0].DepthFromCompressionFace).Meters) <
                    (layer[0].Bar.Diameter + other[0].Bar.Diameter).Meters / 2 &&
                    FromTheNearerFace(layer) > FromTheNearerFace(other));

            // Layers are lists and are matched by reference, so lookups must pass the very list
            // instances held in Bars.
            return bars.Where(BesideARow).ToHashSet<List<UltimateBarTerm>>(ReferenceEqualityComparer.Instance);
        }

        public bool BarsShareASize(PerMetreUnits units) =>
            Bars.Count > 1 &&
                CountsReadTheirUnit(Bars.Select(l => l.Count), units) &&
                OneValue(Bars.SelectMany(l => l).Select(t => t.Bar.Area.SquareMillimeters), 0);

        public bool StrandsShareASize(PerMetreUnits units) =>
            Strands.Count > 1 &&
                CountsReadTheirUnit(Strands.Select(MemberCount), units) &&
                OneValue(Strands.SelectMany(AreasOf).Select(a => a.SquareMillimeters), 0);

        public bool StrandsShareADepth =>
            Strands.Count > 1 && OneValue(Strands.Select(l => l.Depth.Meters), SameLayerDepthMargin, 0);

        /// <summary>
        /// Only bonded layers are compared. With unbonded layers alone the list is empty, so All
        /// yields true.
        /// </summary>
        public bool StrandsShareAPrestress =>
            Strands.Count > 1 && OneValue(Bonded.Select(l => l.Terms[0].Strand.Material.PrestressStress.Pascals), 0);

        public bool StrandsShareAPrestrain =>
            StrandsShareAPrestress &&
                Bonded.Select(l => Curve(l.Terms[0].Strand.Material.StressStrainProfile)?.Parameters).Distinct().Count() == 1;

        public bool StrandsShareADecompressionStrain =>
            Strands.Count > 1 && OneValue(Bonded.Select(l => l.Terms[0].CompressionPositiveDecompressionStrain), DecompressionStrainFloor);

        private IEnumerable<StrandLayer.Bonded> Bonded => Strands.OfType<StrandLayer.Bonded>();

        private static int MemberCount(StrandLayer layer) => AreasOf(layer).Count();

        private static IEnumerable<Area> AreasOf(StrandLayer layer) => layer switch
        {
            StrandLayer.Bonded bonded => bonded.Terms.Select(t => t.Strand.Area),
            StrandLayer.Unbonded unbonded => unbonded.Terms.Select(t => t.Strand.Area),
            _ => throw new UnreachableException($"Unhandled strand layer '{layer.GetType().Name}'."),
        };

        /// <summary>
        /// In per-metre units, sizes compare only where every layer holds a single member.
        /// </summary>
        private static bool CountsReadTheirUnit(IEnumerable<int> counts, PerMetreUnits units) =>
            !units.IsPerMetre || counts.All(n => n == 1);

        /// <summary>
        /// Whether every value agrees with the first, within the given absolute and relative tolerances.
        /// </summary>
        private static bool OneValue(IEnumerable<double> values, double absolute, double relative = 1e-6)
        {
            // The values are listed once so that the first can serve as the reference. An empty
            // sequence agrees.
            var all = values.ToList();
            return all.All(v => Agrees(v, all[0], relative, absolute));
        }

        private static string GradeTag(string steel, int ordinal, int count) =>
            count == 1 ? steel : string.Create(CultureInfo.InvariantCulture, $"{steel}{ordinal + 1}");

        /// <summary>
        /// Puts each term into the first layer it shares, or into a new layer, keeping the order of first appearance.
        /// </summary>
        private static List<List<T>> Clustered<T>(IEnumerable<T> terms, Func<T, T, bool> shareALayer)
        {
            var layers = new List<List<T>>();
            foreach (var term in terms)
            {
                // Each term is tested against only a layer's first member, so grouping is not
                // transitive. With a 1e-6 m margin, depths 0, 0.8e-6 and 1.6e-6 m make two layers,
                // because the third lies 1.6e-6 m from the first.
                var layer = layers.Find(layer => shareALayer(layer[0], term));
                if (layer is null) layers.Add([term]);
                else layer.Add(term);
            }
            return layers;
        }

        /// <summary>
        /// Bars share a layer at one depth and with one bar law.
        /// </summary>
        private static bool ShareABarLayer(UltimateBarTerm a, UltimateBarTerm b) =>
            SameDepth(a.DepthFromCompressionFace, b.DepthFromCompressionFace) &&
                Equals(LawKey(a.Bar.Material.StressStrainProfile), LawKey(b.Bar.Material.StressStrainProfile));

        /// <summary>
        /// Bonded strands share a layer at one depth, with one strand law, one prestressing stress, and one decompression strain within an absolute floor.
        /// </summary>
        private static bool ShareABondedLayer(UltimateBondedStrandTerm a, UltimateBondedStrandTerm b) =>
            SameDepth(a.DepthFromCompressionFace, b.DepthFromCompressionFace) &&
                SameStrandLaw(a.Strand.Material.StressStrainProfile, b.Strand.Material.StressStrainProfile) &&
                Agrees(a.Strand.Material.PrestressStress.Pascals, b.Strand.Material.PrestressStress.Pascals) &&
                Agrees(a.CompressionPositiveDecompressionStrain, b.CompressionPositiveDecompressionStrain, 1e-6, DecompressionStrainFloor);

        /// <summary>
        /// Unbonded strands share a layer at one depth and with one ultimate stress.
        /// </summary>
        private static bool ShareAnUnbondedLayer(UltimateUnbondedStrandTerm a, UltimateUnbondedStrandTerm b) =>
            SameDepth(a.DepthFromCompressionFace, b.DepthFromCompressionFace) &&
                Agrees(UltimateStress(a), UltimateStress(b));

        private static double UltimateStress(UltimateUnbondedStrandTerm term) =>
            term.TensionPositiveForce.Newtons / term.Strand.Area.SquareMeters;

        /// <summary>
        /// Two capped laws agree on their underlying law and their cap; a capped law never matches an uncapped one.
        /// </summary>
        private static bool SameStrandLaw(StressStrainProfile a, StressStrainProfile b) =>
            (a is AnchorageCappedStrandProfile capA && b is AnchorageCappedStrandProfile capB)
                ? Equals(LawKey(capA.Law), LawKey(capB.Law)) && Agrees(capA.Cap.Pascals, capB.Cap.Pascals)
                : a is not AnchorageCappedStrandProfile && b is not AnchorageCappedStrandProfile && Equals(LawKey(a), LawKey(b));

        /// <summary>
        /// 1e-6 m is 0.001 mm.
        /// </summary>
        private static bool SameDepth(Length a, Length b) => Agrees(a.Meters, b.Meters, 0, SameLayerDepthMargin);
    }
}
