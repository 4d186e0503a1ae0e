using System.IO;
using System.Reactive;
using System.Windows.Media;
using ZalroNo.UI.Charts.Theming;
using LiveChartsCore;

using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using MediaApplication = System.Windows.Application;

namespace ZalroNo.Section.WPF.Theming;

/// <summary>
/// Wraps an inner theme service. Colors come from the application's brush resources where those
/// exist, with the inner service's colors as fallbacks, and the inner service raises the change
/// event.
/// </summary>
public sealed class SectionChartTheme : ISectionChartTheme, IChartThemeService
{
    private readonly IChartThemeService _inner;

    private const string PlotAreaKey = "CardBackgroundFillColorSecondaryBrush";
    private const string FrameStrokeKey = "ControlStrokeColorDefaultBrush";
    private const string InkPrimaryKey = "TextFillColorPrimaryBrush";
    private const string InkSecondaryKey = "TextFillColorSecondaryBrush";
    private const string InkTertiaryKey = "TextFillColorTertiaryBrush";
    private const string DividerKey = "DividerStrokeColorDefaultBrush";
    /// <summary>
    /// Fraction of the way the reading chip moves from plate toward ink. Values between 0 and 1
    /// keep every channel between the two inputs.
    /// </summary>
    private const double ChipInkShare = 0.1;

    /// <summary>
    /// There are two trackers because each repaint takes its own ink: primary ink for data labels,
    /// secondary ink for readings.
    /// </summary>
    private readonly DataLabelPaints _dataLabelPaints;
    private readonly DataLabelPaints _readingLabelPaints;

    public SectionChartTheme(IChartThemeService inner)
    {
        _inner = inner;
        _dataLabelPaints = new DataLabelPaints();
        _readingLabelPaints = new DataLabelPaints();
    }

    internal static SkiaSharp.SKTypeface FigureTypeface => ChartText.Value;

    /// <summary>The bundled brand face, as loaded for axis names.</summary>
    internal static SkiaSharp.SKTypeface SymbolTypeface => TextFace.Value;

    public bool IsDarkTheme => _inner.IsDarkTheme;
    public IObservable<Unit> ThemeChanged => _inner.ThemeChanged;

    /// <summary>
    /// The fallback is the inner service's color, not SecondaryInk's per-theme value. A key that
    /// holds a non-solid brush also falls back.
    /// </summary>
    public SKColor AxisLabelColor => Resolve(InkSecondaryKey, _inner.AxisLabelColor);
    public SKColor ChartAreaFillColor => Resolve(PlotAreaKey, _inner.ChartAreaFillColor);

    public SolidColorPaint CreateChartAreaFillPaint() =>
        new(ChartAreaFillColor);

    /// <summary>
    /// Unlike label paints, stroke and fill paints are not tracked. A theme change reaches them
    /// only when they are created again.
    /// </summary>
    public SolidColorPaint CreateFrameStrokePaint() =>
        new(Resolve(FrameStrokeKey, _inner.CreateFrameStrokePaint().Color)) { StrokeThickness = 1f };

    /// <summary>
    /// Primary ink for data labels, tracked so a theme change repaints it.
    /// </summary>
    public SolidColorPaint CreateDataLabelPaint() => _dataLabelPaints.Track(TextPaint(DataLabelColor));

    /// <summary>
    /// The cursor-reading chip's paint, tracked so a theme change repaints the ink it already holds.
    /// Each call hands out its own paint, so two charts never share one.
    /// </summary>
    public SolidColorPaint CreateReadingLabelPaint() => _readingLabelPaints.Track(TextPaint(AxisLabelColor));

    /// <summary>The curve area is filled flat, never graded.</summary>
    public bool GradesCurveArea => false;

    /// <summary>Plot-area label ink: the primary text ink.</summary>
    private SKColor DataLabelColor => Resolve(InkPrimaryKey, _inner.AxisLabelColor);

    /// <summary>
    /// Tick labels draw in the axis label ink; axis names use the same ink with the brand face.
    /// </summary>
    public SolidColorPaint CreateAxisLabelPaint() => TextPaint(AxisLabelColor);

