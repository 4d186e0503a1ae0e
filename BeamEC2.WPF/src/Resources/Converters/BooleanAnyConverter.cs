using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BeamEC2.WPF.Resources.Converters
{
    /// <summary>
    /// Multi-binding converter that gives true when at least one bound value is true.
    /// </summary>
    public class BooleanAnyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any values are unset, return false
            if (values.Any(v => v == DependencyProperty.UnsetValue))
            {
                return false;
            }
            
            // Checks if any values are true, if so returns true otherwise false
            return values.Cast<bool>().Any(x => x);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
