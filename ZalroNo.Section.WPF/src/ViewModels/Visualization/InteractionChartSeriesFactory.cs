/*
 * Builds the LiveCharts series set and axis for an interaction chart, all styled from the injected
 * chart theme. Interaction returns one envelope line followed by five load-case scatter series:
 * three utilization bands, a labelled selected case and an outline-only hovered case. Every series
 * starts without data points: the envelope gets an empty array, the hover series an empty
 * collection, and the rest no Values at all.
 */
using System;
using System.Collections.ObjectModel;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.WPF.Charts;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Theming;
using ZalroNo.UI.Charts.Factories;
using ZalroNo.UI.Visualization;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;
using UnitsNet;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

internal sealed class InteractionChartSeriesFactory(ISectionChartTheme theme)
{
    public ObservableCollection<ISeries> Interaction(string capacityName)
    {
        var envelopeTheme = EnvelopeHue(theme);

        // The envelope starts with no points and carries the capacity name as its series name.
        var envelope = SeriesFactory.Line(envelopeTheme, Array.Empty<ObservablePoint>(), capacityName, 2f, true, null);
        // Zero smoothness draws straight segments between envelope points instead of curves.
        envelope.LineSmoothness = 0;
        ChartLabelDeclutter.ObstructContour(envelope);

        // The three band series differ only in name and fill colour, all at geometry size 8.
        return
        [
            envelope,
            LoadCases("Safe", AnalysisChartsViewModel.SafeGreen, 8),
            LoadCases("Warning", AnalysisChartsViewModel.WarningAmber, 8),
            LoadCases("Failing", AnalysisChartsViewModel.FailingRed, 8),
            SelectedLoadCase(),
            HoveredLoadCaseSeries()
        ];
    }

    public Charts.MathAxis[] Axes(string name)
    {
        var axis = MathAxisFactory.Create(theme, name, false, null, null, 12);
        axis.NameTextSize = 12;

        // Each axis tick value is formatted by the shared display rule rather than the default
        // labeler.
        axis.Labeler = value => DisplayFormat.AsAxisTick(value, null);

        // Returned as a one-element array, the shape chart axis properties take.
        return [axis];
    }

    /// <summary>
    /// Pairs the theme with the resource key names of the curve and area brushes, which nameof
    /// turns into strings.
    /// </summary>
    internal static HuedChartTheme EnvelopeHue(ISectionChartTheme theme) =>
        new(theme, nameof(Themes.ResourceKeys.EnvelopeCurveBrush), nameof(Themes.ResourceKeys.EnvelopeAreaBrush));

    private static ScatterSeries<LoadCasePoint> LoadCases(string name, SKColor color, int size)
    {
        var value = LoadCasesSeries(name, color, size);

        ChartLabelDeclutter.Obstruct(value);

        return value;
    }

    /// <summary>
    /// The fill colour alone marks the band, since no outline is drawn; the tooltip lists name, N,
    /// Mx, My and utilization.
    /// </summary>
    private static ScatterSeries<LoadCasePoint> LoadCasesSeries(string name, SKColor color, int size) =>
        new()
        {
            Name = name,
            GeometrySize = size,
            Fill = new SolidColorPaint(color),
            Stroke = null,
            Mapping = (point, _) => new Coordinate(point.X, point.Y),
            YToolTipLabelFormatter = p => AxisLabels.FormatTooltip(p.Model.Name, p.Model.N_kN, p.Model.Mx_kNm, p.Model.My_kNm, p.Model.UtilizationPercent)
        };

    private ScatterSeries<LoadCasePoint> SelectedLoadCase()
    {
        var value = SelectedLoadCaseSeries();

        // The label plate is reapplied every time a point is measured, so this handler needs the
        // instance theme.
        value.PointMeasured += point =>
        {
            if (point.Label is { } label)
                ChartLabelPlate.Apply(label, theme);
        };

        ChartLabelDeclutter.Track(value,
            LabelMobility.MovableAnchor,
            2,
            ChartLabelRole.DesignForce);

        return value;
    }

    /// <summary>
    /// Size 14 with an ink outline sets the selected case apart from size-8 band points; its label
    /// above reads the name, a colon, then the named utilization.
    /// </summary>
    private ScatterSeries<LoadCasePoint> SelectedLoadCaseSeries() => new() {
        Name = "Selected",
        GeometrySize = 14,
        Fill = new SolidColorPaint(UtilizationPalette.Neutral.AsSkColor()),
        Stroke = new SolidColorPaint(SectionChartTheme.PrimaryInk(theme.IsDarkTheme)) { StrokeThickness = 1 },
        Mapping = (point, _) => new Coordinate(point.X, point.Y),
        DataLabelsSize = ChartLabelPlate.TextSize,
        DataLabelsPaint = theme.CreateReadingLabelPaint(),
        DataLabelsPadding = ChartLabelPlate.Padding,
        DataLabelsPosition = DataLabelsPosition.Top,
        DataLabelsMaxWidth = ChartLabelPlate.SelectedCaseMaxWidth,
        DataLabelsFormatter = p => p.Model.Name + ": " + MarkerStatus.NamedUtilization(p.Model.UtilizationPercent),
        YToolTipLabelFormatter = p => AxisLabels.FormatTooltip(p.Model.Name, p.Model.N_kN, p.Model.Mx_kNm, p.Model.My_kNm, p.Model.UtilizationPercent)
    };

    /// <summary>
    /// An empty ring the same size as the selected marker, with no fill and animation turned off.
    /// </summary>
    private ScatterSeries<LoadCasePoint> HoveredLoadCaseSeries() => new() {
        Name = "Hovered",
        Values = new ObservableCollection<LoadCasePoint>(),
        GeometrySize = 14,
        Fill = null,
        Stroke = new SolidColorPaint(SectionChartTheme.PrimaryInk(theme.IsDarkTheme)) { StrokeThickness = 1 },
        Mapping = (point, _) => new Coordinate(point.X, point.Y),
        AnimationsSpeed = TimeSpan.Zero
    };
}
