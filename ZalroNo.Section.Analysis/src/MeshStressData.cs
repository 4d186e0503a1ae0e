/*
 * Pairs one stress per mesh vertex, in Pascals, with that mesh's vertex coordinates in metres,
 * indexed alike. MeshVertexCoordinates.Of reads vertices in the mesh's enumeration order, so
 * stress arrays must follow that same order. Both constructors reject arrays whose lengths differ.
 */
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.NumericExtensions;
using System;
using TriangleNet.Meshing;
using TriangleNet.Geometry;
using Point = ZalroNo.Section.DomainObjects.Geometry.Point;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// Stress heat-map data: one stress value in Pascals per mesh vertex, paired with the
/// vertex coordinates of the mesh it was computed on.
/// </summary>
public sealed class MeshStressData
{
    private readonly MeshVertexCoordinates _coordinates;
    private readonly double[] _pascals;

    internal MeshStressData(MeshVertexCoordinates coordinates, double[] pascals, IMesh mesh)
    {
        // Only lengths are checked; which stress belongs to which vertex is fixed by array
        // position alone.
        if (pascals.Length != coordinates.Count)
        {
            throw new ArgumentException(
                $"{pascals.Length} stresses cannot be paired with {coordinates.Count} vertex coordinates.",
                nameof(pascals));
        }

        _coordinates = coordinates;
        _pascals = pascals;
        Mesh = mesh;
    }

    /// <summary>Pairs the Pascal stresses with the mesh's own vertex coordinates.</summary>
    public static MeshStressData OverMeshVertices(IMesh mesh, double[] pascals) => new(MeshVertexCoordinates.Of(mesh), pascals, mesh);

    public IMesh Mesh { get; }

    public int Count => _pascals.Length;

    /// <summary>
    /// Read-only view for outside callers; PascalsArray hands internal code the same array, so
    /// writes through it show up here.
    /// </summary>
    public ReadOnlySpan<double> Pascals => _pascals;

    internal double[] PascalsArray => _pascals;

    internal ReadOnlySpan<double> Xs => _coordinates.Xs;

    internal ReadOnlySpan<double> Ys => _coordinates.Ys;

    internal Point LocationAt(int index) => _coordinates.LocationAt(index);
}

/// <summary>Vertex coordinates of a mesh, in metres, as parallel arrays.</summary>
internal sealed class MeshVertexCoordinates
{
    private MeshVertexCoordinates(double[] xs, double[] ys)
    {
        if (xs.Length != ys.Length)
        {
            throw new ArgumentException(
                $"{xs.Length} x coordinates cannot be paired with {ys.Length} y coordinates.",
                nameof(ys));
        }

        Xs = xs;
        Ys = ys;
    }

    public static MeshVertexCoordinates Of(IMesh mesh)
    {
        // Arrays are sized from Vertices.Count and filled in enumeration order, so index i is the
        // i-th vertex enumerated.
        var xs = new double[mesh.Vertices.Count];
        var ys = new double[xs.Length];

        var index = 0;
        foreach (var vertex in mesh.Vertices)
        {
            xs[index] = vertex.X;
            ys[index] = vertex.Y;
            index++;
        }

        return new MeshVertexCoordinates(xs, ys);
    }

    public static MeshVertexCoordinates Of(double[] xs, double[] ys) => new(xs, ys);

    public double[] Xs { get; }

    public double[] Ys { get; }

    public int Count => Xs.Length;

    /// <summary>
    /// Wraps the stored metre values into a Point through the Meters extension.
    /// </summary>
    public Point LocationAt(int index) => new(Xs[index].Meters(), Ys[index].Meters());
}
