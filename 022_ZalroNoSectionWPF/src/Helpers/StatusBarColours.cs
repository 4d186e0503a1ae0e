using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Theming;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

public static class StatusBarColours {
    /// <summary>
    /// Failed and Unstable share the failure colour. A status not listed here throws
    /// SwitchExpressionException, as there is no default arm.
    /// </summary>
    public static Color Dot(AnalysisStatus status) => status switch {
        AnalysisStatus.Incomplete => UtilizationPalette.Warning,
        AnalysisStatus.Completed  => UtilizationPalette.Safe,
        AnalysisStatus.Stale      => UtilizationPalette.Neutral,
        AnalysisStatus.Failed     => UtilizationPalette.Failure,
        AnalysisStatus.Unstable   => UtilizationPalette.Failure,
    };
}
