// Stand-in for ReactiveUI.Wpf's binding converter from bool to Visibility: true shows, false
// collapses.
using System.Windows;

namespace ReactiveUI;

public class BooleanToVisibilityTypeConverter : IBindingTypeConverter
{
    public int GetAffinityForObjects(Type fromType, Type toType) =>
        fromType == typeof(bool) && toType == typeof(Visibility) ? 10 : 0;

    public bool TryConvert(object? from, Type toType, object? conversionHint, out object? result)
    {
        result = from is true ? Visibility.Visible : Visibility.Collapsed;
        return true;
    }
}
