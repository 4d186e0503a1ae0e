/*
 * Wraps an inner section chart theme and forwards every member to it except the series stroke and
 * fill paints, which it builds from its own curve and area keys through SectionChartTheme.Resolve.
 * The inner theme's series colours go along to Resolve with each key. The resistance colours and
 * the area-grading flag are virtual: FlatHuedChartTheme turns grading off, and ForceChartTheme
 * also resolves its resistance colours from two more keys.
 */
using ZalroNo.UI.Charts.Theming;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using System.Reactive;

namespace ZalroNo.Section.WPF.Theming;

public class HuedChartTheme : ISectionChartTheme, IChartThemeService
{
    string curveKey;
    string areaKey;
    readonly ISectionChartTheme inner;

    public HuedChartTheme(ISectionChartTheme inner, string curveKey, string areaKey)
    {
        this.inner = inner;
        this.curveKey = curveKey;
        this.areaKey = areaKey;
    }

    public bool IsDarkTheme => inner.IsDarkTheme;
    public IObservable<Unit> ThemeChanged => inner.ThemeChanged;

    public SKColor AxisLabelColor => inner.AxisLabelColor;
    public SKColor ChartAreaFillColor => inner.ChartAreaFillColor;

    public SolidColorPaint CreateDataLabelPaint() => inner.CreateDataLabelPaint();
    public SolidColorPaint CreateReadingLabelPaint() => inner.CreateReadingLabelPaint();

    public virtual bool GradesCurveArea => true;

    /// <summary>
    /// By default the resistance line takes the inner theme's axis-label colour.
    /// </summary>
    public virtual SKColor ResistanceColor => inner.AxisLabelColor;

    /// <summary>
    /// Alpha 36 of 255 leaves the area at about 14% opacity. The property reads the virtual
    /// ResistanceColor, so a subclass override changes this too.
    /// </summary>
    public virtual SKColor ResistanceAreaColor => ResistanceColor.WithAlpha(36);

    public SolidColorPaint CreateAxisLabelPaint() => inner.CreateAxisLabelPaint();
    public SolidColorPaint CreateAxisNamePaint() => inner.CreateAxisNamePaint();
    public SolidColorPaint CreateZeroLinePaint() => inner.CreateZeroLinePaint();
    public SolidColorPaint CreateSeparatorPaint() => inner.CreateSeparatorPaint();

    /// <summary>
    /// The inner paint is created only to read its colour; the thickness given here goes onto the
    /// new paint.
    /// </summary>
    public SolidColorPaint CreateSeriesStrokePaint(float strokeThickness = 1.8f) =>
        new(SectionChartTheme.Resolve(curveKey, inner.CreateSeriesStrokePaint().Color), strokeThickness);

    public SolidColorPaint CreateSeriesFillPaint() =>
        new(SectionChartTheme.Resolve(areaKey, inner.CreateSeriesFillPaint().Color));

    public SolidColorPaint CreateReferenceLinePaint(float strokeThickness = 1.5f) => inner.CreateReferenceLinePaint(strokeThickness);
    public SolidColorPaint CreateFrameStrokePaint() => inner.CreateFrameStrokePaint();
    public SolidColorPaint CreateChartAreaFillPaint() => inner.CreateChartAreaFillPaint();

    public void RaiseThemeChanged() => inner.RaiseThemeChanged();
}

public sealed class FlatHuedChartTheme : HuedChartTheme
{
    public FlatHuedChartTheme(ISectionChartTheme inner, string curveKey, string areaKey)
        : base(inner, curveKey, areaKey)
    {
    }

    public override bool GradesCurveArea => false;
}

/// <summary>
/// The force-limit chart's theme: a flat hued curve with resistance colours
/// resolved from their own keys.
/// </summary>
public sealed class ForceChartTheme : HuedChartTheme
{
    string resistanceKey;
    string resistanceAreaKey;
    /// <summary>
    /// Kept apart from the base class's inner field, which is private and out of reach here.
    /// </summary>
    readonly ISectionChartTheme _inner;

    public ForceChartTheme(
        ISectionChartTheme inner,
        string curveKey,
        string areaKey,
        string resistanceKey,
        string resistanceAreaKey)
        : base(inner, curveKey, areaKey)
    {
        this.resistanceKey = resistanceKey;
        this.resistanceAreaKey = resistanceAreaKey;
        _inner = inner;
    }

    public override bool GradesCurveArea => false;

    public override SKColor ResistanceColor =>
        SectionChartTheme.Resolve(resistanceKey, _inner.AxisLabelColor);

    /// <summary>
    /// The base getter reads the overridden ResistanceColor, so without an area key the fill is the
    /// resolved resistance colour at alpha 36.
    /// </summary>
    public override SKColor ResistanceAreaColor =>
        SectionChartTheme.Resolve(resistanceAreaKey, base.ResistanceAreaColor);
}
