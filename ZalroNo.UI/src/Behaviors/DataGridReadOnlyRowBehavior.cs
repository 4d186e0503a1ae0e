/*
 * Cancels the start of a cell edit in a DataGrid whenever the row's item implements
 * IConditionallyReadOnlyRow and reports IsRowReadOnly as true; items of any other type are never
 * blocked. Setting the attached flag to true subscribes to BeginningEdit, and setting it to false
 * unsubscribes.
 */
using ZalroNo.UI.Controls;
using System.Windows;
using System.Windows.Controls;

namespace ZalroNo.UI.Behaviors;

/// <summary>
/// 읽기전용 행에서 편집 시작을 막는 동작
/// </summary>
/// <remarks>
/// 상세 동작:
/// 1. 행 항목이 IConditionallyReadOnlyRow를 구현하고 IsRowReadOnly가 true면 편집 진입 취소
/// </remarks>
public static class DataGridReadOnlyRowBehavior
{
    public static readonly DependencyProperty EnableReadOnlyRowsProperty =
        DependencyProperty.RegisterAttached(
            "EnableReadOnlyRows",
            typeof(bool),
            typeof(DataGridReadOnlyRowBehavior),
            new PropertyMetadata(false, OnEnableReadOnlyRowsChanged));

    public static bool GetEnableReadOnlyRows(DependencyObject obj) => (bool)obj.GetValue(EnableReadOnlyRowsProperty);

    public static void SetEnableReadOnlyRows(DependencyObject obj, bool value) => obj.SetValue(EnableReadOnlyRowsProperty, value);

    private static void OnEnableReadOnlyRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.BeginningEdit += OnBeginningEdit;
        }
        else
        {
            dataGrid.BeginningEdit -= OnBeginningEdit;
        }
    }

    private static void OnBeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // The item is checked at each edit attempt rather than cached, so a change to
        // IsRowReadOnly applies on the next attempt; canceling here also stops BeginEdit calls
        // made by other behaviors on the same grid.
        if (e.Row.Item is IConditionallyReadOnlyRow readOnlyRow && readOnlyRow.IsRowReadOnly)
        {
            e.Cancel = true;
        }
    }
}
