/*
 * Ctrl+D on a DataGrid runs the command held in the DuplicateCommand attached property, passing
 * the item of the current cell. EnableDuplicateRow attaches or detaches the key handler, and the
 * command's CanExecute decides whether that item may be duplicated.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalroNo.UI.Behaviors;

public static class DataGridDuplicateRowBehavior
{
    public static readonly DependencyProperty EnableDuplicateRowProperty =
        DependencyProperty.RegisterAttached("EnableDuplicateRow", typeof(bool), typeof(DataGridDuplicateRowBehavior),
            new PropertyMetadata(false, OnEnableDuplicateRowChanged));

    public static readonly DependencyProperty DuplicateCommandProperty =
        DependencyProperty.RegisterAttached("DuplicateCommand", typeof(ICommand), typeof(DataGridDuplicateRowBehavior),
            new PropertyMetadata(null));

    public static bool GetEnableDuplicateRow(DependencyObject obj)
        => (bool)obj.GetValue(EnableDuplicateRowProperty);

    public static void SetEnableDuplicateRow(DependencyObject obj, bool value)
        => obj.SetValue(EnableDuplicateRowProperty, value);

    public static ICommand GetDuplicateCommand(DependencyObject obj)
        => (ICommand)obj.GetValue(DuplicateCommandProperty);

    public static void SetDuplicateCommand(DependencyObject obj, ICommand value)
        => obj.SetValue(DuplicateCommandProperty, value);

    private static void OnEnableDuplicateRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not DataGrid dataGrid)
        {
            return;
        }

        if ((bool)e.NewValue)
        {
            dataGrid.PreviewKeyDown += OnPreviewKeyDown;
        }
        else
        {
            dataGrid.PreviewKeyDown -= OnPreviewKeyDown;
        }
    }

    private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Modifiers must be exactly Control, so Ctrl+Shift+D is not caught. PreviewKeyDown
        // tunnels, so the grid sees the key before a focused editor inside it.
        if (e.Key != Key.D || Keyboard.Modifiers != ModifierKeys.Control)
        {
            return;
        }

        if (sender is not DataGrid dataGrid)
        {
            return;
        }

        var command = GetDuplicateCommand(dataGrid);
        if (command == null)
        {
            return;
        }

        // CurrentItem is the row of the focused cell, which can differ from the selected rows;
        // with no current cell nothing runs.
        var selectedItem = dataGrid.CurrentItem;
        if (selectedItem == null)
        {
            return;
        }

        if (command.CanExecute(selectedItem))
        {
            command.Execute(selectedItem);
            // The key is marked handled only when the command ran, so a refused Ctrl+D still
            // reaches other handlers.
            e.Handled = true;
        }
    }
}
