/*
 * Maps utilization to a palette color. It either takes a status already known or first classifies
 * a ratio against the warning and failure thresholds. Any status other than Warning or Failure
 * gets the safe color.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Theming;

using Media = System.Windows.Media;

namespace ZalroNo.Section.WPF.Services;

public static class UtilizationCalculator
{
    /// <summary>
    /// Status to color, from the shared <see cref="UtilizationPalette"/>.
    /// </summary>
    public static Media.Color GetUtilizationColor(UtilizationStatus status) => status switch {
        UtilizationStatus.Warning => UtilizationPalette.Warning,
        UtilizationStatus.Failure => UtilizationPalette.Failure,
        _ => UtilizationPalette.Safe,
    };

    /// <summary>
    /// Classification is left to UtilizationMath; this overload only adds the color lookup.
    /// </summary>
    public static Media.Color GetUtilizationColor(double utilization, double warningThreshold, double failureThreshold) =>
        GetUtilizationColor(UtilizationMath.GetUtilizationStatus(utilization, warningThreshold, failureThreshold));
}
