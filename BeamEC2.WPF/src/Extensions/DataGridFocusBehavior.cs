namespace BeamEC2.WPF.Extensions;

/// <summary>
/// Attached behavior: when an item is added to the grid's ItemsSource, select it, scroll to it,
/// start editing its first cell and focus its TextBox.
/// </summary>
public static class DataGridFocusBehavior
{
	public static readonly DependencyProperty FocusNewItemProperty =
		DependencyProperty.RegisterAttached(
			"FocusNewItem",
			typeof(bool),
			typeof(DataGridFocusBehavior),
			new PropertyMetadata(false, OnFocusNewItemChanged));

	/// <summary>
	/// Holds a closure that unsubscribes from the exact collection that was observed, so detaching
	/// reaches that collection even after ItemsSource is replaced.
	/// </summary>
	private static readonly DependencyProperty DetachCollectionHandlerProperty =
		DependencyProperty.RegisterAttached(
			"DetachCollectionHandler",
			typeof(Action),
			typeof(DataGridFocusBehavior));

	public static bool GetFocusNewItem(DependencyObject obj)
	{
		return (bool)obj.GetValue(FocusNewItemProperty);
	}

	public static void SetFocusNewItem(DependencyObject obj, bool value)
	{
		obj.SetValue(FocusNewItemProperty, value);
	}

	private static void OnFocusNewItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not DataGrid dataGrid) return;

		if ((bool)e.NewValue)
		{
			dataGrid.Loaded += DataGrid_Loaded;
			dataGrid.Unloaded += DataGrid_Unloaded;

			// If already loaded, attach immediately
			if (dataGrid.IsLoaded)
				AttachHandler(dataGrid);
		}
		else
		{
			dataGrid.Loaded -= DataGrid_Loaded;
			dataGrid.Unloaded -= DataGrid_Unloaded;
			DetachHandler(dataGrid);
		}
	}

	/// <summary>
	/// Loaded can fire more than once, for example when a tab is revisited; AttachHandler detaches
	/// first, so handlers never stack.
	/// </summary>
	private static void DataGrid_Loaded(object sender, RoutedEventArgs e)
	{
		AttachHandler((DataGrid)sender);
	}

	private static void DataGrid_Unloaded(object sender, RoutedEventArgs e)
	{
		DetachHandler((DataGrid)sender);
	}

	private static void AttachHandler(DataGrid dataGrid)
	{
		// Always clean up first to avoid double-subscribing
		DetachHandler(dataGrid);

		// Watch ItemsSource, so that a set or replaced collection is observed in place of the old one
		DependencyPropertyDescriptor
			.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))
			.AddValueChanged(dataGrid, ItemsSourceChanged);

		if (dataGrid.ItemsSource == null)
		{
			return;
		}

		AttachCollectionChangedHandler(dataGrid);
	}

	/// <summary>
	/// Fires on every ItemsSource change while the grid is attached.
	/// </summary>
	private static void ItemsSourceChanged(object? sender, EventArgs e)
	{
		var dataGrid = (DataGrid)sender!;

		// Stop observing the previous collection
		(dataGrid.GetValue(DetachCollectionHandlerProperty) as Action)?.Invoke();
		dataGrid.ClearValue(DetachCollectionHandlerProperty);

		if (dataGrid.ItemsSource != null)
		{
			AttachCollectionChangedHandler(dataGrid);
		}
	}

	private static void AttachCollectionChangedHandler(DataGrid dataGrid)
	{
		// ItemsSource may be IEnumerable, but can't always cast to INotifyCollectionChanged.
		// If it is not, no need to observe.
		var itemsSource = dataGrid.ItemsSource;
		if (itemsSource is not INotifyCollectionChanged notifyCollection)
			return;

		NotifyCollectionChangedEventHandler handler =
			(s, args) => DataGrid_CollectionChanged(dataGrid, s, args);

		notifyCollection.CollectionChanged += handler;

		// Store unsubscribe logic
		dataGrid.SetValue(DetachCollectionHandlerProperty, (Action)(() =>
		{
			notifyCollection.CollectionChanged -= handler;
		}));
	}

	private static void DetachHandler(DataGrid dataGrid)
	{
		DependencyPropertyDescriptor
			.FromProperty(ItemsControl.ItemsSourceProperty, typeof(DataGrid))
			.RemoveValueChanged(dataGrid, ItemsSourceChanged);

		(dataGrid.GetValue(DetachCollectionHandlerProperty) as Action)?.Invoke();
		dataGrid.ClearValue(DetachCollectionHandlerProperty);
	}

	private static void DataGrid_CollectionChanged(DataGrid dataGrid, object? sender, NotifyCollectionChangedEventArgs e)
	{
		// Only Add is handled, and only its first new item gets focus.
		if (e.Action != NotifyCollectionChangedAction.Add ||
			e.NewItems is null || e.NewItems.Count == 0)
			return;

		// Background priority lets the grid generate the new row's container before it is looked
		// up.
		dataGrid.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
		{
			var newItem = e.NewItems[0];
			dataGrid.SelectedItem = newItem;
			dataGrid.ScrollIntoView(newItem);
			// Forces the scrolled-in row to be realized now; otherwise ContainerFromItem can
			// return null.
			dataGrid.UpdateLayout();

			// If the row, presenter, cell or TextBox is missing, the sequence stops without an
			// error.
			if (dataGrid.ItemContainerGenerator.ContainerFromItem(newItem) is not DataGridRow row)
				return;

			var cellsPresenter = GetVisualChild<DataGridCellsPresenter>(row);
			if (cellsPresenter is null)
				return;

			var cellIndex = 0;
			if (cellsPresenter.ItemContainerGenerator.ContainerFromIndex(cellIndex) is not DataGridCell cell)
				return;

			dataGrid.CurrentCell = new DataGridCellInfo(cell);
			// BeginEdit must come before the TextBox search, because a text column builds its
			// TextBox only in the editing template.
			dataGrid.BeginEdit();

			var presenter = GetVisualChild<ContentPresenter>(cell);
			if (presenter is null)
				return;

			var textBox = FindVisualChild<TextBox>(presenter);
			textBox?.Focus();
		}));
	}

	/// <summary>
	/// Depth-first search for the first visual child of the given type. Returns null if none is found.
	/// </summary>
	private static T? GetVisualChild<T>(DependencyObject? parent) where T : DependencyObject
	{
		if (parent is null) return null;

		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
		{
			var child = VisualTreeHelper.GetChild(parent, i);

			if (child is T t)
				return t;

			var subChild = GetVisualChild<T>(child);
			if (subChild is not null)
				return subChild;
		}

		return null;
	}

	/// <summary>
	/// Searches the Visual Tree for a child of the specific Type in the parent objects children. Returns null if no
	/// such child is found.
	/// </summary>
	private static T? FindVisualChild<T>(DependencyObject? obj) where T : DependencyObject
	{
		if (obj is null) return null;
		for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
		{
			var child = VisualTreeHelper.GetChild(obj, i);
			if (child != null && child is T t)
			{
				return t;
			}

			var childOfChild = FindVisualChild<T>(child);
			if (childOfChild != null)
			{
				return childOfChild;
			}
		}

		return null;
	}
}
