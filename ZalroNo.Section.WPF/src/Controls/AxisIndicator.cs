using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using ReactiveUI;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The small pair of axes in a preview's corner: the horizontal axis pointing right and the vertical axis pointing
/// up, each named by the axis convention in force, redrawn when the convention changes.
/// </summary>
public sealed class AxisIndicator : FrameworkElement
{
    private const double ArmLength = 28;
    private const double Head = 4;
    private IDisposable? _following;

    public AxisIndicator()
    {
        Width = 48;
        Height = 48;
        IsHitTestVisible = false;
        Loaded += (_, _) => _following ??= AxisLabels.LabelsChanged
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => InvalidateVisual());
        Unloaded += (_, _) =>
        {
            _following?.Dispose();
            _following = null;
        };
    }

    protected override void OnRender(DrawingContext context)
    {
        var ink = TryFindResource("TextFillColorSecondaryBrush") as Brush ?? Brushes.Gray;
        var pen = new Pen(ink, 1.25);
        var origin = new Point(8, ActualHeight - 8);
        var right = new Point(origin.X + ArmLength, origin.Y);
        var up = new Point(origin.X, origin.Y - ArmLength);
        context.DrawLine(pen, origin, right);
        context.DrawLine(pen, right, new Point(right.X - Head, right.Y - Head));
        context.DrawLine(pen, right, new Point(right.X - Head, right.Y + Head));
        context.DrawLine(pen, origin, up);
        context.DrawLine(pen, up, new Point(up.X - Head, up.Y + Head));
        context.DrawLine(pen, up, new Point(up.X + Head, up.Y + Head));

        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        var typeface = new Typeface(DimensionLabelMeasurer.LabelFontFamily, FontStyles.Italic, FontWeights.Medium, FontStretches.Normal);
        FormattedText Letter(string text) => new(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, typeface, 11, ink, pixelsPerDip);
        var horizontal = Letter(AxisLabels.HorizontalAxis.ToUpperInvariant());
        var vertical = Letter(AxisLabels.VerticalAxis.ToUpperInvariant());
        context.DrawText(horizontal, new Point(right.X + 2, right.Y - horizontal.Height / 2));
        context.DrawText(vertical, new Point(up.X - vertical.Width / 2, up.Y - vertical.Height - 1));
    }
}
