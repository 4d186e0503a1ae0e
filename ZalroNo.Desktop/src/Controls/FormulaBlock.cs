using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using ZalroNo.Desktop.Services;

using WpfMath.Controls;

namespace ZalroNo.Desktop.Controls;

/// <summary>
/// A vertical <see cref="StackPanel"/> that renders a formula as separate <see cref="FormulaBlockLine"/>
/// children, split to fit within the available width.
/// <para/>
/// Set <see cref="WrapWidth"/> so that a wrap opportunity exists when the layout constraint itself is
/// unbounded. Left <c>double.PositiveInfinity</c> (the default) with an unbounded constraint, the block
/// lays everything out on one line, like a bare <see cref="FormulaControl"/>.
/// </summary>
public class FormulaBlock : StackPanel
{
    /// <summary>The full LaTeX string to render.</summary>
    public static readonly DependencyProperty FormulaProperty = DependencyProperty.Register(
        nameof(Formula), typeof(string), typeof(FormulaBlock),
        new FrameworkPropertyMetadata(string.Empty,
            FrameworkPropertyMetadataOptions.AffectsMeasure, OnFormulaChanged));

    /// <summary>The shared scale of every line's own formula.</summary>
    public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register(
        nameof(Scale), typeof(double), typeof(FormulaBlock),
        new FrameworkPropertyMetadata(14.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure, OnScaleChanged));

    /// <summary>
    /// The width available to one line's own formula before it must wrap, used when the layout
    /// constraint's width is not finite.
    /// </summary>
    public static readonly DependencyProperty WrapWidthProperty = DependencyProperty.Register(
        nameof(WrapWidth), typeof(double), typeof(FormulaBlock),
        new FrameworkPropertyMetadata(double.PositiveInfinity,
            FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>A small fixed gap between consecutive lines.</summary>
    public static readonly DependencyProperty LineSpacingProperty = DependencyProperty.Register(
        nameof(LineSpacing), typeof(double), typeof(FormulaBlock),
        new FrameworkPropertyMetadata(6.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Built at 14 to match Scale's default, because OnScaleChanged only runs when Scale changes
    /// from it. _lastRenderedScale starts at 14 for the same reason.
    /// </summary>
    private LatexLineSplitter _splitter = new(14.0);

    public FormulaBlock()
    {
        Orientation = Orientation.Vertical;
    }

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

    public double WrapWidth
    {
        get => (double)GetValue(WrapWidthProperty);
        set => SetValue(WrapWidthProperty, value);
    }

    public double LineSpacing
    {
        get => (double)GetValue(LineSpacingProperty);
        set => SetValue(LineSpacingProperty, value);
    }

    // Re-split only when the available width, the formula text, or the scale actually change — not on
    // every measure pass, which WPF repeats frequently. Width uses a coarse tolerance rather than exact
    // floating-point equality so a resize that lands within 1 DIP reuses the existing split.
    private double _lastRenderedWidth = -1;
    private string _lastRenderedFormula = "";
    private double _lastRenderedScale = 14.0;

    protected override Size MeasureOverride(Size constraint)
    {
        if (!double.IsFinite(constraint.Width) && WrapWidthIsStillBinding())
            return default;

        Rebuild(constraint.Width);

        // The base StackPanel measures the lines just built, stacking them top to bottom.
        return base.MeasureOverride(constraint);
    }

    private bool WrapWidthIsStillBinding()
    {
        return BindingOperations.GetBindingExpressionBase(this, WrapWidthProperty) is
            { Status: BindingStatus.Unattached };
    }

    private static void OnFormulaChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var block = (FormulaBlock)d;
        // Only clear the cache key rather than calling Rebuild directly; the next measure pass re-splits.
        block._lastRenderedFormula = "\0";
        block.InvalidateMeasure();
    }

    private static void OnScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var block = (FormulaBlock)d;
        // The splitter is built for one scale, so a new one replaces it, and -1 makes the scale
        // check fail on the next measure so the formula is re-split.
        block._splitter = new LatexLineSplitter((double)e.NewValue);
        block._lastRenderedScale = -1;
        block.InvalidateMeasure();
    }

    private void Rebuild(double availableWidth)
    {
        // A finite constraint always wins. WrapWidth applies only when the constraint is
        // unbounded, and if WrapWidth is also infinite the formula stays on one line.
        var width = double.IsFinite(availableWidth) ? availableWidth : WrapWidth;
        // Example: a split made at width 400.0 is reused for 400.6 but redone at 401.0.
        if (string.Equals(_lastRenderedFormula, Formula, StringComparison.Ordinal) &&
            Math.Abs(_lastRenderedWidth - width) < 1.0 &&
            Math.Abs(_lastRenderedScale - Scale) < 0.01)
            return;

        _lastRenderedFormula = Formula;
        _lastRenderedWidth = width;
        _lastRenderedScale = Scale;

        // Cleared before the blank check so a blank formula leaves no old lines behind.
        Children.Clear();
        if (string.IsNullOrWhiteSpace(Formula))
            return;

        // The whole text becomes a single line when no finite width was available to split against.
        IReadOnlyList<string> lines = double.IsFinite(width)
            ? _splitter.SplitToFitWidth(Formula, width)
            : [Formula];

        var lineGap = LineSpacing;
        for (var index = 0; index < lines.Count; index++)
        {
            // Only lines after the first get the top gap, so three lines at spacing 6 add 12 in
            // total.
            Children.Add(new FormulaBlockLine
            {
                Formula = lines[index],
                Scale = Scale,
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, index == 0 ? 0 : lineGap, 0, 0),
            });
        }
    }
}
