/*
 * When EnableCellHover changes on a DataGrid, a Loaded handler is attached or detached to match;
 * other targets are ignored.
 */
using System.Windows;

namespace ZalroNo.UI.Behaviors;

public static class DataGridCellHoverBehavior
{
    public static readonly DependencyProperty EnableCellHoverProperty =
        DependencyProperty.RegisterAttached("EnableCellHover",
            typeof(bool),
            typeof(DataGridCellHoverBehavior),
            new PropertyMetadata(false, OnEnableCellHoverChanged));

    public static bool GetEnableCellHover(DependencyObject obj) => (bool)obj.GetValue(EnableCellHoverProperty);
    public static void SetEnableCellHover(DependencyObject obj, bool value) => obj.SetValue(EnableCellHoverProperty, value);

    private static void OnEnableCellHoverChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not System.Windows.Controls.DataGrid dataGrid)
            return;

        // The callback fires only on an actual value change, so setting true twice does not add
        // the handler twice.
        if ((bool)e.NewValue)
            dataGrid.Loaded += OnDataGridLoaded;
        else
            dataGrid.Loaded -= OnDataGridLoaded;
    }

    private static void OnDataGridLoaded(object sender, RoutedEventArgs e)
    {
    }
}
