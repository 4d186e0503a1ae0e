/*
 * A user control row whose dependency properties carry a label, an identifier, a nullable number
 * and the bounds of an inner number field named Field. Value binds two-way by default, so a
 * binding on it pushes edits back to its source without naming a mode. Minimum and SmallChange
 * pass each new value straight to Field through change callbacks. They start as NaN, and callbacks
 * run only on a change, so Field keeps its own settings until a host sets them.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>A dimension input row - a label with a number field.</summary>
public partial class DimensionRow : UserControl
{
    public static readonly DependencyProperty LabelProperty =
        DependencyProperty.Register(nameof(Label), typeof(string), typeof(DimensionRow),
            new PropertyMetadata(""));

    public static readonly DependencyProperty FieldIdProperty =
        DependencyProperty.Register(nameof(FieldId), typeof(string), typeof(DimensionRow),
            new PropertyMetadata(""));

    public static readonly DependencyProperty ValueProperty =
        DependencyProperty.Register(nameof(Value), typeof(double?), typeof(DimensionRow),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty MinimumProperty =
        DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(DimensionRow),
            new PropertyMetadata(double.NaN, (row, e) => ((DimensionRow)row).Field.Minimum = (double)e.NewValue!));

    public static readonly DependencyProperty SmallChangeProperty =
        DependencyProperty.Register(nameof(SmallChange), typeof(double), typeof(DimensionRow),
            new PropertyMetadata(double.NaN, (row, e) => ((DimensionRow)row).Field.SmallChange = (double)e.NewValue!));

    /// <summary>
    /// Field is created by InitializeComponent, so the Minimum and SmallChange callbacks rely on
    /// this constructor having run first.
    /// </summary>
    public DimensionRow() => InitializeComponent();

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string FieldId
    {
        get => (string)GetValue(FieldIdProperty);
        set => SetValue(FieldIdProperty, value);
    }

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public double SmallChange
    {
        get => (double)GetValue(SmallChangeProperty);
        set => SetValue(SmallChangeProperty, value);
    }
}
