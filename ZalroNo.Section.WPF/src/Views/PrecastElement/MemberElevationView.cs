/*
 * Draws the member elevation from the drawing of its own DataContext's MemberTabViewModel and
 * redraws when that drawing's Elevation changes. It publishes the geometry the charts beneath line
 * up with: Axis maps metres to x, StripBounds and CursorTop place the body, and CursorBreaks gives
 * the span label's box once a render has drawn it. A left click inside the strip raises the
 * bubbling SectionPicked event with the clicked position in metres. OnRender draws in order the
 * strip, the hatched zones, the support feet, the picked line and the span label.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The member's elevation along its span: the body on its supports, its failing zones hatched, the picked section
/// as a line. The span runs along a <see cref="MemberAxis"/> shared with the charts beneath, and a click on the
/// strip picks the section there.
/// </summary>
public sealed class MemberElevationView : FrameworkElement
{
    /// <summary>
    /// StripBottomRoom leaves space under the strip for the support feet, 10 px tall, and the span
    /// label, which starts 12 px down.
    /// </summary>
    private const double StripTop = 20;
    private const double StripBottomRoom = 28;
    private MemberDrawingViewModel? _drawing;

    /// <summary>
    /// Bubbling, so an ancestor can handle the pick without a handler on this element.
    /// </summary>
    public static readonly RoutedEvent SectionPickedEvent = EventManager.RegisterRoutedEvent(
        "SectionPicked", RoutingStrategy.Bubble, typeof(EventHandler<SectionPickedEventArgs>), typeof(MemberElevationView));

    public static readonly RoutedEvent LoadPickedEvent = EventManager.RegisterRoutedEvent(
        "LoadPicked", RoutingStrategy.Bubble, typeof(EventHandler<LoadPickedEventArgs>), typeof(MemberElevationView));

    public static readonly RoutedEvent LinkZonePickedEvent = EventManager.RegisterRoutedEvent(
        "LinkZonePicked", RoutingStrategy.Bubble, typeof(EventHandler<LinkZonePickedEventArgs>), typeof(MemberElevationView));

    public event EventHandler<SectionPickedEventArgs> SectionPicked
    {
        add => AddHandler(SectionPickedEvent, value);
        remove => RemoveHandler(SectionPickedEvent, value);
    }

    public event EventHandler<LinkZonePickedEventArgs> LinkZonePicked
    {
        add => AddHandler(LinkZonePickedEvent, value);
        remove => RemoveHandler(LinkZonePickedEvent, value);
    }

    public static readonly DependencyProperty LoadsProperty = Drawn(nameof(Loads));
    public static readonly DependencyProperty DepartureSectionsProperty = Drawn(nameof(DepartureSections));
    public static readonly DependencyProperty ArrivalSectionsProperty = Drawn(nameof(ArrivalSections));
    public static readonly DependencyProperty TendonFreeProperty = Drawn(nameof(TendonFree));
    public static readonly DependencyProperty TendonTransferProperty = Drawn(nameof(TendonTransfer));
    public static readonly DependencyProperty CriteriaSelectionProperty = Drawn(nameof(CriteriaSelection));
    public static readonly DependencyProperty CriteriaProperty = Drawn(nameof(Criteria));
    public static readonly DependencyProperty LinkZonesProperty = Drawn(nameof(LinkZones));
    /// <summary>
    /// Registered without AffectsRender, so setting it does not redraw.
    /// </summary>
    public static readonly DependencyProperty PlotScrollerProperty = DependencyProperty.Register(
        nameof(PlotScroller), typeof(ScrollViewer), typeof(MemberElevationView));

    public object? Loads { get => GetValue(LoadsProperty); set => SetValue(LoadsProperty, value); }
    public object? DepartureSections { get => GetValue(DepartureSectionsProperty); set => SetValue(DepartureSectionsProperty, value); }
    public object? ArrivalSections { get => GetValue(ArrivalSectionsProperty); set => SetValue(ArrivalSectionsProperty, value); }
    public object? TendonFree { get => GetValue(TendonFreeProperty); set => SetValue(TendonFreeProperty, value); }
    public object? TendonTransfer { get => GetValue(TendonTransferProperty); set => SetValue(TendonTransferProperty, value); }
    public object? CriteriaSelection { get => GetValue(CriteriaSelectionProperty); set => SetValue(CriteriaSelectionProperty, value); }
    public object? Criteria { get => GetValue(CriteriaProperty); set => SetValue(CriteriaProperty, value); }
    public object? LinkZones { get => GetValue(LinkZonesProperty); set => SetValue(LinkZonesProperty, value); }

    /// <summary>The scroll viewer the elevation and the charts below it scroll in together.</summary>
    public ScrollViewer? PlotScroller { get => (ScrollViewer?)GetValue(PlotScrollerProperty); set => SetValue(PlotScrollerProperty, value); }

    public MemberElevationView()
    {
        MinHeight = 96;
        Cursor = Cursors.Cross;
        // Only the element's own DataContext is read; Follow unhooks the old drawing first, so
        // repeated changes never double the handler.
        DataContextChanged += (_, _) => Follow((DataContext as MemberTabViewModel)?.Drawing);
    }

    /// <summary>The elevation drawn, from the member tab's drawing.</summary>
    public MemberElevation? Elevation => _drawing?.Elevation;

    /// <summary>Where along the width each metre of the span lies; null before the member has a length or room.</summary>
    public MemberAxis? Axis => Elevation is { } elevation ? MemberAxis.Of(this, elevation.Length_m) : null;

    /// <summary>The strip the body is drawn in, in this element's coordinates.</summary>
    public Rect? StripBounds => Axis is { } axis
        ? new Rect(axis.Left, StripTop, axis.Span, Math.Max(1, ActualHeight - StripTop - StripBottomRoom))
        : null;

    /// <summary>Where the cursor over the plots starts: the strip's top.</summary>
    public double? CursorTop => StripBounds?.Top;

    /// <summary>The labels the cursor line breaks around: the span label under the strip.</summary>
    public IEnumerable<Rect> CursorBreaks => _spanLabel is { } label ? [label] : [];

    private Rect? _spanLabel;

    /// <summary>The first x of a 45° hatch that covers <paramref name="area"/>, on a grid of <paramref name="pitch"/>.</summary>
    public static double HatchStart(Rect area, double pitch) => Math.Floor((area.Left - area.Height) / pitch) * pitch;

    private static DependencyProperty Drawn(string name) => DependencyProperty.Register(name, typeof(object), typeof(MemberElevationView),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    private void Follow(MemberDrawingViewModel? drawing)
    {
        if (_drawing is not null) _drawing.PropertyChanged -= OnDrawingChanged;
        _drawing = drawing;
        if (_drawing is not null) _drawing.PropertyChanged += OnDrawingChanged;
        InvalidateVisual();
    }

    private void OnDrawingChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(MemberDrawingViewModel.Elevation)) InvalidateVisual();
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        if (Axis is not { } axis || StripBounds is not { } strip) return;
        var at = e.GetPosition(this);
        // A click outside the strip is left unhandled and keeps routing.
        if (!strip.Contains(at)) return;
        e.Handled = true;
        // The position is converted back to metres through the same axis the drawing uses, so the
        // pick matches the drawn span.
        RaiseEvent(new SectionPickedEventArgs(SectionPickedEvent, this, axis.MetresAt(at.X)));
    }

    protected override void OnRender(DrawingContext context)
    {
        _spanLabel = null;
        // Without an elevation, axis or strip nothing is drawn and the span label box stays null.
        if (Elevation is not { } elevation || Axis is not { } axis || StripBounds is not { } strip) return;
        var ink = TryFindResource("TextFillColorPrimaryBrush") as Brush ?? Brushes.Black;
        var body = TryFindResource("CardBackgroundFillColorSecondaryBrush") as Brush ?? Brushes.LightGray;
        var fail = TryFindResource("SystemFillColorCriticalBrush") as Brush ?? Brushes.IndianRed;
        var pen = new Pen(ink, 1);

        context.DrawRectangle(body, pen, strip);
        var hatch = new Pen(fail, 1);
        foreach (var zone in elevation.Zones)
        {
            // Built from two corners, so the rect covers the zone even if To_m is less than
            // From_m.
            var area = new Rect(new Point(axis.XAt(zone.From_m), strip.Top), new Point(axis.XAt(zone.To_m), strip.Bottom));
            // The clip keeps the diagonals inside the zone; the Pop after the loop undoes it
            // before the next zone.
            context.PushClip(new RectangleGeometry(area));
            for (var x = HatchStart(area, 6); x < area.Right; x += 6)
                context.DrawLine(hatch, new Point(x, area.Top), new Point(x + area.Height, area.Bottom));
            context.Pop();
        }

        foreach (var support in new[] { elevation.LeftSupport_m, elevation.RightSupport_m })
        {
            // A support outside the span is drawn at the nearer end of the member.
            var x = axis.XAt(Math.Clamp(support, 0, elevation.Length_m));
            var foot = new StreamGeometry();
            using (var figure = foot.Open())
            {
                // A filled triangle, 12 px wide and 10 px tall, with its apex on the strip's
                // bottom edge.
                figure.BeginFigure(new Point(x, strip.Bottom), true, true);
                figure.LineTo(new Point(x - 6, strip.Bottom + 10), true, false);
                figure.LineTo(new Point(x + 6, strip.Bottom + 10), true, false);
            }
            context.DrawGeometry(ink, null, foot);
        }

        if (elevation.PickedX_m is { } picked)
        {
            var x = axis.XAt(picked);
            // The picked line reaches 6 px above and below the strip so it shows over the outline.
            context.DrawLine(new Pen(TryFindResource("AccentFillColorDefaultBrush") as Brush ?? Brushes.SteelBlue, 1.5),
                new Point(x, strip.Top - 6), new Point(x, strip.Bottom + 6));
        }

        var label = new FormattedText(elevation.SpanLabel, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface("Segoe UI"), 11, ink, VisualTreeHelper.GetDpi(this).PixelsPerDip);
        // Centred under the strip, 12 px below it, beneath the support feet.
        var labelAt = new Point(strip.Left + (strip.Width - label.Width) / 2, strip.Bottom + 12);
        context.DrawText(label, labelAt);
        // Kept for CursorBreaks so the cursor line can break around the label.
        _spanLabel = new Rect(labelAt, new Size(label.Width, label.Height));
    }
}
