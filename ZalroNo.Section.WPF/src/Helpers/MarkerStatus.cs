/*
 * Turns a nullable utilization percent into tooltip text, a utilization band and a Skia fill;
 * FillFor reuses BandFor, so colour and band share one threshold rule.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Theming;
using SkiaSharp;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Marker status presentation rules: the named
/// utilization percent for tooltips and the marker's band fill for
/// the bubble chart (colour-independent alongside the faint band
/// backdrops).
/// </summary>
internal static class MarkerStatus
{
    /// <summary>
    /// A null percent stays null through the lifted division, and whenever BendingUtilization
    /// returns null the fixed fallback text is shown instead.
    /// </summary>
    public static string NamedUtilization(double? utilizationPercent)
        => InteractionChartCopy.BendingUtilization(utilizationPercent / 100)
           ?? "no bending capacity in this direction";

    public static UtilizationBand BandFor(double? utilizationPercent, double warning, double failure)
    {
        if (!utilizationPercent.HasValue)
        {
            return UtilizationBand.Neutral;
        }

        double ratio = utilizationPercent.Value / 100.0;

        // The thresholds are ratios, tested failure first and inclusively: 85% with warning 0.8
        // and failure 1.0 gives 0.85, so Warning; exactly 100% gives Fail.
        return ratio >= failure ? UtilizationBand.Fail
            : ratio >= warning ? UtilizationBand.Warning
            : UtilizationBand.Safe;
    }

    public static SKColor FillFor(double? utilizationPercent, double warning, double failure)
        => BandFor(utilizationPercent, warning, failure) switch
        {
            UtilizationBand.Safe => UtilizationPalette.Safe.AsSkColor(),
            UtilizationBand.Warning => UtilizationPalette.Warning.AsSkColor(),
            UtilizationBand.Fail => UtilizationPalette.Failure.AsSkColor(),
            _ => UtilizationPalette.Neutral.AsSkColor(),
        };
}
