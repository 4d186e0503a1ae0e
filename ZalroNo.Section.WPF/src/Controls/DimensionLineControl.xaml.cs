/*
 * Draws one dimension line and decides whether its label fits. Two inputs drive the label: the
 * DimensionLine data and the InverseScale. A change to either re-evaluates the read-only
 * IsLabelVisible. A data change also rebuilds the label's inlines. InverseScale also feeds the
 * read-only NegativeInverseScale, which holds its negation. StrokeThickness is a plain property
 * with no callback.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using ZalroNo.Section.Core.Models;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls;

public partial class DimensionLineControl
{
    public static readonly DependencyProperty DimensionLineProperty =
        DependencyProperty.Register(
            nameof(DimensionLine),
            typeof(DimensionLineData),
            typeof(DimensionLineControl),
            new PropertyMetadata(null, OnLabelVisibilityInputChanged));

    public static readonly DependencyProperty StrokeThicknessProperty =
        DependencyProperty.Register(
            nameof(StrokeThickness),
            typeof(double),
            typeof(DimensionLineControl),
            new PropertyMetadata(1.0));

    public static readonly DependencyProperty InverseScaleProperty =
        DependencyProperty.Register(
            nameof(InverseScale),
            typeof(double),
            typeof(DimensionLineControl),
            new PropertyMetadata(1.0, OnInverseScaleChanged));

    private static readonly DependencyPropertyKey IsLabelVisiblePropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(IsLabelVisible),
            typeof(bool),
            typeof(DimensionLineControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty IsLabelVisibleProperty =
        IsLabelVisiblePropertyKey.DependencyProperty;

    /// <summary>
    /// The default of -1 matches the negation of InverseScale's default of 1.
    /// </summary>
    private static readonly DependencyPropertyKey NegativeInverseScalePropertyKey =
        DependencyProperty.RegisterReadOnly(
            nameof(NegativeInverseScale),
            typeof(double),
            typeof(DimensionLineControl),
            new PropertyMetadata(-1.0));

    public static readonly DependencyProperty NegativeInverseScaleProperty =
        NegativeInverseScalePropertyKey.DependencyProperty;

    private static void OnInverseScaleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (DimensionLineControl)d;
        // Holds the negation of the new scale, so 2.5 becomes -2.5. Visibility is then recomputed
        // because the label test divides by this scale.
        control.SetValue(NegativeInverseScalePropertyKey, -(double)e.NewValue);
        control.UpdateLabelVisibility();
    }

    private static void OnLabelVisibilityInputChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = (DimensionLineControl)d;
        control.UpdateLabelVisibility();
        control.UpdateLabelInlines();
    }

    private void UpdateLabelInlines()
    {
        DimensionLineData? line = DimensionLine;
        LabelTextBlock.Inlines.Clear();
        if (line is null)
        {
            return;
        }

        // Without a subscript the label is one plain run of LabelText. With a subscript it is
        // built as an italic symbol, a smaller lowered subscript and then the value text.
        if (string.IsNullOrEmpty(line.LabelSubscript))
        {
            LabelTextBlock.Inlines.Add(new Run(line.LabelText));
            return;
        }

        LabelTextBlock.Inlines.Add(new Run(line.LabelSymbol) { FontStyle = FontStyles.Italic });
        LabelTextBlock.Inlines.Add(new Run(line.LabelSubscript)
        {
            FontSize = 10.2,
            BaselineAlignment = BaselineAlignment.Subscript,
        });
        LabelTextBlock.Inlines.Add(new Run(line.LabelValueText));
    }

    private void UpdateLabelVisibility()
    {
        DimensionLineData? line = DimensionLine;
        double scale = InverseScale;
        bool visible;
        if (line is null)
        {
            visible = false;
        }
        else if (scale <= 0 || line.AlwaysShowLabel)
        {
            visible = true;
        }
        else
        {
            double dx = line.AnchorB.X - line.AnchorA.X;
            double dy = line.AnchorB.Y - line.AnchorA.Y;
            // The anchor distance divided by InverseScale must reach 30. For anchors (0,0) and
            // (60,0), a scale of 2 gives 30 and shows the label, while a scale of 3 gives 20 and
            // hides it.
            visible = Math.Sqrt(dx * dx + dy * dy) / scale >= 30.0;
        }
        SetValue(IsLabelVisiblePropertyKey, visible);
    }

    public DimensionLineData? DimensionLine
    {
        get => (DimensionLineData?)GetValue(DimensionLineProperty);
        set => SetValue(DimensionLineProperty, value);
    }

    public double StrokeThickness
    {
        get => (double)GetValue(StrokeThicknessProperty);
        set => SetValue(StrokeThicknessProperty, value);
    }

    public double InverseScale
    {
        get => (double)GetValue(InverseScaleProperty);
        set => SetValue(InverseScaleProperty, value);
    }

    public bool IsLabelVisible => (bool)GetValue(IsLabelVisibleProperty);

    public double NegativeInverseScale => (double)GetValue(NegativeInverseScaleProperty);

    public DimensionLineControl()
    {
        InitializeComponent();
    }
}
