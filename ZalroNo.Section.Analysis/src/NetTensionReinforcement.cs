using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     Reinforcement points together with whether they carry net tension.
/// </summary>
public readonly record struct NetTensionReinforcement(
    IReadOnlyList<CPGeom> Reinforcement,
    bool HasNetTension);
