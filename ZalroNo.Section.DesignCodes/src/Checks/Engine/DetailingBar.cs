#pragma warning disable CA1716 // `Engine` namespace — applicability-engine reading.

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>One reinforcement bar — centroid and diameter.</summary>
public sealed record DetailingBar(Guid Id, double X, double Y, double Diameter_mm);
