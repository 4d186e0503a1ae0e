using ZalroNo.Section.WPF.Theming;
using LiveChartsCore.Drawing;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>The "computed value" treatment for chart data labels: the same
/// halo plate the design dimension labels get (<see cref="DimensionCalloutPainter"/>),
/// built from the SAME theme colors, so a demand/capacity/reading label and a dimension
/// label read as one family. Replaces the flat outline the
/// section charts shipped with.
///
/// The plate fill is a chart surface, so it uses
/// <see cref="ChartSurfacePalette.LabelPlate"/> rather than the canvas the design-geometry
/// paint shares with surrounding chrome.</summary>
internal static class ChartLabelPlate
{
    /// <summary>The point-label text size shared by every chart in this module.
    /// Kept as a constant so the declutter measure — which must size a laid-out label with the
    /// SAME metrics it will be drawn with — never reads a series' default size instead.</summary>
    public const int TextSize = 12;

    /// <summary>Widest a selected-case label may grow before it wraps onto a second line (px).
    /// It is long design CODE text — e.g. "ACI 318-14 (2014) (Strength)" — that cannot be
    /// interior-placed without crossing the black-square case pointer, so
    /// it is kept inside the plot width and wraps instead.</summary>
    public const double SelectedCaseMaxWidth = 240d;

    /// <summary>
    /// A new Padding is returned on every read, so no two labels share one instance. It is 4 px
    /// left and right and 2 px top and bottom.
    /// </summary>
    public static Padding Padding => new(4, 2);

    /// <summary>
    /// Only the background is set here. Text size and padding come from TextSize and Padding on the
    /// series.
    /// </summary>
    public static void Apply(BaseLabelGeometry label, ISectionChartTheme theme)
    {
        // The plate colour is derived from the chart area fill colour read at call time. A theme
        // change therefore shows only once Apply runs again.
        label.Background = ChartSurfacePalette.LabelPlate(theme.ChartAreaFillColor);
    }
}
