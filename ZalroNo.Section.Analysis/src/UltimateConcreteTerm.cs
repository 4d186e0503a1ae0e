using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The factored concrete-stress resultant of an ultimate-limit-state flexure analysis — its
/// magnitude, line of action, and the fraction of the rectangular stress block it used.
/// </summary>
public sealed record UltimateConcreteTerm(
    /// <summary>
    /// The <b>tension-positive</b> signed magnitude of the compression resultant <c>C</c>, always
    /// <c>≤ 0</c>.
    /// </summary>
    Force TensionPositiveForce,
    /// <summary>
    /// The depth from the compression face to the resultant <c>C</c>'s line of action (≥ 0).
    /// </summary>
    Length ResultantDepthFromCompressionFace,
    double PlateauFactor
);
