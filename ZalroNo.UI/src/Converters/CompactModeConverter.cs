using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ZalroNo.UI.Converters;

/// <summary>
/// Converts two dimension values (typically a ContentPresenter's
/// <c>ActualWidth</c> and <c>ActualHeight</c>) into a <see cref="Visibility"/>.
/// Compact mode is on when both values are measured (greater than zero) and
/// either of them is below 200 device-independent pixels.
/// Returns <see cref="Visibility.Visible"/> when compact mode is <b>on</b> and
/// <see cref="Visibility.Collapsed"/> when it is <b>off</b>. Passing
/// <c>"Inverse"</c> as the converter parameter flips the result.
///
/// Strict <c>&lt;</c> on the threshold: a value exactly at 200 is not compact.
///
/// Usage in XAML (multi-value):
/// <code>
/// &lt;MultiBinding Converter="{StaticResource CompactModeConverter}"&gt;
///     &lt;Binding Path="ActualWidth"  RelativeSource="{RelativeSource AncestorType=ContentPresenter}" /&gt;
///     &lt;Binding Path="ActualHeight" RelativeSource="{RelativeSource AncestorType=ContentPresenter}" /&gt;
/// &lt;/MultiBinding&gt;
/// </code>
/// </summary>
public sealed class CompactModeConverter : IMultiValueConverter
{
    /// <summary>
    /// Lower bound in device-independent pixels: compact mode is on whenever
    /// width OR height drops below it.
    /// </summary>
    private const double AbsoluteFloor = 200.0;

    /// <inheritdoc />
    public object Convert(
        object[] values,
        Type targetType,
        object? parameter,
        CultureInfo culture)
    {
        // Unmeasured or non-double inputs count as not compact. With "Inverse", that means the
        // normal content is shown while layout is pending.
        bool compact = IsCompact(values);

        // "Inverse" mode: return Visible when compact is false, Collapsed otherwise.
        if (parameter is string param
            && param.Equals("Inverse", StringComparison.OrdinalIgnoreCase))
        {
            // The parameter is matched case-insensitively, so "inverse" also flips the result.
            compact = !compact;
        }

        // Collapsed (not Hidden) so the element releases its layout slot.
        return compact ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// <c>true</c> when the inputs are [width, height], both measured
    /// (greater than zero), and at least one of them is below
    /// <see cref="AbsoluteFloor"/>. Not-yet-measured values (zero or negative)
    /// give <c>false</c>.
    /// </summary>
    private static bool IsCompact(object[] values)
    {
        // Zero sizes appear before the first layout pass. Treating them as compact would make the
        // content flash to its compact form at startup.
        if (values.Length >= 2
            && values[0] is double actualWidth && values[1] is double actualHeight
            && actualWidth > 0 && actualHeight > 0)
        {
            // For example, 180 by 600 is compact, while 200 by 200 is not.
            if (actualWidth < AbsoluteFloor || actualHeight < AbsoluteFloor) return true;
        }

        return false;
    }

    /// <inheritdoc />
    public object[] ConvertBack(
        object value,
        Type[] targetTypes,
        object? parameter,
        CultureInfo culture)
    {
        // Sizes cannot be derived from visibility, so one-way bindings only.
        throw new NotSupportedException();
    }
}
