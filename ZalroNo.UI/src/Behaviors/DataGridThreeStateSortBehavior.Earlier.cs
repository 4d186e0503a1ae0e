using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// DataGrid의 정렬 상태를 3단계(오름차순 → 내림차순 → 정렬 해제)로 순환하는 비헤이비어
/// </summary>
/// <remarks>
/// 상세 동작:
/// 1. 기본 동작은 오름차순 ↔ 내림차순 2단계 순환
/// 2. 내림차순 상태에서 다시 클릭하면 정렬을 해제 (다음 클릭 시 오름차순부터 다시 시작)
/// </remarks>
public static class DataGridThreeStateSortBehavior
{
    public static readonly DependencyProperty EnableThreeStateSortProperty =
        DependencyProperty.RegisterAttached(
            "EnableThreeStateSort",
            typeof(bool),
            typeof(DataGridThreeStateSortBehavior),
            new PropertyMetadata(false, OnEnableThreeStateSortChanged));

    public static bool GetEnableThreeStateSort(DependencyObject obj) => (bool)obj.GetValue(EnableThreeStateSortProperty);

    public static void SetEnableThreeStateSort(DependencyObject obj, bool value) => obj.SetValue(EnableThreeStateSortProperty, value);

    private static void OnEnableThreeStateSortChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        // Always detaches first so setting true twice does not attach the handler twice.
        dataGrid.Sorting -= OnSorting;
        if ((bool)e.NewValue)
        {
            dataGrid.Sorting += OnSorting;
        }
    }

    private static void OnSorting(object? sender, DataGridSortingEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        // 내림차순 상태에서 클릭(3번째 클릭) → 정렬 해제
        if (e.Column.SortDirection == ListSortDirection.Descending)
        {
            // Handled stops the grid from applying its own next direction, which would go back to
            // ascending.
            e.Handled = true;
            foreach (var column in dataGrid.Columns)
            {
                column.SortDirection = null;
            }

            var view = System.Windows.Data.CollectionViewSource.GetDefaultView(dataGrid.ItemsSource);
            // Clearing all descriptions also drops sorts on other columns that were added with
            // Shift-click.
            view?.SortDescriptions.Clear();
        }
    }
}