    /// <summary>
    /// TextFace is loaded separately from ChartText, so axis names draw with a different typeface
    /// instance of the same file.
    /// </summary>
    public SolidColorPaint CreateAxisNamePaint() => TextPaint(AxisLabelColor, TextFace.Value);

    public SolidColorPaint CreateZeroLinePaint() => CreateFrameStrokePaint();

    public SolidColorPaint CreateSeparatorPaint() =>
        new(Resolve(DividerKey, _inner.CreateSeparatorPaint().Color)) { StrokeThickness = 1f };

    /// <summary>
    /// Out of 255, so curves draw at about 71% opacity.
    /// </summary>
    private const byte CurveInkAlpha = 180;

    public SolidColorPaint CreateSeriesStrokePaint(float strokeThickness = 1.8f) =>
        new(PrimaryInk(IsDarkTheme).WithAlpha(CurveInkAlpha), strokeThickness);

    public SolidColorPaint CreateSeriesFillPaint() => new(Resolve("CurveAreaFillBrush", _inner.CreateSeriesFillPaint().Color));

    /// <summary>
    /// Reference lines are left entirely to the inner service, with no resource lookup.
    /// </summary>
    public SolidColorPaint CreateReferenceLinePaint(float strokeThickness = 1.5f) => _inner.CreateReferenceLinePaint(strokeThickness);

    /// <summary>
    /// Refreshes both label paints' resolved color BEFORE the inner service raises anything, so the
    /// paints already bound pick up the new ink and no chart has to be rebound.
    /// </summary>
    public void RaiseThemeChanged()
    {
        _dataLabelPaints.Repaint(DataLabelColor);
        _readingLabelPaints.Repaint(AxisLabelColor);
        // The inner event is raised last, so subscribers already see the repainted label inks.
        _inner.RaiseThemeChanged();
    }

    /// <summary>
    /// A <see cref="SolidColorPaint"/> whose text is drawn with <paramref name="color"/>; when
    /// <paramref name="face"/> is given, its font is built from the chart text settings with that face.
    /// </summary>
    private static SolidColorPaint TextPaint(SKColor color, SKTypeface? face = null)
    {
        // Reading ChartText here registers the bundled face with LiveCharts, even for paints that
        // pass no face.
        _ = ChartText.Value;
        var paint = new SolidColorPaint(color);
        // Without a face, the paint draws with the registered default typeface.
        if (face is not null)
            paint.SKTypeface = face;
        return paint;
    }

    /// <summary>
    /// The PLOT's ground: <c>CardBackgroundFillColorSecondaryBrush</c>, with a fallback per theme.
    /// </summary>
    internal static SKColor Plate(bool isDark) => Resolve(PlotAreaKey, isDark ? new SKColor(42, 38, 32) : new SKColor(243, 239, 230));

    /// <summary>
    /// The READINGS' plate: the application ground (<c>ApplicationBackgroundBrush</c>), with a fallback
    /// per theme.
    /// </summary>
    internal static SKColor ReadingPlate(bool isDark) => Resolve("ApplicationBackgroundBrush", isDark ? new SKColor(31, 28, 24) : new SKColor(245, 243, 238));

    /// <summary>
    /// The reading plate lifted a small step toward the primary ink, staying in the same hue family.
    /// </summary>
    internal static SKColor ReadingChip(bool isDark)
    {
        // Each channel moves ChipInkShare of the way from plate to ink. With the light fallbacks,
        // plate (245, 243, 238) and ink (30, 27, 22) give (224, 221, 216). Red is 245 − 21.5 =
        // 223.5, which rounds to even, giving 224. Each result lies between its two channels, so
        // the byte cast cannot overflow.
        byte Toward(byte from, byte to) => (byte)Math.Round(from + ((to - from) * ChipInkShare));
        var plate = ReadingPlate(isDark);
        var ink = PrimaryInk(isDark);
        // The three-channel SKColor is fully opaque, whatever alpha the plate brush had.
        return new(Toward(plate.Red, ink.Red), Toward(plate.Green, ink.Green), Toward(plate.Blue, ink.Blue));
    }

