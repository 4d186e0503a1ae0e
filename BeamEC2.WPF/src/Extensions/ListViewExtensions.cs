/*
 * Adds an attached property that mirrors a ListView's selection into a DynamicData source list of
 * ConcreteDesignSection items. On each SelectionChanged, the list is cleared and every currently
 * selected item is added again.
 */
using DynamicData;
using BeamEC2.Model.CodeCheck;

namespace BeamEC2.WPF.Extensions;

public static class ListViewExtensions
{
	public static readonly DependencyProperty SelectedItemListProperty =
		DependencyProperty.RegisterAttached("SelectedItemList", typeof(ISourceList<ConcreteDesignSection>), typeof(ListViewExtensions), new PropertyMetadata(null, OnSelectedItemListChanged));

	public static ISourceList<ConcreteDesignSection>? GetSelectedItemList(DependencyObject obj)
	{
		return (ISourceList<ConcreteDesignSection>)obj.GetValue(SelectedItemListProperty);
	}

	public static void SetSelectedItemList(DependencyObject obj, ISourceList<ConcreteDesignSection> value)
	{
		obj.SetValue(SelectedItemListProperty, value);
	}

	private static void OnSelectedItemListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
	{
		if (d is not ListView listView) return;

		// The handler is removed before the selection is cleared, so clearing does not write to
		// any list. This also keeps a single handler per ListView when the bound list is replaced.
		// A null value leaves the ListView unsubscribed.
		listView.SelectionChanged -= OnListViewSelectionChanged;
		listView.SelectedItems.Clear();
		if (e.NewValue is ISourceList<ConcreteDesignSection>)
		{
			listView.SelectionChanged += OnListViewSelectionChanged;
		}
	}

	private static void OnListViewSelectionChanged(object sender, SelectionChangedEventArgs e)
	{
		if (sender is not ListView listView || GetSelectedItemList(listView) is not { } selectedItems) return;

		selectedItems.Clear();
		foreach (var item in listView.SelectedItems)
		{
			selectedItems.Add((ConcreteDesignSection)item);
		}
	}
}
