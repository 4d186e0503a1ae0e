/*
 * Lays out a LaTeX formula as a vertical stack of FormulaControl lines, breaking it so each line
 * fits the width offered during measure. The break points come from a LatexLineSplitter created
 * for the current Scale. Rebuilding happens inside MeasureOverride and is skipped while the
 * formula, width and scale match the values from the last rebuild. The property callbacks disturb
 * those cached values so the next measure is forced to rebuild.
 */
using ZalroNo.Desktop.Services;
using System.Windows;
using System.Windows.Controls;
using WpfMath.Controls;

namespace ZalroNo.Desktop.Controls;

public class FormulaBlock : StackPanel
{
    public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
        nameof(Formula), typeof(string), typeof(FormulaBlock),
        new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsMeasure,
            OnFormulaChanged));

    public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
        nameof(Scale), typeof(double), typeof(FormulaBlock),
        new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.AffectsMeasure,
            OnScaleChanged));

    public string Formula
    {
        get => (string)GetValue(FormulaProperty);
        set => SetValue(FormulaProperty, value);
    }

    public double Scale
    {
        get => (double)GetValue(ScaleProperty);
        set => SetValue(ScaleProperty, value);
    }

    /// <summary>
    /// The splitter is built for a specific scale and is replaced whenever Scale changes.
    /// </summary>
    private LatexLineSplitter _splitter = new(14.0);
    /// <summary>
    /// A width of -1 never lies within 1 of a real constraint, so the first measure always
    /// rebuilds.
    /// </summary>
    private double _lastRenderedWidth = -1;
    private string _lastRenderedFormula = "";
    private double _lastRenderedScale = 14.0;

    public FormulaBlock()
    {
        Orientation = Orientation.Vertical;
    }

    /// <summary>
    /// The child lines are replaced before the base measure, so the stack is measured with the
    /// lines that fit this width.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        Rebuild(constraint.Width);
        return base.MeasureOverride(constraint);
    }

    private void Rebuild(double availableWidth)
    {
        // Width changes under 1 unit and scale changes under 0.01 reuse the existing lines. This
        // avoids rebuilding on tiny layout jitter.
        if (string.Equals(_lastRenderedFormula, Formula, StringComparison.Ordinal) &&
            Math.Abs(_lastRenderedWidth - availableWidth) < 1.0 &&
            Math.Abs(_lastRenderedScale - Scale) < 0.01)
        {
            return;
        }

        _lastRenderedFormula = Formula;
        _lastRenderedWidth = availableWidth;
        _lastRenderedScale = Scale;

        Children.Clear();

        // Blank or whitespace-only text leaves the stack empty, and the cache still records it so
        // it is not rebuilt again.
        if (string.IsNullOrWhiteSpace(Formula))
            return;

        // An unbounded width, as in a horizontal scroller, keeps the whole formula on a single
        // line.
        var lines = double.IsFinite(availableWidth)
            ? _splitter.SplitToFitWidth(Formula, availableWidth)
            : [Formula];

        foreach (var line in lines)
        {
            Children.Add(new FormulaControl
            {
                Formula = line,
                Scale = Scale,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left
            });
        }
    }

    private static void OnFormulaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var block = (FormulaBlock)d;
        // Setting a value that differs from ordinary formula text makes the next Rebuild skip its
        // early return.
        block._lastRenderedFormula = "\0";
        block.InvalidateMeasure();
    }

    private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var block = (FormulaBlock)d;
        // The scale is also reset to -1 so the cached comparison fails and the lines are split
        // again with the new splitter.
        block._splitter = new LatexLineSplitter((double)e.NewValue);
        block._lastRenderedScale = -1;
        block.InvalidateMeasure();
    }
}
