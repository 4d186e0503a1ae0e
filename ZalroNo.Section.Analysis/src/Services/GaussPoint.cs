using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;

namespace ZalroNo.Section.Analysis.Services;

/// <summary>A single reduced-integration sample (weight + barycentric coordinates) on a triangle element.</summary>
public record struct GaussPoint(double Weight, double xi, double eta);
