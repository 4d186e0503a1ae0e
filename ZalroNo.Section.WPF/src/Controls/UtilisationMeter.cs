using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// A utilisation meter: a horizontal track with a filled segment whose brush follows the utilisation
/// band. Brushes arrive as dependency properties resolved at paint time, so themes can supply them.
/// </summary>
public sealed class UtilisationMeter : FrameworkElement
{
    /// <summary>
    /// The track height, and the clearance kept above and below it.
    /// </summary>
    private const double TrackHeight = 6;
    /// <summary>
    /// The measured height is 6 + 2 × 2 = 10 px.
    /// </summary>
    private const double VerticalClearance = 2;

    /// <summary>Fill fraction for the ratio segment, clamped to 0..1 when painted.</summary>
    public static readonly DependencyProperty FillProperty =
        DependencyProperty.Register(nameof(Fill), typeof(double), typeof(UtilisationMeter),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>The utilisation band, which picks the fill brush.</summary>
    public static readonly DependencyProperty BandProperty =
        DependencyProperty.Register(nameof(Band), typeof(UtilizationBand), typeof(UtilisationMeter),
            new FrameworkPropertyMetadata(UtilizationBand.Neutral, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>Playback reveal multiplier, clamped to 0..1: the fill grows with it. Left at 1, the
    /// meter shows its full fill.</summary>
    public static readonly DependencyProperty RevealProperty =
        DependencyProperty.Register(nameof(Reveal), typeof(double), typeof(UtilisationMeter),
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>The empty track's fill.</summary>
    public static readonly DependencyProperty TrackProperty = Brushed("Track");

    /// <summary>Optional outline around the empty track; null paints no line.</summary>
    public static readonly DependencyProperty TrackLineProperty = Brushed("TrackLine");

    /// <summary>The fill for the neutral band.</summary>
    public static readonly DependencyProperty NeutralFillProperty = Brushed("NeutralFill");

    /// <summary>The fill for the compliant band.</summary>
    public static readonly DependencyProperty SafeFillProperty = Brushed("SafeFill");

    /// <summary>The fill for the exceeded band.</summary>
    public static readonly DependencyProperty WarningFillProperty = Brushed("WarningFill");

    /// <summary>The fill for the failed band.</summary>
    public static readonly DependencyProperty FailFillProperty = Brushed("FailFill");

    public double Fill { get => (double)GetValue(FillProperty); set => SetValue(FillProperty, value); }
    public UtilizationBand Band { get => (UtilizationBand)GetValue(BandProperty); set => SetValue(BandProperty, value); }
    public double Reveal { get => (double)GetValue(RevealProperty); set => SetValue(RevealProperty, value); }
    public Brush? Track { get => (Brush?)GetValue(TrackProperty); set => SetValue(TrackProperty, value); }
    public Brush? TrackLine { get => (Brush?)GetValue(TrackLineProperty); set => SetValue(TrackLineProperty, value); }
    public Brush? NeutralFill { get => (Brush?)GetValue(NeutralFillProperty); set => SetValue(NeutralFillProperty, value); }
    public Brush? SafeFill { get => (Brush?)GetValue(SafeFillProperty); set => SetValue(SafeFillProperty, value); }
    public Brush? WarningFill { get => (Brush?)GetValue(WarningFillProperty); set => SetValue(WarningFillProperty, value); }
    public Brush? FailFill { get => (Brush?)GetValue(FailFillProperty); set => SetValue(FailFillProperty, value); }

    public UtilisationMeter()
    {
        Focusable = false;
        SnapsToDevicePixels = true;
    }

    private static DependencyProperty Brushed(string name) =>
        DependencyProperty.Register(name, typeof(Brush), typeof(UtilisationMeter),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    // Takes whatever width the column grants and a fixed height: the track plus its clearance above and below.
    protected override Size MeasureOverride(Size availableSize) => new(0, TrackHeight + VerticalClearance * 2);

    protected override void OnRender(DrawingContext context)
    {
        // The track is vertically centred on a whole pixel; the outline insets by half a pixel to stay
        // inside it.
        double width = Math.Floor(ActualWidth), height = ActualHeight;
        // When the floored width is under 8 px, or the height is under the track, nothing is
        // painted, not even the track.
        if (width < 8 || height < TrackHeight) return;
        // Rounding keeps the track on whole pixels. A 10 px tall meter gives a top of 2, and an 11
        // px one gives 2.5, which rounds to 2.
        double top = Math.Round((height - TrackHeight) / 2);
        context.DrawRectangle(Track, null, new Rect(0, top, width, TrackHeight));
        // Any positive fill is shown at least 2 px wide so a small value stays visible. Fill 0.004
        // on a 200 px track is 0.8 px, raised to 2, and Fill 0.5 with Reveal 0.5 gives 50 px. A
        // NaN fill fails the > 0 test and paints none.
        double filled = Fill > 0
            ? Math.Max(2, Math.Round(Math.Clamp(Fill, 0, 1) * Math.Clamp(Reveal, 0, 1) * width))
            : 0;
        if (filled > 0)
        {
            Rect fill = new(0, top, filled, TrackHeight);
            // A band outside these four paints no fill, and a null brush for the band paints none
            // either.
            if (Band == UtilizationBand.Neutral) context.DrawRectangle(NeutralFill, null, fill);
            else if (Band == UtilizationBand.Safe) context.DrawRectangle(SafeFill, null, fill);
            else if (Band == UtilizationBand.Warning) context.DrawRectangle(WarningFill, null, fill);
            else if (Band == UtilizationBand.Fail) context.DrawRectangle(FailFill, null, fill);
        }
        // Drawn after the fill so the outline stays on top of it.
        if (TrackLine is { } line)
        {
            Pen pen = new(line, 1);
            // A frozen pen can be rendered without change tracking.
            pen.Freeze();
            // A 1 px pen centred on half-pixel lines covers whole pixels. On a 200 px track the
            // outline runs from 0.5 to 199.5, covering pixels 0 to 199.
            context.DrawRectangle(null, pen, new Rect(0.5, top + 0.5, width - 1, TrackHeight - 1));
        }
    }
}
