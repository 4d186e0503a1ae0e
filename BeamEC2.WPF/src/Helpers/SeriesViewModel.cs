/*
 * Drives a LiveCharts line series from an observable stream of data points and can mark and label
 * the local extremes of the line. Each constructor first sets up the series through
 * InitializeSeries and then subscribes to the point stream. On every emission the stream replaces
 * Series.Values and re-arms the snapshot delegate with the latest points. A separate
 * VisualElements stream rebuilds the marker and label elements whenever the points, IsVisible or
 * IsLabelVisible change. The static factories turn design-section results into points, with X in
 * millimetres rounded to two decimals. The mirrored variants join a top line and a bottom line,
 * separated by a null point.
 */
using BeamEC2.Model.CodeCheck;
using BeamEC2.Utilities.Extensions;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.VisualElements;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace BeamEC2.WPF.Helpers
{
    public class SeriesViewModel : ReactiveObject
    {
        /// <summary>
        /// Replaced on each point emission and read by TakeSnapshot, so a snapshot always reflects
        /// the most recent points; volatile makes the newly assigned delegate visible to a reader
        /// on another thread.
        /// </summary>
        private volatile Func<SeriesSnapshot> _takeSnapshot;

        /// <summary>
        /// The live series shown on the chart; its Values and IsVisible are changed in place rather
        /// than the series being replaced.
        /// </summary>
        public LineSeries<DataPoint> Series { get; private set; }

        /// <summary>
        /// Kept so BuildSnapshot can construct a second series with the same styling as the live
        /// one.
        /// </summary>
        public SeriesInput Input { get; private set; }

        /// <summary>
        /// Emits the marker-and-label elements to draw, or a single empty sequence when no
        /// DataPointLabel was given.
        /// </summary>
        public IObservable<IEnumerable<ChartElement>> VisualElements { get; private set; }

        /// <summary>
        /// Pushed into Series.IsVisible by the subscription in InitializeSeries, and also gates
        /// whether labels are produced.
        /// </summary>
        [Reactive]
        public bool IsVisible { get; set; }

        /// <summary>
        /// Affects labels only; the line itself stays visible when this is false.
        /// </summary>
        [Reactive]
        public bool IsLabelVisible { get; set; }

        /// <summary>
        /// Creates a <see cref="SeriesViewModel"/> that mirrors one of the <see cref="ConcreteDesignSection"/> results.
        /// For example, a <see cref="SeriesViewModel"/> can be created for positive flexure design intensities and negative flexure design intensities from the same <see cref="IObservable{T}"/> data.
        /// </summary>
        public static SeriesViewModel CreateMirrored(
            SeriesInput input,
            IObservable<IEnumerable<ConcreteDesignSection>> newSections,
            Func<ConcreteDesignSection, double> getResult,
            DataPointLabel? label = null)
            => CreateMirrored(input, newSections, getResult, ds => -getResult(ds), label, precision: 2);

        /// <summary>
        /// Creates a <see cref="SeriesViewModel"/> that mirrors one of the <see cref="ConcreteDesignSection"/> results.
        /// For example, a <see cref="SeriesViewModel"/> can be created for top reinforcement design intensities and bottom reinforcement design intensities from the same <see cref="IObservable{T}"/> data.
        /// </summary>
        public static SeriesViewModel CreateMirrored(
            SeriesInput input,
            IObservable<IEnumerable<ConcreteDesignSection>> newSections,
            Func<ConcreteDesignSection, double> getResult,
            Func<ConcreteDesignSection, double> getMirrorResult,
            DataPointLabel? label = null,
            int precision = 2)
            => CreateMirrored(input, newSections,
                ds => new DataPoint(MathNet.Numerics.Precision.Round(ds.XKey.X_Rounded.Millimeters, 2), getResult(ds)),
                ds => new DataPoint(MathNet.Numerics.Precision.Round(ds.XKey.X_Rounded.Millimeters, 2), getMirrorResult(ds)),
                label, precision
            );

        /// <summary>
        /// Creates a <see cref="SeriesViewModel"/> that mirrors one of the <typeparamref name="T"/> results.
        /// For example, a <see cref="SeriesViewModel"/> can be created for top reinforcement design intensities and bottom reinforcement design intensities from the same <see cref="IObservable{T}"/> data.
        /// </summary>
        public static SeriesViewModel CreateMirrored<T>(
            SeriesInput input,
            IObservable<IEnumerable<T>> newSections,
            Func<T, DataPoint> getResult,
            Func<T, DataPoint> getMirrorResult,
            DataPointLabel? label = null,
            int precision = 2)
            => new (input, newSections
                    .Where(x => x != null)
                    .Select<IEnumerable<T>, (ICollection<DataPoint> top, ICollection<DataPoint> bottom)>(sections => (
                        sections
                          .Select(ds => getResult(ds))
                          .Select(pt => pt.Y > -0.0001 ? pt: new DataPoint(pt.X, 0)) // remove any negative values
                          .ToList(),
                        sections
                          .Select(ds => getMirrorResult(ds))
                          .Select(pt => pt.Y < 0.0001 ? pt : new DataPoint(pt.X, 0)) // remove any positive values
                          .ToList()
                    )),
                    label,
                    precision
            );

        /// <summary>
        /// Null emissions are dropped, and Y values are passed through unchanged, so negative
        /// results stay negative here, unlike in the mirrored factories.
        /// </summary>
        public static SeriesViewModel FromDesignSection(
            SeriesInput input,
            IObservable<IEnumerable<ConcreteDesignSection>> sections,
            Func<ConcreteDesignSection, double> getResult,
            DataPointLabel? label = null)
            => new(input,
                sections
                    .Where(x => x != null)
                    .Select(a => a.Select(ds => new DataPoint(MathNet.Numerics.Precision.Round(ds.XKey.X_Rounded.Millimeters, 2), getResult(ds))).ToList()),
                    label,
                precision: 2
            );

        /// <summary>
        /// The points stream is subscribed here and again by whoever subscribes to VisualElements,
        /// so a cold observable runs its pipeline once per subscriber.
        /// </summary>
        public SeriesViewModel(
            SeriesInput input,
            IObservable<ICollection<DataPoint>> points,
            DataPointLabel? dataPointLabel = null,
            int precision = 2)
        {
            // Labels default to visible; only IsVisible comes from the input.
            IsLabelVisible = true;
            // Must run before the subscription below, because the Do callback writes Series.Values
            // and would hit a null Series if the stream emitted synchronously.
            InitializeSeries(input);

            points
            .Do(pts =>
            {
                // Copies into a new list, so the series does not hold the caller's collection.
                Series.Values = pts.ToList();

                // Captures this emission's points; the snapshot itself is only built when
                // TakeSnapshot is called.
                _takeSnapshot = () => BuildSnapshot(pts, series => BuildLabels(pts, dataPointLabel, precision, series));
            })
            .Subscribe();

            // CombineLatest emits only after all three sources have produced a value; WhenAnyValue
            // supplies the current property values at once, so the first labels arrive with the
            // first point emission.
            VisualElements = dataPointLabel == null
                             ? Observable.Return(Enumerable.Empty<ChartElement>())
                             : points.ObserveOn(RxSchedulers.TaskpoolScheduler)
                                .CombineLatest(
                                    this.WhenAnyValue(x => x.IsVisible),
                                    this.WhenAnyValue(x => x.IsLabelVisible)
                                 )
                                 .Select(data =>
                                 {
                                     // The first tuple item is the point collection from the
                                     // stream, not prebuilt labels.
                                     var (labels, isVisible, isLabelVisible) = data;

                                     return isVisible && isLabelVisible
                                     ? BuildLabels(labels, dataPointLabel, precision, Series)
                                     : Enumerable.Empty<ChartElement>();
                                 });
        }

        /// <summary>
        /// Creates a mirrored <see cref="LineSeries{DataPoint}"/>
        /// </summary>
        public SeriesViewModel(
            SeriesInput input,
            IObservable<(ICollection<DataPoint> top, ICollection<DataPoint> bottom)> points,
            DataPointLabel? dataPointLabel = null,
            int precision = 2)
        {
            // Same setup as the single-series constructor; see there for why the order matters.
            IsLabelVisible = true;
            InitializeSeries(input);

            points
            .Do(pts =>
            {
                // Example: top [a, b] and bottom [c, d] become [a, b, null, c, d], so the end of
                // the top line is not joined to the start of the bottom line.
                var values = pts.top.Append(null).Concat(pts.bottom).ToList(); // add a null value to the middle to break the line

                Series.Values = values;

                // The series copy gets the joined list including the null, while the labels are
                // computed from the separate top and bottom lists.
                _takeSnapshot = () => BuildSnapshot(values, series => BuildMirroredLabels(pts, dataPointLabel, precision, series));
            })
            .Subscribe();

            // Same gating as the single-series constructor, but the label builder keeps the top
            // and bottom halves apart.
            VisualElements = dataPointLabel == null
                             ? Observable.Return(Enumerable.Empty<ChartElement>())
                             : points.ObserveOn(RxSchedulers.TaskpoolScheduler)
                                 .CombineLatest(
                                     this.WhenAnyValue(x => x.IsVisible),
                                     this.WhenAnyValue(x => x.IsLabelVisible)
                                 )
                                .Select(data =>
                                {
                                    var (labels, isVisible, isLabelVisible) = data;

                                    return isVisible && isLabelVisible
                                    ? BuildMirroredLabels(labels, dataPointLabel, precision, Series)
                                    : Enumerable.Empty<ChartElement>();
                                });
        }

        /// <summary>
        /// Before any points arrive, this returns the empty snapshot set up in InitializeSeries.
        /// </summary>
        public SeriesSnapshot TakeSnapshot() => _takeSnapshot();

        private void InitializeSeries(SeriesInput input)
        {
            Input = input;
            Series = ChartHelpers.ConstructSeries(input);

            // Placeholder so TakeSnapshot works before the first emission: an empty series with no
            // labels.
            _takeSnapshot = () => BuildSnapshot([], _ => []);

            // WhenAnyValue emits the current value immediately, so the series starts in sync with
            // the property.
            this.WhenAnyValue(x => x.IsVisible)
                .Do(isVisible => Series.IsVisible = isVisible)
                .Subscribe();

            // Assigned after the subscription exists, so the input's visibility flows through to
            // Series.IsVisible.
            this.IsVisible = input.IsVisible;
        }

        /// <summary>
        /// Builds a detached copy of the chart state, so the snapshot is unaffected by later
        /// emissions or by changes to the live series.
        /// </summary>
        private SeriesSnapshot BuildSnapshot(
            ICollection<DataPoint> values,
            Func<LineSeries<DataPoint>, IEnumerable<ChartElement>> buildLabels)
        {
            // A fresh series from the same input, so it shares nothing with the live series.
            var series = ChartHelpers.ConstructSeries(Input);
            series.IsVisible = IsVisible;
            // Each point is copied into a new DataPoint, and nulls are kept so mirrored line
            // breaks survive.
            series.Values = values
                .Select(pt => pt == null ? null : new DataPoint(pt.X, pt.Y))
                .ToList();

            // Labels are built against the copied series, so their marker stroke comes from it.
            var labels = IsVisible && IsLabelVisible
                ? buildLabels(series).ToList()
                : [];

            return new SeriesSnapshot(series, labels);
        }

        /// <summary>
        /// With IsMax, keeps local maxima above zero; otherwise keeps local minima below zero. The
        /// comparison key is Y rounded to precision decimals, so at precision 2 both 1.234 and
        /// 1.2349 compare as 1.23. Each extreme that is kept yields a marker and a label.
        /// </summary>
        private static IEnumerable<ChartElement> BuildLabels(
            ICollection<DataPoint> pts,
            DataPointLabel? dataPointLabel,
            int precision,
            LineSeries<DataPoint> series)
        {
            // Without a label configuration there is nothing to mark.
            if (dataPointLabel == null) return [];

            var label = dataPointLabel.Value;

            // display the local maximums
            return (label.IsMax
                       ? pts.Where(pt => pt != null)
                            .GetLocalMaximums(pt => MathNet.Numerics.Precision.Round(pt.Y, precision))
                            .Where(pt => pt.Y > 0)
                       : pts.Where(pt => pt != null)
                            .GetLocalMinimums(pt => MathNet.Numerics.Precision.Round(pt.Y, precision))
                            .Where(pt => pt.Y < 0))
                .SelectMany(pt => GetVisualElements(pt, label, series));
        }

        /// <summary>
        /// Labels maxima of the top half and minima of the bottom half, ignoring IsMax. Zero-valued
        /// points are excluded by the strict sign filters.
        /// </summary>
        private static IEnumerable<ChartElement> BuildMirroredLabels(
            (ICollection<DataPoint> top, ICollection<DataPoint> bottom) pts,
            DataPointLabel? dataPointLabel,
            int precision,
            LineSeries<DataPoint> series)
        {
            if (dataPointLabel == null) return [];

            var label = dataPointLabel.Value;

            // display the local maximums
            var topVisuals = pts.top.Where(pt => pt != null)
                .GetLocalMaximums(pt => MathNet.Numerics.Precision.Round(pt.Y, precision))
                .Where(pt => pt.Y > 0)
                .SelectMany(pt => GetVisualElements(pt, !label.IsInverted, label.Formatter, series));

            // Bottom labels take the opposite placement to the top labels. With IsInverted false,
            // top labels sit above their points and bottom labels sit below.
            var bottomVisuals = pts.bottom.Where(pt => pt != null)
                .GetLocalMinimums(pt => MathNet.Numerics.Precision.Round(pt.Y, precision))
                .Where(pt => pt.Y < 0)
                .SelectMany(pt => GetVisualElements(pt, label.IsInverted, label.Formatter, series));

            // Top elements come first, then bottom elements.
            return topVisuals.Concat(bottomVisuals);
        }

        /// <summary>
        /// displayAbove is IsMax flipped by IsInverted. For example, IsMax true with IsInverted
        /// true gives false, so the label sits below the point.
        /// </summary>
        private static VisualElement[] GetVisualElements(DataPoint pt, DataPointLabel label, LineSeries<DataPoint> series)
            => GetVisualElements(pt, label.IsInverted ? !label.IsMax : label.IsMax, label.Formatter, series);

        /// <summary>
        /// Returns a 10x10-pixel ring marker and a text label anchored to the point in chart
        /// coordinates. The ring is centred by the (-5, -5) translate, filled white and stroked in
        /// the series colour. A label placed above is middle-aligned and shifted up 8 px; one
        /// placed below is start-aligned and shifted down 11 px. It has a white background with
        /// alpha 204.
        /// </summary>
        private static VisualElement[] GetVisualElements(DataPoint pt, bool displayAbove, Func<DataPoint, String> formatter, LineSeries<DataPoint> series) =>
            [
                // pt points
                new GeometryVisual<OvalGeometry>
                {
                    X = pt.X,
                    Y = pt.Y,
                    LocationUnit = MeasureUnit.ChartValues,
                    Width = 10,
                    Height = 10,
                    Translate = new (-5, -5),
                    SizeUnit = MeasureUnit.Pixels,
                    Fill = new SolidColorPaint
                    {
                        Color = SKColors.White,
                        ZIndex = 1000,
                    },
                    Stroke = new SolidColorPaint(
                        ((SolidColorPaint)series.Stroke).Color,
                        series.Stroke.StrokeThickness
                    )
                    {
                        // The ZIndex values 1000, 1001 and 1002 stack the fill, then the ring
                        // stroke, then the label text above both.
                        ZIndex = 1001,
                    }
                },

                // label points
                new LabelVisual
                {
                    Text = formatter(pt),
                    X = pt.X,
                    Y = pt.Y,
                    HorizontalAlignment = Align.End,
                    VerticalAlignment = displayAbove ? Align.Middle : Align.Start,
                    Translate = new LvcPoint(0, displayAbove ? -8 : 11),
                    TextSize = 10.5,
                    Paint = new SolidColorPaint(SKColors.Black)
                    {
                        ZIndex = 1002,
                    },
                    BackgroundColor = new(255, 255, 255, 204),
                    Padding = new Padding(0, -2, 0, -2),
                    LocationUnit = MeasureUnit.ChartValues
                }
            ];
    }
}
