// Stand-in for WPF-UI's NumberBox: a text box holding a nullable number. Text is read through the
// NumberFormatter (as parser) when focus leaves or Enter is pressed, clamped to Minimum/Maximum,
// and written back formatted; ValueChanged is raised when the value changes.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Wpf.Ui.Controls;

public interface INumberFormatter
{
    string FormatDouble(double? value);

    string FormatInt(int? value);

    string FormatUInt(uint? value);
}

public interface INumberParser
{
    double? ParseDouble(string value);

    int? ParseInt(string value);

    uint? ParseUInt(string value);
}

public class NumberBox : System.Windows.Controls.TextBox
{
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
        nameof(Value), typeof(double?), typeof(NumberBox),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
        nameof(Maximum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MaxValue));

    public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
        nameof(Minimum), typeof(double), typeof(NumberBox), new PropertyMetadata(double.MinValue));

    public static readonly DependencyProperty NumberFormatterProperty = DependencyProperty.Register(
        nameof(NumberFormatter), typeof(INumberFormatter), typeof(NumberBox), new PropertyMetadata(null));

    public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
        nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumberBox));

    public double? Value
    {
        get => (double?)GetValue(ValueProperty);
        set => SetValue(ValueProperty, value);
    }

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public INumberFormatter? NumberFormatter
    {
        get => (INumberFormatter?)GetValue(NumberFormatterProperty);
        set => SetValue(NumberFormatterProperty, value);
    }

    public event RoutedEventHandler ValueChanged
    {
        add => AddHandler(ValueChangedEvent, value);
        remove => RemoveHandler(ValueChangedEvent, value);
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        Commit();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        if (e.Key == Key.Enter)
            Commit();
    }

    private void Commit()
    {
        double? parsed = NumberFormatter is INumberParser parser
            ? parser.ParseDouble(Text)
            : double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double result) ? result : null;
        Value = parsed is { } number ? Math.Clamp(number, Minimum, Maximum) : null;
        Text = Format(Value);
    }

    private string Format(double? value) =>
        NumberFormatter?.FormatDouble(value) ?? value?.ToString(CultureInfo.CurrentCulture) ?? string.Empty;

    private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var box = (NumberBox)d;
        box.Text = box.Format((double?)e.NewValue);
        box.RaiseEvent(new RoutedEventArgs(ValueChangedEvent, box));
    }
}
