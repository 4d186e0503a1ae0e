using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A cross-section's tension field at one strain state: the bars in tension, the effective depth, the tension area,
/// the neutral axis angle, and whether the section has net tension, is wholly tensile or has concrete in tension.
/// Computed by
/// <see cref="PlaneStressAnalyser.ComputeTensionPartitionAtStrainState(StrainState, int)"/>.
/// </summary>
public readonly record struct TensionPartition(
    IReadOnlyList<CPGeom> Bars,
    Length EffectiveDepth,
    Area TensionArea,
    Angle NeutralAxisAngle,
    bool HasNetTension,
    bool IsWhollyTensile,
    bool HasConcreteTension)
{
    /// <summary>The ids of the bars in tension.</summary>
    public IReadOnlySet<Guid> BarIds => Bars.OfType<BarGeom>().Select(b => b.BarId).ToHashSet();
}
