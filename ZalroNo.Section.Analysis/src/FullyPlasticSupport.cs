namespace ZalroNo.Section.Analysis;

using System.Buffers;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using NetTopologySuite.Geometries;

/// <summary>
/// The unbonded steel's <b>ultimate</b> law and the concrete's <b>fully plastic state</b>,
/// in dimensionless form, prepared once so the loop that walks the neutral-axis line can
/// vary it cheaply for one fixed set of actions.
/// Scope is fixed on construction: the support exists only for a section with no bonded
/// strand and no meshed steel, where the lumped bars are the only steel at all.
/// </summary>
/// <remarks>
/// The fully plastic state is a pair of <i>independent</i> statements rather than a valid
/// strain/stress state: each constituent is at its largest stress of either sign, wherever the
/// strain allows.
/// </remarks>
public sealed partial class FullyPlasticSupport
{
    /// <summary>
    /// How many evenly spaced strains <see cref="LargestStresses"/> samples over a law's strain
    /// interval, besides its stored and kink strains: a law can carry interior peaks the stored
    /// layers do not sit on.
    /// </summary>
    private const int StrainSamples = 400;

    /// <summary>
    /// Each lumped bar's dimensionless X offset from the elastic centroid.
    /// </summary>
    private readonly double[] _barXi;

    /// <summary>
    /// Each lumped bar's dimensionless Y offset from the elastic centroid.
    /// </summary>
    private readonly double[] _barZeta;

    /// <summary>
    /// Each lumped bar's area times the largest stress magnitude of its law.
    /// </summary>
    private readonly double[] _barForce_N;

    /// <summary>
    /// The concrete pieces' dimensionless outlines and fully plastic forces.
    /// </summary>
    private readonly ConcreteOutline[] _concrete;

    /// <summary>
    /// The vertex count of the longest concrete outline.
    /// </summary>
    private readonly int _longestRing;

    /// <summary>
    /// The radius used to dimensionless every point of the outlines and bar coordinates, i.e the
    /// largest offset from the elastic-centroid.
    /// </summary>
    public double Radius_m { get; }

    private FullyPlasticSupport(
        double[] barXi,
        double[] barZeta,
        double[] barForce_N,
        ConcreteOutline[] concrete,
        double radius_m)
    {
        // The arrays are kept as given, not copied. Of always passes freshly built ones that
        // nothing else holds.
        _barXi = barXi;
        _barZeta = barZeta;
        _barForce_N = barForce_N;
        _concrete = concrete;
        Radius_m = radius_m;
        // DefaultIfEmpty keeps Max from throwing when there are no concrete pieces, leaving a
        // longest ring of zero.
        _longestRing = concrete.Select(c => c.Xi.Length).DefaultIfEmpty(0).Max();
    }

    /// <summary>
    /// The support for a section of unbonded concrete and steel, or <c>null</c> when it adds
    /// nothing: a section that is already prestressed, whose steel is bonded or carried
    /// inside a mesh, that has no lumped bars, or whose concrete has no extent.
    /// </summary>
    /// <remarks>
    /// <paramref name="concreteStrengthFloor_Pa"/> is the profile's strength, as in
    /// <see cref="AnalysisProfile.BuildJobGeometry"/>: a concrete law whose own compressive
    /// ultimate sits below it is lifted to the floor before use, so that the law used for the
    /// support agrees with the one used for the solve's bounds.
    /// </remarks>
    public static FullyPlasticSupport? Of(ConcreteSection section, double concreteStrengthFloor_Pa)
    {
        // Bonded strand or meshed steel would add steel this support does not model. Without
        // lumped bars there is no steel to support.
        if (section is PrestressedSection
            || section.BondedStrandGeometries.Count != 0
            || section.AllGeometries.Any(g => g.Material is Steel && g.Material.IsMeshed)
            || section.LumpedReinforcementGeometries.Count == 0)
        {
            return null;
        }

        // All offsets are taken from the elastic centroid, so the dimensionless origin (0, 0) is
        // that centroid.
        var xc = section.ElasticCentroid.X.Meters;
        var yc = section.ElasticCentroid.Y.Meters;

        var concrete = section.ConcreteGeometries
            .Select(g => (Shell: g.Polygon.Shell.Coordinates, Law: UltimateLaw(g.Material)))
            .ToList();

        /* | The largest offset of any concrete vertex from the elastic centroid: dividing by it
         * | scales the whole section down to one that is ~1 wide |  */
        var radius_m = concrete
            .SelectMany(o => o.Shell)
            .Select(p => Math.Max(Math.Abs(p.X - xc), Math.Abs(p.Y - yc)))
            .DefaultIfEmpty(0)
            .Max();

        // A zero radius means there are no concrete vertices, or they all sit on the centroid.
        // Dividing by it would give infinities or NaN.
        if (radius_m <= 0)
        {
            return null;
        }

        // Coordinates scale by 1/radius, so areas scale by 1/radius². Multiplying a stress by
        // radius² turns a dimensionless area into a force. With radius 0.3 m and 30 MPa, that is
        // 2.7 MN per unit of dimensionless area.
        var area = radius_m * radius_m;
        var outlines = concrete.Select(o =>
        {
            var (compression, tension) = LargestStresses(o.Law);

            /* | A ring's first vertex is repeated as the last, to close it; the repeat is dropped |  */
            var loop = o.Shell.Take(o.Shell.Length - 1).ToArray();

            // Only the compressive side is lifted to the profile's strength floor; tension keeps
            // the law's own value.
            return new ConcreteOutline(
                loop.Select(p => (p.X - xc) / radius_m).ToArray(),
                loop.Select(p => (p.Y - yc) / radius_m).ToArray(),
                Math.Max(compression, concreteStrengthFloor_Pa) * area,
                tension * area);
        }).ToArray();

        var bars = section.LumpedReinforcementGeometries;

        // Each bar takes the larger magnitude of either sign, so a bar's force assumes its
        // stronger side whichever way it is strained.
        return new FullyPlasticSupport(
            bars.Select(b => (b.Centroid.X.Meters - xc) / radius_m).ToArray(),
            bars.Select(b => (b.Centroid.Y.Meters - yc) / radius_m).ToArray(),
            bars.Select(b => b.Area.SquareMeters * LargestMagnitude(b.Material.StressStrainProfile))
                .ToArray(),
            outlines,
            radius_m);
    }

