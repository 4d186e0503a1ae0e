using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// DataGrid의 키보드 탐색 및 편집 기능을 확장하는 비헤이비어
/// </summary>
/// <remarks>
/// 상세 동작:
/// 1. 위/아래 화살표 키 입력 시 콤보박스 셀에서도 다른 항목으로 변경 가능
/// 2. 좌/우 화살표 키 입력 시 드롭다운이 닫힌 콤보박스 셀은 셀 자체로 포커스를 되돌림
/// 3. 텍스트 입력 시 편집 모드로 전환 (입력 내용이 유지되도록 전체 선택은 건너뜀)
/// 4. Enter 키는 열린 콤보박스 드롭다운을 닫거나, 셀 내 버튼 커맨드를 실행하거나,
///    편집 중인 셀이면 편집을 다시 시작
/// </remarks>
public static class DataGridKeyboardNavigationBehavior
{
    public static readonly DependencyProperty EnableKeyboardNavigationProperty =
        DependencyProperty.RegisterAttached(
            "EnableKeyboardNavigation",
            typeof(bool),
            typeof(DataGridKeyboardNavigationBehavior),
            new PropertyMetadata(false, OnEnableKeyboardNavigationChanged));

    public static bool GetEnableKeyboardNavigation(DependencyObject obj) => (bool)obj.GetValue(EnableKeyboardNavigationProperty);

    public static void SetEnableKeyboardNavigation(DependencyObject obj, bool value) => obj.SetValue(EnableKeyboardNavigationProperty, value);

    private static void OnEnableKeyboardNavigationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.PreviewKeyDown += OnPreviewKeyDown;
            dataGrid.PreviewTextInput += OnPreviewTextInput;
        }
        else
        {
            dataGrid.PreviewKeyDown -= OnPreviewKeyDown;
            dataGrid.PreviewTextInput -= OnPreviewTextInput;
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        switch (e.Key)
        {
            // 위/아래 화살표 키: 셀에 콤보박스가 있으면 값 변경
            case Key.Up or Key.Down:
                {
                    // The cell is resolved through the row container, so rows virtualized out of
                    // view yield null and the key falls through to the grid.
                    var cell = GetDataGridCell(dataGrid, dataGrid.CurrentCell);
                    if (cell != null && FindVisualChild<ComboBox>(cell) is { } comboBox)
                    {
                        if (!comboBox.IsDropDownOpen)
                        {
                            comboBox.IsDropDownOpen = true;
                        }

                        // Moves one item per key press and stops at the ends: on index 0, Up keeps
                        // 0, and on the last item Down stays put, though the key is still
                        // consumed.
                        var delta = e.Key == Key.Down ? 1 : -1;
                        var newIndex = comboBox.SelectedIndex + delta;
                        if (newIndex >= 0 && newIndex < comboBox.Items.Count)
                        {
                            comboBox.SelectedIndex = newIndex;
                        }

                        e.Handled = true;
                    }
                    break;
                }

            // 좌우 화살표: 드롭다운이 닫힌 콤보박스 셀에서는 셀로 포커스를 되돌림
            case Key.Left or Key.Right:
                {
                    var cell = GetDataGridCell(dataGrid, dataGrid.CurrentCell);
                    if (cell != null && FindVisualChild<ComboBox>(cell) is { IsDropDownOpen: false })
                    {
                        // Pulling focus back to the cell lets the grid handle the arrow as cell
                        // navigation instead of leaving it in the ComboBox.
                        cell.Focus();
                    }
                    break;
                }

            case Key.Enter:
                {
                    var cell = GetDataGridCell(dataGrid, dataGrid.CurrentCell);
                    // 콤보박스 드롭다운이 열려 있으면 닫기만 한다
                    if (cell != null && FindVisualChild<ComboBox>(cell) is { IsDropDownOpen: true } comboBox)
                    {
                        comboBox.IsDropDownOpen = false;
                        e.Handled = true;
                        break;
                    }

                    // 편집 중이 아닌 셀에 커맨드가 붙은 버튼이 있으면 실행한다
                    if (cell is { IsEditing: false } &&
                        FindVisualChild<ButtonBase>(cell) is { Command: { } command } button &&
                        command.CanExecute(button.CommandParameter))
                    {
                        command.Execute(button.CommandParameter);
                        e.Handled = true;
                    }

                    // Restarting the edit after the grid's own Enter has committed and moved the
                    // row; Input priority lets that move finish first.
                    if (cell is { IsEditing: true })
                    {
                        dataGrid.Dispatcher.BeginInvoke(() => dataGrid.BeginEdit(), DispatcherPriority.Input);
                    }
                    break;
                }
        }
    }

    private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        var cellInfo = dataGrid.CurrentCell;
        if (cellInfo.Column == null)
        {
            return;
        }

        var cell = GetDataGridCell(dataGrid, cellInfo);

        if (cell == null || cell.IsEditing || cell.IsReadOnly)
        {
            return;
        }

        // Tells the edit behaviour not to select all, so the typed character passed to BeginEdit
        // is not replaced by the selection.
        DataGridEditBehavior.SkipSelectAll = true;
        // A template column's text box takes the typed character up when it loads.
        DataGridEditBehavior.PendingTypedChar = cellInfo.Column is DataGridTemplateColumn ? e.Text : null;
        if (dataGrid.BeginEdit(e))
        {
            e.Handled = true;
        }
        else
        {
            // Edit was refused (for example by the read-only row handler), so the flag is cleared
            // here rather than leaking into a later click edit.
            DataGridEditBehavior.SkipSelectAll = false;
            DataGridEditBehavior.PendingTypedChar = null;
        }
    }

    private static DataGridCell? GetDataGridCell(DataGrid dataGrid, DataGridCellInfo cellInfo)
    {
        if (cellInfo.Column == null || cellInfo.Item == null)
        {
            return null;
        }

        // Returns null for rows not realized under virtualization.
        var row = (DataGridRow?)dataGrid.ItemContainerGenerator.ContainerFromItem(cellInfo.Item);
        if (row == null)
        {
            return null;
        }

        var presenter = FindVisualChild<DataGridCellsPresenter>(row);
        if (presenter == null)
        {
            return null;
        }

        // Cell containers follow the order of Columns, so the column's index in Columns is used
        // rather than DisplayIndex.
        var index = dataGrid.Columns.IndexOf(cellInfo.Column);
        return (DataGridCell?)presenter.ItemContainerGenerator.ContainerFromIndex(index);
    }

    /// <summary>
    /// Depth-first search; returns the first match in visual order, so a cell holding two
    /// ComboBoxes always yields the first.
    /// </summary>
    private static T? FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
        var childCount = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < childCount; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
            {
                return match;
            }

            var nested = FindVisualChild<T>(child);
            if (nested != null)
            {
                return nested;
            }
        }

        return null;
    }
}
