/*
 * Splits text into code runs and plain runs, formats each in the monospaced or the sans family,
 * and draws them left to right on one baseline. Of builds and formats the runs once, the
 * constructor measures them, and Draw places each run so that its baseline meets the shared one.
 */
using System.Collections.Immutable;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.ViewModels.PrecastElement;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>Text drawn on a canvas as formatted runs – code runs in the monospaced family, the rest in the sans family – sitting on a shared baseline.</summary>
internal sealed class CanvasText
{
    private readonly ImmutableArray<FormattedText> _runs;
    private readonly double                        _baseline;

    private CanvasText(ImmutableArray<FormattedText> runs)
    {
        _runs     = runs;
        // The shared baseline is the largest baseline offset among the runs, so every other run is
        // lowered to meet it.
        _baseline = runs.IsEmpty ? 0 : runs.Max(run => run.Baseline);
        // Every run but the last counts its trailing spaces, since they part it from the next run;
        // the last run's trailing spaces add no visible width.
        Width     = runs.IsEmpty ? 0 : runs[..^1].Sum(run => run.WidthIncludingTrailingWhitespace) + runs[^1].Width;
        Height    = runs.IsEmpty ? 0 : runs.Max(run => _baseline - run.Baseline + run.Height);
    }

    public double Width  { get; }
    public double Height { get; }

    public static CanvasText Of(string text, Brush brush, FontFamily sans, FontFamily mono,
                               double size, double pixelsPerDip)
        => new(ImmutableCollectionsMarshal.AsImmutableArray(
                   MemberDrawingType.Runs(text)
                                    .Select(run => new FormattedText(
                                         run.Text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                                         new(run.IsCode ? mono : sans, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                         size, brush, pixelsPerDip))
                                    .ToArray()));

    public void Draw(DrawingContext context, Point at)
    {
        var x = at.X;

        foreach (FormattedText run in _runs)
        {
            // Lowering each run by the gap between the shared baseline and its own lines every
            // baseline up.
            context.DrawText(run, new(x, at.Y + _baseline - run.Baseline));
            x += run.WidthIncludingTrailingWhitespace;
        }
    }
}
