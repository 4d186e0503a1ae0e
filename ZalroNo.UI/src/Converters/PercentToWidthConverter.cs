using System.Globalization;
using System.Windows.Data;

namespace ZalroNo.UI.Converters;

/// <summary>
/// Computes a bar width in pixels. Supports both multi-value and
/// single-value binding modes.
///
/// Multi-value mode:
/// Values[0]: value (as double)
/// Values[1]: container width (as double)
/// Without a parameter: Values[0] is a percentage (0.0–1.0) of Values[1].
/// With a parameter (maximum bar width, default 200): the ratio
/// Values[0] / Values[1], clamped to 0–1, scales the maximum width.
/// With a third value: the ratio Values[0] / Values[1] scales Values[2].
///
/// Single-value mode:
/// Binding: <c>&lt;Binding Path="PercentageOfTotal"
/// Converter="{StaticResource PercentToWidthConverter}"
/// ConverterParameter="160" /&gt;</c>
/// Values: Double percentage (0.0–1.0) directly from ViewModel
/// Parameter: Maximum bar width in pixels (optional, default 200)
/// </summary>
public class PercentToWidthConverter : IMultiValueConverter, IValueConverter
{
    public object Convert(
        object[] values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        // Need at least two bindings
        if (values.Length < 2)
            return 0.0;

        double percentage;
        // Anything other than a boxed double, including an int or null, gives width 0.
        if (values[0] is double tagValue)
            percentage = tagValue;
        else
            return 0.0;

        // Two-bindings mode: [percentage, containerWidth(ActualWidth)]
        // Scales the bar relative to the container's available width.
        if (values.Length == 2
            && parameter == null)
        {
            // For example, 0.25 with a 400-wide container gives 100. A non-double width falls
            // through to the later branches, which end in 0.
            if (values[1] is double ratioContainerWidth)
                return Math.Clamp(percentage, 0, 1) * ratioContainerWidth;
        }

        // Three-bindings mode:
        // Values: [value, containerWidth, maxBarWidth]
        if (values.Length >= 3
            && values[1] is double containerWidth
            && values[2] is double maxBarWidth)
        {
            // Here values[0] is an absolute value, not a fraction. For example, 50 / 200 = 0.25,
            // and times a max of 160 gives 40. A container width of 0 makes the ratio infinity or
            // NaN before clamping.
            return Math.Clamp(percentage / containerWidth, 0, 1) * maxBarWidth;
        }

        // Two-bindings mode with explicit max bar width:
        // Values: [value, containerWidth]
        // Parameter: maximum bar width (default 200).
        if (values.Length == 2)
        {
            if (values[1] is double containerWidthVal)
            {
                // This branch is reached only when a parameter is present, because the
                // parameterless two-value case already returned above.
                double maxWidth = 200; // Default: bars grow up to 200px wide

                // The parameter is parsed with the invariant culture, so "160.5" works in every
                // locale.
                if (parameter is string param &&
                    double.TryParse(param, CultureInfo.InvariantCulture, out double parsedMax))
                {
                    maxWidth = parsedMax;
                }
                else if (parameter is double dblMax)
                {
                    maxWidth = dblMax;
                }

                // For example, 30 / 120 = 0.25, and times the default 200 gives 50.
                return Math.Clamp(percentage / containerWidthVal, 0, 1) * maxWidth;
            }
        }

        return 0.0;
    }

    public object[] ConvertBack(
        object value,
        Type[] targetTypes,
        object? parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Single-value mode for bindings that provide a pre-computed percentage
    /// (0.0–1.0) directly from the ViewModel.
    /// </summary>
    public object Convert(
        object value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        if (value is not double percentage)
            return 0.0;

        // Default bar width: 200px. Can be overridden via ConverterParameter
        // (e.g., "160" or a Double).
        double maxWidth = 200;

        // Unlike the multi-value path, this parse uses the current culture.
        if (parameter is string strParam &&
            double.TryParse(strParam, out double parsedMax))
            maxWidth = parsedMax;
        else if (parameter is double dblParam)
            maxWidth = dblParam;

        // Out-of-range fractions are clamped, so 1.3 gives the full width and -0.2 gives 0.
        return Math.Clamp(percentage, 0, 1) * maxWidth;
    }

    public object ConvertBack(
        object value,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
