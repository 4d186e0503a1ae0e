using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Behaviors
{
    /// <summary>
    /// Attached behavior that adds 3-state sorting (Ascending → Descending → None) to a DataGrid.
    /// When activated, clicking a column header cycles: Ascending → Descending → no sort → Ascending.
    /// </summary>
    public static class DataGridThreeStateSortBehavior
    {
        public static readonly DependencyProperty EnableThreeStateSortProperty =
            DependencyProperty.RegisterAttached(
                "EnableThreeStateSort",
                typeof(bool),
                typeof(DataGridThreeStateSortBehavior),
                new PropertyMetadata(false, OnEnableThreeStateSortChanged));

        public static bool GetEnableThreeStateSort(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableThreeStateSortProperty);
        }

        public static void SetEnableThreeStateSort(DependencyObject obj, bool value)
        {
            obj.SetValue(EnableThreeStateSortProperty, value);
        }

        private static void OnEnableThreeStateSortChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if (d is not DataGrid dataGrid)
                return;

            // Unhooking first keeps at most one handler attached, whatever the earlier value was.
            dataGrid.Sorting -= OnSorting;

            if ((bool)e.NewValue)
                dataGrid.Sorting += OnSorting;
        }

        private static void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            if (sender is not DataGrid dataGrid)
                return;

            // Only the click after Descending is taken over. Unsorted and Ascending columns fall
            // through to the grid's own sort, which gives Ascending, then Descending.
            if (e.Column.SortDirection == System.ComponentModel.ListSortDirection.Descending)
            {
                // Marking the event handled stops the grid from flipping Descending back to
                // Ascending.
                e.Handled = true;
                // Every column's arrow is cleared, because the sort descriptions of all columns
                // are cleared below.
                foreach (var column in dataGrid.Columns)
                    column.SortDirection = null;
                var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
                // Without an items source there is no view; the arrows have already been cleared.
                if (view == null)
                    return;
                view.SortDescriptions.Clear();
            }
        }
    }
}
