using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// One unbonded strand ultimate-state term using the reporter strain chain.
/// </summary>
public sealed record UltimateUnbondedStrandTerm(
    StrandGeometry Strand,
    Length DepthFromCompressionFace,
    Force TensionPositiveForce);
