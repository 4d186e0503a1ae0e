namespace ZalroNo.Section.Core.Services;

/// <summary>
/// An infinite neutral-axis depth, as the section carries it: UnitsNet refuses an infinite quantity, so
/// the section (ZalroNo.Section.Analysis) and the envelope plateaus use ±10¹⁵⁰ m for "no neutral axis in reach".
/// </summary>
public static class UnboundedDepth
{
    /// <summary>The depth, in metres, standing for an infinite one.</summary>
    public const double Meters = 1e150;

    /// <summary>Whether a depth in metres stands for an infinite one (or is one).</summary>
    public static bool IsUnbounded_m(double depth_m) => !double.IsFinite(depth_m) || Math.Abs(depth_m) >= Meters;

    /// <summary>Whether a depth in millimetres stands for an infinite one (or is one).</summary>
    public static bool IsUnbounded_mm(double depth_mm) => IsUnbounded_m(depth_mm / 1000);
}
