#pragma warning disable CA1716 // `Engine` namespace — applicability-engine reading.

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// The resolved closed-link cage's facts — the transverse leg's geometric span.
/// </summary>
public sealed record PlacedLinkCage(double TransverseLegSpan_mm);