    /// <summary>
    /// The law a material's fibre follows once it takes its largest stress: the ultimate-state
    /// profile for concrete, and the material's own profile otherwise.
    /// </summary>
    private static StressStrainProfile UltimateLaw(IMaterial material) =>
        material is Concrete concrete
            ? concrete.UltimateStressStrainProfile
            : material.StressStrainProfile;

    /// <summary>
    /// A law's largest magnitude over the strains it spans, however it got it: a chord of two
    /// cut points does not know the stress at their midpoint, and steel can be defined with a
    /// hardening or damage <i>toe</i> whose linear segments meet above zero at a kink.
    /// </summary>
    private static double LargestMagnitude(StressStrainProfile law)
    {
        var (compression, tension) = LargestStresses(law);

        return Math.Max(compression, tension);
    }

    /// <summary>
    /// A law's largest compressive stress and largest tensile stress, each as a positive magnitude.
    /// </summary>
    private static (double Compression, double Tension) LargestStresses(
        StressStrainProfile law)
    {
        // Min and Max order the interval whichever sign convention puts one ultimate strain above
        // the other.
        var lowest = Math.Min(law.UltimateTensileStrain, law.UltimateCompressiveStrain);
        var highest = Math.Max(law.UltimateTensileStrain, law.UltimateCompressiveStrain);

        /* | The stored strains and kinks, plus an even sample across the interval, each kept
         * | only within the law's ultimate strains |  */
        var loop = law.UniqueStrains
            .Concat(law.KinkStrains)
            .Concat(Enumerable.Range(0, StrainSamples + 1)
                .Select(i => lowest + ((highest - lowest) * i / StrainSamples)))
            .Where(e => e >= lowest && e <= highest);

        // Starting at zero means a law that never reaches one sign reports zero for it, never a
        // negative magnitude.
        var compression = 0d;
        var tension = 0d;

        foreach (var e in loop)
        {
            var stress = law.StressInPascals(e);

            // Positive stress counts as compression and negative as tension.
            compression = Math.Max(compression, stress);
            tension = Math.Max(tension, -stress);
        }

        return (compression, tension);
    }

    /// <summary>
    /// One concrete piece's outline in dimensionless coordinates, with its fully plastic
    /// compressive and tensile forces.
    /// </summary>
    /// <remarks>
    /// Carried as raw arrays rather than a <see cref="Polygon"/>, so the loop can be clipped
    /// in scratch spans without allocating.
    /// </remarks>
    private sealed record ConcreteOutline(
        double[] Xi,
        double[] Zeta,
        double Compression,
        double Tension)
    {
        /// <summary>
        /// The integral of the linear field <c>axial - aboutX * zeta - aboutY * xi</c> over
        /// the part of the outline the clip keeps, floored at zero.
        /// </summary>
        /// <remarks>Zero when the clip leaves fewer than three vertices.</remarks>
        public double Lever(
            double axial,
            double aboutX,
            double aboutY,
            Span<double> scratch,
            int capacity)
        {
            // Scratch must hold six blocks of capacity doubles, and capacity must be at least the
            // vertex count.
            var count = Xi.Length;

            var outline = scratch[..capacity];
            var zeta = scratch.Slice(capacity, capacity);
            var residual = scratch.Slice(2 * capacity, capacity);

            // The clipped outline is read back from these spans, so the stored arrays are copied
            // in rather than handed over.
            Xi.CopyTo(outline);
            Zeta.CopyTo(zeta);

            for (var i = 0; i < count; i++)
            {
                // This is the linear field's value at each vertex. The clip cuts the outline where
                // it crosses zero.
                residual[i] = (axial - (aboutX * Zeta[i])) - (aboutY * Xi[i]);
            }

            var clipped = LinearTriangularElement.ClipPolygon(
                outline,
                zeta,
                residual,
                count,
                0d,
                true,
                scratch.Slice(3 * capacity, capacity),
                scratch.Slice(4 * capacity, capacity),
                scratch.Slice(5 * capacity, capacity));

            // Fewer than three vertices enclose no area.
            if (clipped < 3)
            {
                return 0d;
            }

            // Moments are taken about (0, 0), the elastic centroid. This lets the linear field's
            // integral split into A and the two first moments.
            var moments = ZalroNo.Section.DomainObjects.Geometry.PolygonSecondMoments.RingMoments(
                outline[..clipped],
                zeta[..clipped],
                0d,
                0d);

            // Q_v pairs with the zeta term and Q_u with the xi term. The floor keeps rounding from
            // giving a small negative result.
            return Math.Max(
                0d,
                (axial * moments.A) - (aboutX * moments.Q_v) - (aboutY * moments.Q_u));
        }
    }
}
