using TriangleNet.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A field vertex: a location and the scalar value at it.
/// </summary>
public readonly record struct FieldVertex(double X, double Y, double Value);

/// <summary>Three field vertices; equal vertices give equal triangles.</summary>
public readonly record struct FieldTriangle(FieldVertex A, FieldVertex B, FieldVertex C);
