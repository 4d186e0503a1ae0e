namespace ZalroNo.Section.WPF.Views.PrecastElement;
using System.Windows;
using System.Windows.Media;

public sealed partial class PlotStack
{
    /// <summary>The brush of the line drawn between two rows in view; none, no line.</summary>
    public static readonly DependencyProperty DividedByProperty =
        DependencyProperty.RegisterAttached(nameof(GetDividedBy).AsSpan(3).ToString(), typeof(Brush),
            typeof(PlotStack), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static Brush? GetDividedBy(DependencyObject element) => (Brush?)element.GetValue(DividedByProperty);

    public static void SetDividedBy(DependencyObject element, Brush? value) => element.SetValue(DividedByProperty, value);

    /// <summary>A one-pixel line at each row's top but the first, where that row is in view.</summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
        base.OnRender(drawingContext);
        if (GetDividedBy(this) is not { } brush)
            return;

        var pen = new Pen(brush, 1d);
        foreach (var top in _tops.Skip(1).Select(top => top - _offset).Where(y => y > 0 && y < ActualHeight))
            drawingContext.DrawLine(pen, new Point(0, Math.Round(top) + 0.5), new Point(ActualWidth, Math.Round(top) + 0.5));
    }
}
