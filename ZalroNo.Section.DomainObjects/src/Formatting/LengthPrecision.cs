using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// The millimetre floor below which a length is displayed as zero, so converged solver
/// residue does not read as a real height. The results page and the calculation share it.
/// </summary>
public static class LengthPrecision
{
    /// <summary>
    /// Lengths below this many millimetres display as zero.
    /// </summary>
    public const double ShownAsZeroBelowMillimetres = 0.05;

    /// <summary>
    /// True when the length displays as zero, including an exact zero.
    /// </summary>
    public static bool ShowsAsZero(Length length) => Math.Abs(length.Millimeters) < ShownAsZeroBelowMillimetres;
}
