using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.WPF.ViewModels.Visualization;

using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// Dispatches a cartesian-chart hover hit to its case-part kind.
/// </summary>
/// <remarks>
/// Variant order is load-bearing: a load case point outside the ring
/// series is checked first, then a service-load-state point, then the
/// ring series point (reported as the ringed service case when one is
/// given), then control points, annotations and the envelope curve, and
/// finally <see cref="Nothing"/>.
/// </remarks>
internal abstract record ChartHover
{
   /// <summary>
   /// The private constructor means only the nested records can derive, so the set of cases is
   /// closed and Match covers every one of them.
   /// </summary>
   private ChartHover()
   {
   }

   /// <summary>
   /// Dispatches to the arm matching this hit.
   /// </summary>
   /// <param name="loadCase">The action invoked for the
   /// <see cref="LoadCase"/> arm; receives itself.</param>
   /// <param name="controlPoint">The action invoked for the
   /// <see cref="ControlPoint"/> arm; receives itself.</param>
   /// <param name="annotation">The action invoked for the
   /// <see cref="Annotation"/> arm; receives itself.</param>
   /// <param name="envelopePoint">The action invoked for the
   /// <see cref="EnvelopePoint"/> arm; receives itself.</param>
   /// <param name="serviceLoadCase">The action invoked for the
   /// <see cref="ServiceLoadCase"/> arm; receives itself.</param>
   /// <param name="nothing">The action invoked for the
   /// <see cref="Nothing"/> arm; receives itself.</param>
   public abstract void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
      Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing);

   /// <summary>
   /// Detects the hovered element.
   /// </summary>
   /// <param name="chart">The chart being hit-tested.</param>
   /// <param name="pointer">The hovered point.</param>
   /// <param name="series">The chart series collection.</param>
   /// <param name="capacityExplanation">Explanation shown for the
   /// capacity-point hover.</param>
   /// <param name="floorExplanation">Explanation shown for minimum-moment
   /// floor hovers; <see langword="null"/> to skip the floor check.
   /// </param>
   /// <param name="envelope">The maximum positive moment envelope curve
   /// points.</param>
   /// <param name="ringedServiceCase">The load case ringed in the chart,
   /// used to resolve an ambiguous ring-point hover; may be
   /// <see langword="null"/>.</param>
   /// <returns>The detected hover.</returns>
   public static ChartHover At(
      ICartesianChartView chart, Point pointer,
      ObservableCollection<ISeries> series,
      InlineMathProse capacityExplanation, string? floorExplanation,
      IReadOnlyList<EnvelopeCurvePoint> envelope,
      SlsContextPoint? ringedServiceCase)
   {
      // Materialised once so every check below reads the same hit-test result rather than
      // enumerating the query again.
      List<ChartPoint> points = chart.GetPointsAt(
         new LiveChartsCore.Drawing.LvcPointD(pointer.X, pointer.Y),
         FindingStrategy.Automatic).ToList();
      // The ring is taken by position. With fewer than six series it is null, and every load case
      // point then counts as outside it.
      ISeries? ring = series.Count > 5 ? series[5] : null;
      // A load case point on any other series wins over the ring's own point, even where the two
      // overlap under the pointer.
      if (points.Where(p => !ReferenceEquals(p.Context.Series, ring))
            .Select(p => p.Context.DataSource).OfType<LoadCasePoint>().FirstOrDefault()
         is LoadCasePoint ringed)
      {
         return new LoadCase(ringed);
      }
      // This runs before the ring check, so the ring's point is reported only when no
      // service-load-state point is under the pointer.
      if (points.Select(p => p.Context.DataSource).OfType<SlsContextPoint>()
            .FirstOrDefault() is SlsContextPoint slsPoint)
      {
         return new ServiceLoadCase(slsPoint);
      }
      if (points.Where(p => ReferenceEquals(p.Context.Series, ring))
            .Select(p => p.Context.DataSource).OfType<LoadCasePoint>().FirstOrDefault()
         is LoadCasePoint point)
      {
         // When a ringed service case is given, a hover on the ring reports that case instead of
         // the load case point under the pointer.
         return ringedServiceCase is { } slsMatch
            ? new ServiceLoadCase(slsMatch)
            : new LoadCase(point);
      }
      // Control points rank below load cases and service cases, so an overlapping case point hides
      // the marker.
      if (points.Select(p => p.Context.DataSource)
            .OfType<ControlPointMarker>().FirstOrDefault()
         is ControlPointMarker marker)
      {
         return new ControlPoint(marker);
      }
      // The capacity series is taken by position; with fewer than nine series this check is
      // skipped. Any point of that series under the pointer counts.
      if (series.Count > 8 && points.Any(p => ReferenceEquals(p.Context.Series, series[8])))
      {
         return new Annotation("Capacity point", capacityExplanation);
      }
      // A null explanation turns the floor check off entirely, even when the pointer is over the
      // floor.
      if (floorExplanation is not null &&
          CaseContextAnnotationSeries.IsOverFloor(chart, pointer, series))
      {
         return new Annotation("Minimum moment", (InlineMathProse)floorExplanation);
      }
      // The envelope is tried after every marker and annotation, so a marker lying on the curve is
      // reported as that marker.
      if (EnvelopeHoverSeries.TryHover(chart, pointer, envelope) is EnvelopeHoverHit hit)
      {
         return new EnvelopePoint(hit);
      }
      // Reached when no check matched, including when the hit test returned no points at all.
      return Nothing.Instance;
   }

   /// <summary>
   /// Hover on a combined load case; carries the matched chart point.
   /// </summary>
   public sealed record LoadCase(LoadCasePoint Point) : ChartHover
   {
      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         loadCase(this);
   }

   /// <summary>
   /// Hover on a control-point ring; carries the matched marker.
   /// </summary>
   public sealed record ControlPoint(ControlPointMarker Marker) : ChartHover
   {
      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         controlPoint(this);
   }

   /// <summary>
   /// Hover on an aggregate annotation (capacity or minimum-moment
   /// floor); carries its display heading and explanation.
   /// </summary>
   public sealed record Annotation(string Heading, InlineMathProse Explanation) : ChartHover
   {
      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         annotation(this);
   }

   /// <summary>
   /// Hover on the envelope curve or its hit band; carries the geometric
   /// match the tooltip formats from.
   /// </summary>
   public sealed record EnvelopePoint(EnvelopeHoverHit Hit) : ChartHover
   {
      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         envelopePoint(this);
   }

   /// <summary>
   /// Hover on a service-load-state case point; carries the matched
   /// point.
   /// </summary>
   public sealed record ServiceLoadCase(SlsContextPoint Point) : ChartHover
   {
      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         serviceLoadCase(this);
   }

   /// <summary>
   /// Hit testing matched nothing on the cartesian chart.
   /// </summary>
   public sealed record Nothing : ChartHover
   {
      /// <summary>The shared singleton; the case carries no data, so one
      /// instance serves every empty hover.</summary>
      public static readonly Nothing Instance = new();

      /// <inheritdoc/>
      public override void Match(Action<LoadCase> loadCase, Action<ControlPoint> controlPoint, Action<Annotation> annotation,
         Action<EnvelopePoint> envelopePoint, Action<ServiceLoadCase> serviceLoadCase, Action<Nothing> nothing) =>
         nothing(this);
   }
}
