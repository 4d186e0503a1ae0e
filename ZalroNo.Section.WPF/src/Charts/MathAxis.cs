using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.Painting;
using System;
namespace ZalroNo.Section.WPF.Charts;
public sealed class MathAxis : CoreAxis<MathLabelGeometry, LineGeometry>
{
    static MathAxis()
    {
        _ = new Axis();
    }

    /// <summary>
    /// Both fields stay null until Fit runs, so an axis with no limits set also counts as at fit.
    /// </summary>
    private double? _fitMin;
    private double? _fitMax;
    private bool _usesSparseTicks;

    /// <summary>
    /// Indicates whether the current axis limits equal the automatic, data-cut limits.
    /// </summary>
    public bool IsAtFit => MinLimit == _fitMin && MaxLimit == _fitMax;

    /// <summary>
    /// Applies the limits fitted to the data and records them, so <see cref="IsAtFit"/>
    /// flags any later change, such as a user zoom.
    /// </summary>
    public void Fit(double? min, double? max)
    {
        _fitMin = min;
        _fitMax = max;
        MinLimit = min;
        MaxLimit = max;
    }

    /// <summary>
    /// Lets the axis pick its own tick positions rather than placing one under every point
    /// (LiveCharts' default for a category axis). For axes whose data is itself a sampling of a
    /// curve, that puts a tick at every sample and packs the labels into an unreadable row.
    /// </summary>
    public void UseSparseTicks()
    {
        _usesSparseTicks = true;
    }

    /// <inheritdoc/>
    public override LvcSize GetPossibleSize(Chart chart)
    {
        // The step is refreshed before the size estimate as well as the measure, so both read a
        // step that matches the current limits.
        UpdateTickStep();
        return base.GetPossibleSize(chart);
    }

    /// <inheritdoc/>
    public override void Invalidate(Chart chart)
    {
        UpdateTickStep();
        base.Invalidate(chart);
    }

    private void UpdateTickStep()
    {
        if (!_usesSparseTicks)
        {
            return;
        }

        if (VisibleDataBounds is not { } bounds)
        {
            return;
        }

        // An explicit limit takes precedence over the data bound, so a zoomed range sets the step.
        var min = MinLimit ?? bounds.Min;
        var max = MaxLimit ?? bounds.Max;
        // Skips empty, inverted and infinite ranges; a zero span would make Log10 below return
        // negative infinity.
        if (!double.IsFinite(max - min) || max <= min)
        {
            return;
        }

        // About four intervals, rounded up to a 1, 2 or 5 step.
        var roughStep = (max - min) / 4;
        // Example: a span of 37 gives a rough step of 9.25, a magnitude of 1 and a step of 10. A
        // span of 7 gives 1.75, which rounds up to 2.
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(roughStep)));
        var normalized = roughStep / magnitude;

        MinStep = (normalized <= 1 ? 1 :
                   normalized <= 2 ? 2 :
                   normalized <= 5 ? 5 : 10) * magnitude;
        // Makes MinStep the exact step rather than only a lower bound.
        ForceStepToMin = true;
    }

    /// <summary>The geometry an axis band is drawn with.</summary>
    private static BoundedDrawnGeometry CreateBandGeometry()
    {
        return new RectangleGeometry();
    }
}
