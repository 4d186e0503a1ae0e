using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// The reading floor of the forces page's small loads, shared with the results summary so
/// the two pages agree on which values show as zero.
/// </summary>
public static class ForcesPagePrecision
{
    /// <summary>
    /// Values below this magnitude display as zero.
    /// </summary>
    public const double ShownAsZeroBelow = 0.05; // kN

    /// <summary>
    /// True when the value displays as zero, including an exact zero.
    /// </summary>
    public static bool ShowsAsZero(double value) => Math.Abs(value) < ShownAsZeroBelow;
}
