using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.WPF.Helpers;

public sealed record DimensionRenderResult(FrameworkElement Label, List<Line> Lines);

/// <summary>
/// Shared renderer for placement-dimension <see cref="DimensionLineData"/>:
/// two extension lines, the dimension line and its two ticks, plus one
/// value-only label, all on a canvas.
/// </summary>
public static class DimensionLineRenderer
{
    /// <summary>
    /// Adds five lines and then the label to the canvas, and returns them all so the caller can
    /// find or remove exactly what this call drew.
    /// </summary>
    public static DimensionRenderResult RenderToCanvas(
        Canvas canvas,
        DimensionLineData data,
        Brush brush,
        Brush? bgBrush = null,
        double strokeThickness = 0.75,
        double fontSize = 12,
        string? tag = null)
    {
        // Filled in drawing order: top extension, bottom extension, dimension line, top tick,
        // bottom tick.
        var lines = new List<Line>(5);

        var extTop = new Line
        {
            X1 = data.ExtensionLineTopStart.X, Y1 = data.ExtensionLineTopStart.Y,
            X2 = data.ExtensionLineTopEnd.X, Y2 = data.ExtensionLineTopEnd.Y,
            Stroke = brush, StrokeThickness = strokeThickness
        };
        canvas.Children.Add(extTop);
        lines.Add(extTop);

        var extBottom = new Line
        {
            X1 = data.ExtensionLineBottomStart.X, Y1 = data.ExtensionLineBottomStart.Y,
            X2 = data.ExtensionLineBottomEnd.X, Y2 = data.ExtensionLineBottomEnd.Y,
            Stroke = brush, StrokeThickness = strokeThickness
        };
        canvas.Children.Add(extBottom);
        lines.Add(extBottom);

        var dimLine = new Line
        {
            X1 = data.DimensionLineStart.X, Y1 = data.DimensionLineStart.Y,
            X2 = data.DimensionLineEnd.X, Y2 = data.DimensionLineEnd.Y,
            Stroke = brush, StrokeThickness = strokeThickness
        };
        canvas.Children.Add(dimLine);
        lines.Add(dimLine);

        var tickTop = new Line
        {
            X1 = data.TickTopStart.X, Y1 = data.TickTopStart.Y,
            X2 = data.TickTopEnd.X, Y2 = data.TickTopEnd.Y,
            Stroke = brush, StrokeThickness = strokeThickness
        };
        canvas.Children.Add(tickTop);
        lines.Add(tickTop);

        var tickBottom = new Line
        {
            X1 = data.TickBottomStart.X, Y1 = data.TickBottomStart.Y,
            X2 = data.TickBottomEnd.X, Y2 = data.TickBottomEnd.Y,
            Stroke = brush, StrokeThickness = strokeThickness
        };
        canvas.Children.Add(tickBottom);
        lines.Add(tickBottom);

        var textBlock = new TextBlock
        {
            Text = data.LabelText,
            FontSize = fontSize,
            FontWeight = FontWeight.FromOpenTypeWeight(500),
            // The shared label font, the same one the label measurer uses.
            FontFamily = DimensionLabelMeasurer.LabelFontFamily
        };
        // Label ink comes from the themed DimensionTextBrush resource, not
        // from the line brush.
        textBlock.SetResourceReference(TextBlock.ForegroundProperty, "DimensionTextBrush");
        // Tabular digits, so label widths do not depend on the digits shown.
        Typography.SetNumeralAlignment(textBlock, FontNumeralAlignment.Tabular);
        // With a background brush, the Border's padding widens the label by 8 and heightens it by
        // 4 around the text, and the measured size below includes that padding.
        FrameworkElement labelElement = bgBrush is not null
            ? new Border
            {
                Background = bgBrush,
                Padding = new Thickness(4, 2, 4, 2),
                CornerRadius = new CornerRadius(3),
                Child = textBlock
            }
            : textBlock;

        // Angles within 0.1 degree of zero count as horizontal and get no transform at all.
        if (Math.Abs(data.LabelAngle) > 0.1)
        {
            labelElement.RenderTransform = new RotateTransform(data.LabelAngle);
        }

        // An infinite size gives the label's natural, unwrapped size. RenderTransform does not
        // take part in layout, so these are the unrotated width and height.
        labelElement.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        double labelWidth = labelElement.DesiredSize.Width;
        double labelHeight = labelElement.DesiredSize.Height;

        // Centre over the anchor point. Vertical text rotates -90° about the
        // element's top-left origin, so shift by height and width to put its
        // centre there.
        if (Math.Abs(data.LabelAngle + 90) < 0.1)
        {
            // Example: a label 40 wide and 16 high anchored at (100, 50) gets left 92 and top 70.
            // After the -90° turn about its top-left corner it spans x 92..108 and y 30..70,
            // centred on the anchor.
            Canvas.SetLeft(labelElement, data.LabelPosition.X - (labelHeight / 2.0));
            Canvas.SetTop(labelElement, data.LabelPosition.Y + (labelWidth / 2.0));
        }
        else
        {
            Canvas.SetLeft(labelElement, data.LabelPosition.X - (labelWidth / 2.0));
            Canvas.SetTop(labelElement, data.LabelPosition.Y - (labelHeight / 2.0));
        }

        if (tag is not null)
        {
            labelElement.Tag = tag;
        }

        // Added after the five lines, so the label is painted over them.
        canvas.Children.Add(labelElement);

        return new DimensionRenderResult(labelElement, lines);
    }
}
