/*
 * Attached property for a TextBox inside a DataGrid cell. When Up or Down is pressed, it moves
 * focus to the TextBox in the same column of the row above or below. The key handler walks up the
 * visual tree from the TextBox to its cell, row and grid, computes the target row index, and
 * passes it to NavigateToTextBox. That method scrolls the target row into view, forces a layout
 * pass so its containers exist, then searches down the cell's visual tree for a TextBox to focus.
 * The key is marked handled only when focus actually moved; otherwise the TextBox keeps its
 * default Up/Down behavior.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BeamEC2.WPF.Extensions
{
    public static class DataGridArrowKeyNavigationBehavior
    {
        public static readonly DependencyProperty EnableArrowKeyNavigationProperty =
            DependencyProperty.RegisterAttached(
                "EnableArrowKeyNavigation",
                typeof(bool),
                typeof(DataGridArrowKeyNavigationBehavior),
                new PropertyMetadata(
                    false,
                    OnEnableArrowKeyNavigationChanged
                )
            );

        public static bool GetEnableArrowKeyNavigation(DependencyObject obj)
        {
            return (bool)obj.GetValue(EnableArrowKeyNavigationProperty);
        }

        public static void SetEnableArrowKeyNavigation(
            DependencyObject obj,
            bool value
        )
        {
            obj.SetValue(EnableArrowKeyNavigationProperty, value);
        }

        private static void OnEnableArrowKeyNavigationChanged(
            DependencyObject d,
            DependencyPropertyChangedEventArgs e
        )
        {
            // Only TextBox targets subscribe; the property is ignored elsewhere.
            if (d is TextBox textBox)
            {
                if ((bool)e.NewValue)
                {
                    textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                }
                else
                {
                    textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                }
            }
        }

        private static void TextBox_PreviewKeyDown(
            object sender,
            KeyEventArgs e
        )
        {
            // Any key other than Up or Down passes through untouched.
            if (
                !(sender is TextBox textBox)
                || (e.Key != Key.Up && e.Key != Key.Down)
            )
            {
                return;
            }

            // Find the ancestor DataGrid
            var dataGrid = FindParent<DataGrid>(textBox);
            if (dataGrid == null)
                return;

            // Find the current cell containing this textbox
            var currentCell = FindParent<DataGridCell>(textBox);
            if (currentCell == null)
                return;

            // Find current row and column
            var currentRow = FindParent<DataGridRow>(currentCell);
            if (currentRow == null)
                return;

            // The column index is the cell column's position in Columns. The row index is the
            // row's position among the grid's items, the same index that ContainerFromIndex uses
            // in NavigateToTextBox.
            var columnIndex = dataGrid.Columns.IndexOf(currentCell.Column);
            var rowIndex = dataGrid.ItemContainerGenerator.IndexFromContainer(
                currentRow
            );

            // Calculate target row
            if (e.Key == Key.Up)
            {
                // Example: from row 0, Up gives -1, which the range check below rejects, so
                // nothing moves and the key stays unhandled.
                rowIndex--;
            }
            else if (e.Key == Key.Down)
            {
                // From the last row, Down gives Items.Count, which is also rejected.
                rowIndex++;
            }

            // Make sure target row is valid
            if (rowIndex < 0 || rowIndex >= dataGrid.Items.Count)
                return;

            // Navigate to target cell
            if (NavigateToTextBox(dataGrid, rowIndex, columnIndex))
            {
                // When the target cell has no TextBox, the key is left to the current TextBox.
                e.Handled = true;
            }
        }

        private static bool NavigateToTextBox(
            DataGrid dataGrid,
            int rowIndex,
            int columnIndex
        )
        {
            // Get the row
            var item = dataGrid.Items[rowIndex];
            // The target row may be virtualized off-screen. ScrollIntoView asks for it to be
            // generated, and UpdateLayout runs that layout pass now, so ContainerFromIndex can
            // return the row immediately.
            dataGrid.ScrollIntoView(item);
            dataGrid.UpdateLayout(); // Ensure layout is updated to find the containers

            // Returns false if the row container still does not exist after the scroll and layout.
            if (
                !(
                    dataGrid.ItemContainerGenerator.ContainerFromIndex(
                        rowIndex
                    )
                    is DataGridRow row
                )
            )
                return false;

            // Get the cell from the row
            var cellPresenter = FindChild<DataGridCellsPresenter>(row);
            if (cellPresenter == null)
                return false;

            // The cell is looked up by the same Columns index that the key handler computed.
            var cell =
                cellPresenter.ItemContainerGenerator.ContainerFromIndex(
                    columnIndex
                ) as DataGridCell;
            if (cell == null)
                return false;

            // Find the TextBox in the cell
            var textBox = FindChild<TextBox>(cell);
            if (textBox == null)
                return false;

            // Focus and select all text
            textBox.Focus();
            // Selecting all text means typing replaces the value in the cell just reached.
            textBox.SelectAll();
            return true;
        }

        // Helper methods for visual tree traversal
        private static T FindParent<T>(DependencyObject child)
            where T : DependencyObject
        {
            // The search starts at the parent, so the element itself is never returned even if it
            // is a T. The result is null once the root is passed with no match.
            var parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (parent is T result)
                {
                    return result;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        private static T FindChild<T>(DependencyObject parent)
            where T : DependencyObject
        {
            // The null guard also ends recursion safely when called with a null parent.
            if (parent == null)
                return null;

            // Depth-first, pre-order search: each child is tested, then its whole subtree is
            // searched before the next sibling. The first match in that order is returned, which
            // is not necessarily the shallowest one; null means no match anywhere below.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T result)
                {
                    return result;
                }

                var descendant = FindChild<T>(child);
                if (descendant != null)
                {
                    return descendant;
                }
            }

            return null;
        }
    }
}
