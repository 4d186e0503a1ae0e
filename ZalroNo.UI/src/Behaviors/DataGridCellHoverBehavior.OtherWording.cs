/*
 * Attached property that subscribes a static Loaded handler when it is set to true on a DataGrid
 * and removes that handler when it is set back to false; on any other element it has no effect.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Behaviors;

public static class DataGridCellHoverBehavior
{
    public static readonly DependencyProperty EnableCellHoverProperty =
        DependencyProperty.RegisterAttached("EnableCellHover", typeof(bool), typeof(DataGridCellHoverBehavior),
            new PropertyMetadata(false, OnEnableCellHoverChanged));

    public static bool GetEnableCellHover(DependencyObject obj)
        => (bool)obj.GetValue(EnableCellHoverProperty);

    public static void SetEnableCellHover(DependencyObject obj, bool value)
        => obj.SetValue(EnableCellHoverProperty, value);

    /// <summary>
    /// The handler is a static method, so the delegate removed when the property turns false
    /// matches the one added when it turned true.
    /// </summary>
    private static void OnEnableCellHoverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.Loaded += OnDataGridLoaded;
        }
        else
        {
            dataGrid.Loaded -= OnDataGridLoaded;
        }
    }

    private static void OnDataGridLoaded(object sender, RoutedEventArgs e)
    {
    }
}
