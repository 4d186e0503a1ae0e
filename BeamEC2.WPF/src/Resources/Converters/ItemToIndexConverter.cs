/*
 * Turns a Span and the ItemCollection that holds it into a one-based position for display, so the
 * first item shows as 1.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using BeamEC2.Core.Domain.Geometry;

namespace BeamEC2.WPF.Resources.Converters;

public class ItemToIndexConverter : IMultiValueConverter
{
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
        var itemsSource = value[0] as ItemCollection;
        var item = value[1] as Span;
        // IndexOf returns -1 for an item not in the collection, so such an item shows as 0.
        return itemsSource.IndexOf(item) + 1;
    }

    public object[] ConvertBack(object value, Type[] targetTypes,
        object parameter, CultureInfo culture)
        => throw new NotImplementedException();
}
