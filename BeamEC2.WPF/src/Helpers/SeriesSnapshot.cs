/*
 * Bundles a LiveCharts line series of DataPoint values with a read-only list of its chart
 * elements.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using System.Collections.Generic;

namespace BeamEC2.WPF.Helpers;

public sealed record SeriesSnapshot(LineSeries<DataPoint> Series, IReadOnlyList<ChartElement> VisualElements);
