using ZalroNo.UI.Charts.Theming;
using LiveChartsCore.SkiaSharpView.Painting;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// Application-facing extension to the shared chart theme service used by this section calculator.
/// </summary>
public interface ISectionChartTheme : IChartThemeService
{
    /// <summary>
    /// The interface extends IChartThemeService, so an implementation serves both the shared chart
    /// paints and these section ones.
    /// </summary>
    SolidColorPaint CreateReadingLabelPaint();

    /// <summary>
    /// True when the section diagrams' resistance/demand curves fill with their area tone.
    /// </summary>
    bool GradesCurveArea { get; }
}
