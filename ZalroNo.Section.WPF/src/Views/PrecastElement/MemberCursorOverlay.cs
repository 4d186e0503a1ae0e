using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ZalroNo.UI.Controls;
using LiveChartsCore.SkiaSharpView.WPF;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>The cursor across the member's column: the one hover line drawn over the elevation strip
/// and the plots below it, broken around every readout, box and label it crosses. A governing cut
/// also gets a dashed tick of its own.</summary>
public sealed class MemberCursorOverlay : FrameworkElement
{
   /// <summary>The inset from a plot's top to its charted band, in DIPs.</summary>
   public const double PlotTop = 6d;

   /// <summary>The inset from a plot's bottom to its charted band, in DIPs.</summary>
   public const double PlotBottom = 8d;

   /// <summary>The clearance the line keeps around a readout, in DIPs.</summary>
   private const double LabelClearance = 2d;

   /// <summary>A dash on and a dash off, in DIPs.</summary>
   private static readonly double[] TickDash = { 3d, 2d };

   public static readonly DependencyProperty InkProperty = Brushed(nameof(Ink));
   public static readonly DependencyProperty TickInkProperty = Brushed(nameof(TickInk));
   public static readonly DependencyProperty GoverningX_mProperty =
      DependencyProperty.Register(nameof(GoverningX_m), typeof(double?), typeof(MemberCursorOverlay),
         new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

   /// <summary>The member plot views the line runs through; hidden or too short plots are skipped.</summary>
   public IReadOnlyList<FrameworkElement> Plots { get; set; } = [];

   /// <summary>The dock's boxes the line breaks around; hidden boxes are skipped.</summary>
   public IReadOnlyList<FrameworkElement> Boxes { get; set; } = [];

   /// <summary>A chart's label areas, in the chart's own coordinates, that the line breaks around.</summary>
   public Func<CartesianChart, IEnumerable<Rect>> PlotLabels { get; set; } =
      static _ => [];

   public MemberCursorOverlay()
   {
      // The overlay is not hit-testable, so the mouse reaches the strip and plots beneath it.
      IsHitTestVisible = false;
      // A resource reference, so a theme change re-inks the line.
      MemberCursor.Inks(this, InkProperty);
   }

   /// <summary>The line's ink — the shared cursor brush.</summary>
   public Brush? Ink
   {
      get => (Brush?)GetValue(InkProperty);
      set => SetValue(InkProperty, value);
   }

   /// <summary>The ink of the governing cut's dashed tick.</summary>
   public Brush? TickInk
   {
      get => (Brush?)GetValue(TickInkProperty);
      set => SetValue(TickInkProperty, value);
   }

   /// <summary>The member (global) x of the governing cut; none gives no tick.</summary>
   public double? GoverningX_m
   {
      get => (double?)GetValue(GoverningX_mProperty);
      set => SetValue(GoverningX_mProperty, value);
   }

   /// <summary>The elevation strip; its cursor breaks are cleared by the line.</summary>
   public MemberElevationView? Strip { get; set; }

   /// <summary>The dock's labels: visible text blocks are cleared by their inked width, buttons and
   /// segmented groups by their whole box.</summary>
   public FrameworkElement? Labels { get; set; }

   private static DependencyProperty Brushed(string name) =>
      DependencyProperty.Register(name, typeof(Brush), typeof(MemberCursorOverlay),
         new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

   protected override void OnRender(DrawingContext context)
   {
      // Every x comes from the strip's axis, so without a visible strip, its axis and its bounds,
      // nothing is drawn.
      if (Strip is not { IsVisible: true, Axis: { } axis } strip
          || strip.StripBounds is not { } strip_px)
         return;
      // overlay-local coordinates, measured once rather than pass by pass
      var topY = strip.TranslatePoint(new Point(0d, strip_px.Top), this).Y;
      var plotSpans = new List<(double Top, double Bottom)>();
      foreach (var plot in Plots) {
         // hidden or too short plots get no span
         if (!plot.IsVisible || plot.ActualHeight <= 14d) continue;
         var plotTopY = plot.TranslatePoint(new Point(0d, 0d), this).Y;
         // A plot at y 100 and 50 tall gives the band 106 to 142.
         plotSpans.Add((plotTopY + PlotTop, plotTopY + plot.ActualHeight - PlotBottom));
      }

      // the picked cut's x on the overlay, if any
      var pickedX = strip.Elevation?.PickedX_m is { } picked ? (double?)X(picked) : null;
      var readouts = Readouts(strip).ToList();
      // the governing cut's dashed tick, over the strip and each plot, unless the cursor is on it
      if (GoverningX_m is { } cut_x && TickInk is { } tick_ink && pickedX != X(cut_x)) {
         var tick_pen = Frozen(new Pen(tick_ink, 1d) { DashStyle = new DashStyle(TickDash, 0d) });
         // The half-pixel offset centres the 1 dp line on a pixel, so it fills one pixel instead
         // of two half pixels.
         var tick_px = X(cut_x) + 0.5;
         // The strip's own span goes first, then each plot's band.
         foreach (var (plotTop, plotBottom) in plotSpans.Prepend((topY, topY + strip_px.Height)))
            DrawAround(context, readouts, tick_pen, tick_px, plotTop, plotBottom);
      }

      // the cursor itself, last, from the strip's cursor top down to the lowest plot in view
      if (Ink is not { } ink || pickedX is not { } x) return;
      // With no cursor top, the line starts at the strip's top.
      var echoY = strip.CursorTop ?? strip_px.Top;
      var echoTop = strip.TranslatePoint(new Point(0d, echoY), this).Y;
      // Only plots whose top lies within the overlay extend the line. With none, it ends at the
      // strip's bottom.
      var cursorEnd = plotSpans.Where(plot => plot.Top < ActualHeight).Select(plot => plot.Bottom)
         .DefaultIfEmpty(topY + strip_px.Height).Max();
      DrawAround(context, readouts, MemberCursor.Pen(ink), x, Math.Max(0d, echoTop), Math.Min(cursorEnd, ActualHeight));
   }

   /// <summary>
   /// This relies on Strip and its Axis being set, which OnRender checks before calling it.
   /// </summary>
   private double X(double x_m) => MemberCursor.Snapped(Strip!
      .TranslatePoint(new Point(Strip!.Axis!.XAt(x_m), 0d), this).X);

   /// <summary>Draws the line top to bottom, broken around every readout it crosses.</summary>
   private static void DrawAround(DrawingContext context, IEnumerable<Rect> readouts, Pen pen, double x,
      double from, double end)
   {
      // These are the readouts whose widened horizontal range holds x, ordered by top. A label
      // spanning 40 to 50 gives a break from 38 to 52, so a line from 0 to 100 is drawn 0 to 38,
      // then 52 to 100.
      foreach (var (start, stop) in readouts.Where(label =>
           label.Left - LabelClearance <= x && x <= label.Right + LabelClearance)
        .Select(label => (Top: label.Top - LabelClearance, Bottom: label.Bottom + LabelClearance))
        .OrderBy(label => label.Top)) {
         if (start > from) context.DrawLine(pen, new Point(x, from), new Point(x, Math.Min(start, end)));
         // Math.Max keeps overlapping or nested readouts from moving the start back up.
         from = Math.Max(from, stop);
         // Once a readout reaches the end, nothing remains to draw.
         if (from >= end) return;
      }
      context.DrawLine(pen, new Point(x, from), new Point(x, end));
   }

   private IEnumerable<Rect> Readouts(MemberElevationView strip)
   {
      foreach (var label in strip.CursorBreaks)
         yield return new Rect(strip.TranslatePoint(label.TopLeft, this), label.Size);

      foreach (var chart in Plots.OfType<EtaChartView>().Where(chart => chart.IsVisible))
         foreach (var label in chart.CursorBreaks)
            yield return new Rect(chart.TranslatePoint(label.TopLeft, this), label.Size);

      foreach (var box in Boxes.Where(box => box.IsVisible))
         yield return new Rect(box.TranslatePoint(new Point(0d, 0d), this), box.RenderSize);

      foreach (var plot in Plots.OfType<CartesianChart>().Where(plot => plot.IsVisible))
         foreach (var label in PlotLabels(plot))
            yield return new Rect(plot.TranslatePoint(label.TopLeft, this), label.Size);

      if (Labels is not { } labels) yield break;
      if (!labels.IsVisible) yield break;
      // This is a depth-first walk of the visual tree, using an explicit stack.
      var pending = new Stack<DependencyObject>([labels]);
      while (pending.Count > 0) {
         var node = pending.Pop();
         if (node is UIElement z) {
            if (!z.IsVisible) continue;
            // The elevation, plan and chart subtrees are not searched.
            if (node is MemberElevationView or MemberPlanView or CartesianChart) continue;
            // A matched element yields its box and ends the descent, so a button's inner text adds
            // no second box.
            if (node is TextBlock { ActualWidth: > 0d } inked){ yield return Inked(inked); continue; }
            if (node is ButtonBase or SegmentedRadioGroup
               && node is FrameworkElement { ActualWidth: > 0d } ctrl) {
               yield return new Rect(ctrl.TranslatePoint(new Point(0d, 0d), this), ctrl.RenderSize);
               continue;
            }
         }
         for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            pending.Push(VisualTreeHelper.GetChild(node, i));
      }
   }

   private Rect Inked(TextBlock text)
   {
      var width = text.ActualWidth;
      // The inked width is the desired width less the horizontal margins, clamped to the actual
      // width. A desired width of 60 with margins 4 and 4 gives 52.
      var inkRight = Math.Min(width, Math.Max(0d, text.DesiredSize.Width - text.Margin.Left - text.Margin.Right));
      // With an actual width of 120 and an inked width of 52, right alignment starts the ink at 68
      // and centring starts it at 34.
      var left = text.TextAlignment switch
      {
         TextAlignment.Right => text.ActualWidth - inkRight,
         TextAlignment.Center => (text.ActualWidth - inkRight) / 2d,
         _ => 0d,
      };
      return new Rect(text.TranslatePoint(new Point(left, 0d), this), new Size(inkRight, text.ActualHeight));
   }

   private static Pen Frozen(Pen pen)
   {
      pen.Freeze();
      return pen;
   }
}
