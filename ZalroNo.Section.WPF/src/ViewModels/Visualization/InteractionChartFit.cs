using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.Charts;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// Fits an interaction curve's axes to its visible points. This scans every series
/// holding 2-D points and hands the bounding box to the axes past a small margin.
internal static class InteractionChartFit
{
    /// Breathing room beyond the bounding box, as a fraction of each extent.
    public const double Margin = 0.05;

    /// Refits only while both axes are at Fit. A view still zooming or panning is left untouched.
    public static void Refit(IEnumerable<ISeries> series, MathAxis x, MathAxis y)
    {
        // A zoomed or panned axis is no longer at Fit, so a data change does not reset the user's
        // view.
        if (x.IsAtFit && y.IsAtFit)
            Fit(series, x, y);
    }

    public static void Fit(IEnumerable<ISeries> series, MathAxis x, MathAxis y)
    {
        var minX = double.PositiveInfinity;
        var maxX = double.NegativeInfinity;
        var minY = double.PositiveInfinity;
        var maxY = double.NegativeInfinity;

        foreach (var (px, py) in Points(series))
        {
            minX = Math.Min(minX, px);
            maxX = Math.Max(maxX, px);
            minY = Math.Min(minY, py);
            maxY = Math.Max(maxY, py);
        }

        // Still true only when no point was yielded, since the infinities survive an empty scan;
        // both axes then get null bounds.
        if (minX > maxX)
        {
            x.Fit(null, null);
            y.Fit(null, null);
            return;
        }

        var (loX, hiX) = Pad(minX, maxX);
        var (loY, hiY) = Pad(minY, maxY);

        x.Fit(loX, hiX);
        y.Fit(loY, hiY);
    }

    /// <summary>
    /// Widens each side by Margin of the extent, e.g. 0..100 gives -5..105.
    /// </summary>
    private static (double lo, double hi) Pad(double min, double max)
    {
        var span = max - min;
        // A zero extent, from one point or equal coordinates, falls back to |min| so the axis
        // keeps a width: all at 200 gives 190..210, all at 0 gives -0.05..0.05.
        if (span == 0) span = Math.Max(Math.Abs(min), 1d);

        var pad = span * Margin;
        return (min - pad, max + pad);
    }

    private static IEnumerable<(double x, double y)> Points(IEnumerable<ISeries> series)
    {
        foreach (var s in series)
        {
            // Hidden series are skipped, so hiding a series lets the fit shrink to the rest.
            if (!s.IsVisible) continue;

            switch (s)
            {
                case ISeries<ObservablePoint> observable when observable.Values is { } values:
                    foreach (var p in values)
                        if (p.X is { } px && p.Y is { } py) yield return (px, py);
                    break;

                case ISeries<LoadCasePoint> loadCases when loadCases.Values is { } values:
                    foreach (var p in values) yield return (p.X, p.Y);
                    break;

                case ISeries<SlsContextPoint> contexts when contexts.Values is { } values:
                    foreach (var p in values) yield return (p.X, p.Y);
                    break;

                case ISeries<ControlPointMarker> controlPoints when controlPoints.Values is { } values:
                    foreach (var p in values) yield return (p.X, p.Y);
                    break;
            }
        }
    }
}
