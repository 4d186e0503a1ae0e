/*
 * Shows an element only when the bound value equals the converter parameter and collapses it
 * otherwise. Going back, true yields the parameter and anything else leaves the source untouched.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BeamEC2.WPF.Resources.Converters;

public class EnumToVisibleVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value.Equals(parameter)
            ? Visibility.Visible
            : Visibility.Collapsed;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value.Equals(true) ? parameter : Binding.DoNothing;
}
