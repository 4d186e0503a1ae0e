/*
 * Builds the concrete part of a cracked section once, then integrates elastic moments for any
 * strain plane. The constructor flattens every concrete ring's vertices into shared coordinate
 * arrays, records where each ring and geometry sits in them, and computes the reinforcement
 * moments up front. Integrate copies each ring into a pooled scratch buffer, keeps only the part
 * with strain at or above zero, and sums ring moments per geometry, scaled by that geometry's
 * modulus. Integrate works only until Dispose returns the buffer to the pool.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using NetTopologySuite.Geometries;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The concrete part of the decompression section model: each concrete geometry paired
/// with its material modulus, clipped against the tension exclusion, and the reinforcement
/// additions.
/// </summary>
internal sealed class CrackedCompressionZone : IDisposable
{
    /// <summary>
    /// X coordinates of all concrete rings, concatenated in geometry order and then ring order; _y
    /// matches index for index.
    /// </summary>
    private readonly double[] _x;

    private readonly double[] _y;

    private readonly RingSlice[] _rings;

    private readonly GeometryFrame[] _geometries;

    private readonly ElasticMoments[] _reinforcement;

    /// <summary>
    /// Twice the longest ring's vertex count, so each scratch section has room for a clipped ring
    /// that gains vertices where edges cross zero strain.
    /// </summary>
    private readonly int _ringCapacity;

    private double[]? _scratch;

    /// <param name="concreteGeometries">
    /// The concrete geometries, in the given order — it fixes the order the moments are
    /// summed in.
    /// </param>
    /// <param name="reinforcementGeometries">
    /// The reinforcement geometries, in the given order.
    /// </param>
    public CrackedCompressionZone(IReadOnlyList<CPGeom> concreteGeometries, IReadOnlyList<CPGeom> reinforcementGeometries)
    {
        // The first pass only counts, so the flat arrays can be allocated at their exact size; for
        // example, a rectangle with one four-sided hole gives 8 vertices, 2 rings and a longest
        // ring of 4.
        var vertices = 0;
        var rings = 0;
        var longest = 0;
        foreach (var geometry in concreteGeometries)
        {
            var polygon = geometry.Polygon;
            for (var r = 0; r <= polygon.NumInteriorRings; r++)
            {
                var count = VertexCount(Ring(polygon, r));
                vertices += count;
                rings++;
                longest = Math.Max(longest, count);
            }
        }

        _x = new double[vertices];
        _y = new double[vertices];
        _rings = new RingSlice[rings];
        _geometries = new GeometryFrame[concreteGeometries.Count];

        var vertex = 0;
        var ringIndex = 0;
        for (var g = 0; g < concreteGeometries.Count; g++)
        {
            var geometry = concreteGeometries[g];
            var polygon = geometry.Polygon;
            // Local moments are taken about the envelope centre and moved to the global origin by
            // ElasticMoments.Of.
            var envelope = polygon.EnvelopeInternal;

            _geometries[g] = new GeometryFrame(
                geometry.Material.ElasticModulus.Pascals,
                X_ref: 0.5 * (envelope.MinX + envelope.MaxX),
                Y_ref: 0.5 * (envelope.MinY + envelope.MaxY),
                FirstRing: ringIndex,
                RingCount: polygon.NumInteriorRings + 1);

            for (var r = 0; r <= polygon.NumInteriorRings; r++)
            {
                var ring = Ring(polygon, r);
                var coordinates = ring.CoordinateSequence;
                var count = VertexCount(ring);
                for (var i = 0; i < count; i++)
                {
                    _x[vertex + i] = coordinates.GetX(i);
                    _y[vertex + i] = coordinates.GetY(i);
                }

                _rings[ringIndex++] = new RingSlice(vertex, count);
                vertex += count;
            }
        }

        _reinforcement = new ElasticMoments[reinforcementGeometries.Count];
        for (var i = 0; i < reinforcementGeometries.Count; i++)
        {
            // Bars are integrated once here, since Integrate adds them whatever the strain plane.
            _reinforcement[i] = ElasticMoments.Of(reinforcementGeometries[i]);
        }

        _ringCapacity = 2 * longest;
        // Six equal sections of the rented array serve as the per-ring buffers; Rent may return a
        // longer array, and only the first 6 × capacity entries are used.
        _scratch = ArrayPool<double>.Shared.Rent(6 * _ringCapacity);
    }

    /// <summary>
    /// Integrates over the portion of the section where the plane compresses the concrete.
    /// </summary>
    public ElasticMoments Integrate(ElasticStrainPlane plane)
    {
        var scratch = _scratch ?? throw new ObjectDisposedException(nameof(CrackedCompressionZone));
        var c = _ringCapacity;
        var passX = scratch.AsSpan(0, c);
        var passY = scratch.AsSpan(c, c);
        var strain = scratch.AsSpan(2 * c, c);
        var dX = scratch.AsSpan(3 * c, c);
        var dY = scratch.AsSpan(4 * c, c);
        var crossed = scratch.AsSpan(5 * c, c);
        var moments = new ElasticMoments();

        foreach (var geometry in _geometries)
        {
            var integrated = new PolygonSecondMoments.LocalMoments();
            for (var r = geometry.FirstRing; r < geometry.FirstRing + geometry.RingCount; r++)
            {
                var ring = _rings[r];
                var count = ring.Count;
                // Copying keeps the stored coordinates intact, because the clip writes its output
                // over passX and passY.
                _x.AsSpan(ring.Start, count).CopyTo(passX);
                _y.AsSpan(ring.Start, count).CopyTo(passY);

                for (var i = 0; i < count; i++)
                {
                    strain[i] = plane.StrainAt(passX[i], passY[i]);
                }

                // retained is the number of vertices left after clipping; a ring entirely below
                // zero strain leaves no vertices.
                var retained = LinearTriangularElement.ClipPolygon(passX, passY, strain, count, 0, keepAtOrAbove: true, dX, dY, crossed);
                var ringMoments = PolygonSecondMoments.RingMoments(passX[..retained], passY[..retained], geometry.X_ref, geometry.Y_ref);
                // The exterior ring adds area and each interior ring is a hole, so its moments are
                // subtracted.
                integrated = r == geometry.FirstRing ? integrated + ringMoments : integrated - ringMoments;
            }

            moments += ElasticMoments.Of(integrated, geometry.E, geometry.X_ref, geometry.Y_ref);
        }

        foreach (var bars in _reinforcement)
        {
            moments += bars;
        }

        return moments;
    }

    public void Dispose()
    {
        if (_scratch is not { } scratch)
        {
            return;
        }

        // Clearing the field first makes a second Dispose a no-op and makes any later Integrate
        // throw ObjectDisposedException.
        _scratch = null;
        ArrayPool<double>.Shared.Return(scratch);
    }

    /// <summary>
    /// Index 0 is the exterior ring; index r ≥ 1 is interior ring r − 1.
    /// </summary>
    private static LineString Ring(Polygon polygon, int r)
        => r == 0 ? polygon.ExteriorRing : polygon.GetInteriorRingN(r - 1);

    /// <summary>
    /// A closed ring repeats its first point at the end, so that point is not counted; an empty
    /// ring gives zero rather than −1.
    /// </summary>
    private static int VertexCount(LineString ring) => Math.Max(0, ring.NumPoints - 1);

    /// <param name="Start">Index of the ring's first vertex in the flat coordinate arrays.</param>
    private readonly record struct RingSlice(int Start, int Count);

    /// <param name="FirstRing">Index of the geometry's exterior ring in <see cref="_rings"/>.</param>
    /// <param name="RingCount">One for the exterior ring, one per interior ring.</param>
    private readonly record struct GeometryFrame(double E, double X_ref, double Y_ref, int FirstRing, int RingCount);
}
