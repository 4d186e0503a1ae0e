using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BeamEC2.WPF.Resources.Converters
{
    /// <summary>
    /// Multi-binding converter that turns "all values true" into Visible and anything else into
    /// Collapsed.
    /// </summary>
    public class BooleanAllToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any values are unset, return collapsed
            if (values.Any(v => v == DependencyProperty.UnsetValue))
            {
                return Visibility.Collapsed;
            }
            
            // Checks that all values are true, if so returns visibile otherwise not visible
            return values.Cast<bool>().All(x => x) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
