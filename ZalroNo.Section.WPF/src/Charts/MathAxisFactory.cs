/*
 * Builds a themed MathAxis in one call. Every paint comes from the supplied theme service, and the
 * optional name, separators and fixed limits are applied as given.
 */
using ZalroNo.UI.Charts.Theming;
using LiveChartsCore.SkiaSharpView;

namespace ZalroNo.Section.WPF.Charts;
public static class MathAxisFactory
{
    /// <summary>
    /// Creates a math axis. The name may hold inline LaTeX notation, e.g. $v_p$.
    /// </summary>
    public static MathAxis Create(
        IChartThemeService theme,
        string? name = null,
        bool showSeparators = false,
        double? minLimit = null,
        double? maxLimit = null,
        double textSize = 12)
    {
        // A null name gives an empty Name and no name paint. Tick marks always get a null paint,
        // and separators get a paint only when they are shown.
        return new MathAxis()
        {
            Name = name ?? string.Empty,
            TextSize = textSize,
            NameTextSize = textSize,
            NamePaint = name is null ? null : theme.CreateAxisNamePaint(),
            LabelsPaint = theme.CreateAxisLabelPaint(),
            ZeroPaint = theme.CreateZeroLinePaint(),
            SeparatorsPaint = showSeparators ? theme.CreateSeparatorPaint() : null,
            ShowSeparatorLines = showSeparators,
            TicksPaint = null,
            MinLimit = minLimit,
            MaxLimit = maxLimit
        };
    }
}
