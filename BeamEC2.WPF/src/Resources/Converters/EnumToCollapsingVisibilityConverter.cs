/*
 * Hides an element when the bound value equals the converter parameter and shows it otherwise.
 * Going back, true yields the parameter and anything else leaves the source untouched.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BeamEC2.WPF.Resources.Converters;

public class EnumToCollapsingVisibilityConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        => value.Equals(parameter)
            ? Visibility.Collapsed
            : Visibility.Visible;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        => value.Equals(true) ? parameter : Binding.DoNothing;
}
