using ZalroNo.Section.Core.Visualization;
using System.Windows.Markup;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The shared zoom ladder and the formatter that renders a camera magnification
/// as a percentage. Both the viewport toolbar's readout and its rung labels
/// derive from <see cref="Format"/> alone, so they can never drift apart.
/// </summary>
public static class ZoomPresets
{
    /// <summary>The descending zoom ladder (1.0 = 100%).</summary>
    public static IReadOnlyList<double> Ladder { get; } = [4, 2, 1, 0.75, 0.5, 0.25];

    /// <summary>Two scales within half a percent are the same preset.</summary>
    public const double CurrentTolerance = 0.005;

    /// <summary>Renders a magnification as a percentage. The readout face and the rung labels are this one function.</summary>
    public static string Format(double scale) => SectionFitMath.FormatZoomPercentage(scale);

    /// <summary>Whether <paramref name="scale"/> is destined for the rung at <paramref name="preset"/>.</summary>
    public static bool IsCurrent(double scale, double preset) =>
        Math.Abs(scale - preset) <= CurrentTolerance;

    /// <summary>
    /// Parses a typed percentage ("150", "150%") into a magnification fraction.
    /// Tolerates a plain or narrow no-break space before the percent sign.
    /// </summary>
    public static bool TryParsePercentage(string? text, out double scale)
    {
        // On failure scale is 0, so callers must check the return value.
        scale = 0;
        var trimmed = text?.Trim().TrimEnd('%', ' ', '\u202F');
        // Zero and negative percentages are rejected.
        if (!TypedNumber.TryParse(trimmed, out var percentage) || percentage <= 0)
        {
            return false;
        }
        // For example, 150 becomes 1.5.
        scale = percentage / 100.0;
        return true;
    }
}
