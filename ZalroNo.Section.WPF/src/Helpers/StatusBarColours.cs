using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Theming;
using System.Windows.Media;

namespace ZalroNo.Section.WPF.Helpers;

public static class StatusBarColours {
    /// <summary>
    /// A status not listed here throws SwitchExpressionException, as there is no default arm.
    /// </summary>
    public static Color Dot(AnalysisStatus status) => status switch {
        AnalysisStatus.ChecksNotComputed    => UtilizationPalette.Warning,
        AnalysisStatus.UpToDate             => UtilizationPalette.Safe,
        AnalysisStatus.NothingToAnalyse     => UtilizationPalette.Neutral,
        AnalysisStatus.SectionCannotBeBuilt => UtilizationPalette.Failure,
        AnalysisStatus.Calculating          => UtilizationPalette.Neutral,
    };
}
