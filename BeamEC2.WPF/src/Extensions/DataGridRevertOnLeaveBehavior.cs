/*
 * Adds an attached bool property for a DataGrid. Setting it true subscribes to the grid's
 * LostFocus event, and setting it false unsubscribes. On LostFocus, if the DataGrid found above
 * the newly focused element is not this grid, every item in the grid that implements
 * IRevertPendingEdits has its pending edits reverted.
 */
namespace BeamEC2.WPF.Extensions;

public static class DataGridRevertOnLeaveBehavior
{
	public static bool GetRevertOnLeave(DataGrid dataGrid)
	{
		return (bool)dataGrid.GetValue(RevertOnLeaveProperty);
	}

	public static void SetRevertOnLeave(DataGrid dataGrid, bool value)
	{
		dataGrid.SetValue(RevertOnLeaveProperty, value);
	}

	public static readonly DependencyProperty RevertOnLeaveProperty =
		DependencyProperty.RegisterAttached("RevertOnLeave", typeof(bool), typeof(DataGridRevertOnLeaveBehavior), new UIPropertyMetadata(false, OnRevertOnLeaveChanged));

	private static void OnRevertOnLeaveChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
	{
		if (depObj is DataGrid grid && e.NewValue is bool value)
		{
			if (value)
			{
				grid.LostFocus += OnLostFocus;
			}
			else
			{
				grid.LostFocus -= OnLostFocus;
			}
		}
	}

	private static void OnLostFocus(object sender, RoutedEventArgs e)
	{
		var dataGrid = (DataGrid)sender;

		// If keyboard focus is not on a Visual, for example when nothing has focus, no item is
		// reverted.
		if (Keyboard.FocusedElement is not Visual focusElement) return;

		// Find which DataGrid the focused element belongs to
		var visualParent = VisualTreeFinder.FindParentControl<DataGrid>(focusElement);

		// Only act when another DataGrid is active
		if (visualParent != dataGrid)
		{
			foreach (var item in dataGrid.Items.OfType<IRevertPendingEdits>())
			{
				item.RevertPendingEdits();
			}
		}
	}
}