    /// <summary>
    /// The paint a cursor-reading chip's TEXT draws with: the cursor's own ink, in
    /// <see cref="FigureTypeface"/>.
    /// </summary>
    internal static SolidColorPaint CursorReadingPaint(SKColor cursorInk) =>
        TextPaint(cursorInk, FigureTypeface);

    /// <summary>Primary ink: <c>TextFillColorPrimaryBrush</c>, body copy and values.</summary>
    internal static SKColor PrimaryInk(bool isDark) => Resolve(InkPrimaryKey, isDark ? new SKColor(0xED, 0xE7, 0xDA) : new SKColor(0x1E, 0x1B, 0x16));

    /// <summary>Secondary ink: <c>TextFillColorSecondaryBrush</c>, axis and tick labels, headers, legends.</summary>
    internal static SKColor SecondaryInk(bool isDark) => Resolve(InkSecondaryKey, isDark ? new SKColor(0xC9, 0xC1, 0xB2) : new SKColor(0x4A, 0x44, 0x3A));

    /// <summary>Tertiary ink: <c>TextFillColorTertiaryBrush</c>, the <c>—</c> empty state.</summary>
    internal static SKColor TertiaryInk(bool isDark) => Resolve(InkTertiaryKey, isDark ? new SKColor(0xA3, 0x9B, 0x8B) : new SKColor(0x6B, 0x63, 0x55));

    /// <summary>Resolves a brush resource of the application, falling back when it is absent.</summary>
    internal static SKColor Resolve(string key, SKColor fallback) => MediaApplication.Current?.TryFindResource(key) is SolidColorBrush { } brush ? brush.Color.AsSkColor() : fallback;

    /// <summary>
    /// A bundled UI face as an <c>SKTypeface</c>, which LiveCharts accepts directly through
    /// <see cref="LiveChartsSkiaSharp.HasGlobalSKTypeface"/>.
    /// </summary>
    private static SKTypeface LoadBundledFace(string file)
    {
        // Absent under WPF-less tests; a missing or unreadable asset falls back to the default face.
        if (MediaApplication.Current is null)
            return SKTypeface.Default;

        // Only IOException is caught here. A null stream or unparsable data falls back separately
        // below.
        try
        {
            using var stream = MediaApplication.GetResourceStream(new Uri($"pack://application:,,,/ZalroNo.UI;component/Fonts/{file}", UriKind.Absolute))?.Stream;
            if (stream is null)
                return SKTypeface.Default;

            using var data = SKData.Create(stream);
            // FromData returns null for data it cannot read as a font.
            return SKTypeface.FromData(data) ?? SKTypeface.Default;
        }
        catch (IOException)
        {
            return SKTypeface.Default;
        }
    }

    /// <summary>
    /// The ONE face chart text draws in, registered with LiveCharts on first use so that any label paint
    /// draws with the bundled face.
    /// </summary>
    private static readonly Lazy<SKTypeface> ChartText = new(() =>
    {
        var face = LoadBundledFace("IBMPlexSans-Regular.ttf");
        // Lazy runs this once, on first access, so LiveCharts is configured a single time.
        LiveCharts.Configure(config => LiveChartsSkiaSharp.HasGlobalSKTypeface(config, face));
        return face;
    });

    /// <summary>Brand face, which lives in the ZalroNo.UI resources.</summary>
    private static readonly Lazy<SKTypeface?> TextFace = new(() => LoadBundledFace("IBMPlexSans-Regular.ttf"));
}

/// <summary>
/// Conversions between the chart theme's WPF colors and the SkiaSharp inks LiveCharts paints
/// with.
/// </summary>
public static class SkiaColorExtensions
{
    /// <summary>
    /// The alpha channel is kept, so translucent brushes stay translucent.
    /// </summary>
    public static SKColor AsSkColor(this Color c) => new(c.R, c.G, c.B, c.A);
}
