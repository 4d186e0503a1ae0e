using System.Globalization;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization.StrainForce;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Measures the strain-force diagram's labels as they are drawn: the figure font at 12 em, medium weight, at the
/// display's pixels per dip, so the renderer leaves each label the room it takes.
/// </summary>
public static class StrainForceDiagramLabelMeasurer
{
    private const double EmSize = 12d;

    public static MeasureLabel At(double pixelsPerDip)
    {
        var typeface = new Typeface(DimensionLabelMeasurer.LabelFontFamily, FontStyles.Normal, FontWeights.Medium, FontStretches.Normal);
        return text =>
        {
            var formatted = new FormattedText(text ?? string.Empty, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                typeface, EmSize, Brushes.Black, pixelsPerDip);
            return new Size(formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        };
    }
}
