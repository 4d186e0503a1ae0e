using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// One mild-steel ultimate-state term on the current neutral-axis ray.
/// </summary>
public sealed record UltimateBarTerm(
    RebarGeometry Bar,
    Length DepthFromCompressionFace,
    double CompressionPositiveStrain,
    Force TensionPositiveForce);
