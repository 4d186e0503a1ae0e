using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// One bonded strand ultimate-state term on the current neutral-axis ray.
/// </summary>
public sealed record UltimateBondedStrandTerm(
    StrandGeometry Strand,
    Length DepthFromCompressionFace,
    double CompressionPositivePlaneStrain,
    double PrestressStrain,
    double CompressionPositiveDecompressionStrain,
    double CompressionPositiveTotalStrain,
    Force TensionPositiveForce);
