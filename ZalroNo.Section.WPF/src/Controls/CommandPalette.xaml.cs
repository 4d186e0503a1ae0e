using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels;

namespace ZalroNo.Section.WPF.Controls;

/// <summary>
/// The command palette — a centered, modal overlay over the window: a search box over a list of
/// <see cref="CommandPaletteItem"/>, grouped by category, and a pure view of whatever the consuming window
/// supplies. It owns no command table and no shortcut routing of its own; every row executes the item's
/// own action.
/// </summary>
public partial class CommandPalette : UserControl {
	/// <summary>
	/// The rows the palette filters and offers — supplied by the consuming window. Null until the window
	/// supplies one.
	/// </summary>
	public IEnumerable<CommandPaletteItem>? ItemsSource {
		get => (IEnumerable<CommandPaletteItem>?)GetValue(ItemsSourceProperty);
		set => SetValue(ItemsSourceProperty, value);
	}

	public static readonly DependencyProperty ItemsSourceProperty =
		DependencyProperty.Register(
			nameof(ItemsSource),
			typeof(IEnumerable<CommandPaletteItem>),
			typeof(CommandPalette),
			new PropertyMetadata(null, OnItemsSourceChanged));

	/// <summary>
	/// The element focus held before <see cref="Open"/> moved it into the palette, so <see cref="Close"/> hands
	/// the keyboard back where it was.
	/// </summary>
	private IInputElement? _focusBeforeOpening;

	private readonly List<PaletteRow> _rows = [];

	public CommandPalette() => InitializeComponent();

	/// <summary>
	/// Shows the palette, empty-searched, and focuses the search box. Re-shown after a Close, it resets the
	/// same way: a half-typed query never survives a reopen.
	///
	/// Focuses at input priority, after the layout round the collapsed-to-visible flip needs: a focus request
	/// on an element that has not arranged since it left <c>Collapsed</c> does not land.
	/// </summary>
	public void Open() {
		// Captured only on a closed-to-open flip; a second Open while visible would otherwise
		// record the search box as the element to return to.
		if (Visibility != Visibility.Visible) {
			_focusBeforeOpening = Keyboard.FocusedElement;
		}
		SearchBox.Text = string.Empty;
		// Explicit because setting Text to an already-empty string raises no TextChanged, and the
		// list still has to be rebuilt.
		RefreshResults(string.Empty);
		Visibility = Visibility.Visible;
		Dispatcher.BeginInvoke(DispatcherPriority.Input, () => {
			SearchBox.Focus();
			Keyboard.Focus(SearchBox);
		});
	}

	/// <summary>
	/// Hides the palette and hands the keyboard back to whatever held it before <see cref="Open"/>.
	/// </summary>
	public void Close() {
		Visibility = Visibility.Collapsed;
		SearchBox.Text = string.Empty;
		IInputElement? restore = _focusBeforeOpening;
		// Cleared first, so a second Close without a new Open leaves focus where it is.
		_focusBeforeOpening = null;
		// Null when Close runs without a prior Open, or nothing held focus; focus is left alone
		// then.
		if (restore is not null) {
			Keyboard.Focus(restore);
		}
	}

	/// <summary>Opens the palette if it is closed, closes it if it is open.</summary>
	public void Toggle() {
		if (Visibility == Visibility.Visible) {
			Close();
		} else {
			Open();
		}
	}

	/// <summary>
	/// Rebuilds the row set the filter reads — a new source replaces the rows wholesale instead of stacking
	/// onto them — and re-renders an already-open palette against the new set.
	/// </summary>
	private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
		CommandPalette palette = (CommandPalette)d;
		palette._rows.Clear();
		// A null source empties the palette rather than throwing.
		foreach (CommandPaletteItem item in (IEnumerable<CommandPaletteItem>?)e.NewValue ?? []) {
			// FindResource throws when IconKey resolves to nothing from the palette's place in the
			// resource tree, and the cast throws when it resolves to something other than a
			// DataTemplate; one bad item aborts the whole rebuild.
			palette._rows.Add(new PaletteRow(item, (DataTemplate)palette.FindResource(item.IconKey)));
		}
		if (palette.Visibility == Visibility.Visible) {
			palette.RefreshResults(palette.SearchBox.Text);
		}
	}

	/// <summary>
	/// Refills the list from the full set — every row, in declaration order, when the query is blank;
	/// otherwise the rows whose name contains the query, case-insensitively — and lands the selection on
	/// the first runnable row (<see cref="NextRunnable"/> skips disabled rows).
	/// </summary>
	private void RefreshResults(string query) {
		// Whitespace-only queries count as blank, and the blank case shares _rows itself rather
		// than a copy.
		List<PaletteRow> rows = string.IsNullOrWhiteSpace(query)
			? _rows
			: _rows.Where(row => row.Item.Name.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
		// A fresh view per refresh; with no sort applied, groups appear in the order their first
		// row occurs.
		ListCollectionView view = new(rows);
		view.GroupDescriptions.Add(new PropertyGroupDescription(nameof(PaletteRow.Group)));
		ResultsList.ItemsSource = view;
		// Starting from -1 checks index 0 first; when no enabled row remains, this is -1 and
		// nothing is selected.
		ResultsList.SelectedIndex = NextRunnable(-1, +1);
	}

	/// <summary>
	/// The first runnable row at-or-after <c>from + step</c> walking in <c>step</c>'s direction — disabled
	/// rows are skipped, so Enter never executes a grayed-out command. Returns -1 when nothing runnable
	/// remains in that direction.
	/// </summary>
	private int NextRunnable(int from, int step) {
		// Items indexes the rows of the view only; group headers take no index. From 3 with step
		// -1 it checks 2, 1, 0.
		for (int index = from + step; index >= 0 && index < ResultsList.Items.Count; index += step) {
			if (ResultsList.Items[index] is PaletteRow row && row.Item is { IsEnabled: true }) {
				return index;
			}
		}
		return -1;
	}

	/// <summary>Closes the palette and executes the selected row; nothing selected or a disabled row never executes.</summary>
	private void ExecuteSelected() {
		// The row is captured before Close, because Close clears the search text, which refreshes
		// the list and resets the selection.
		if (ResultsList.SelectedItem is not PaletteRow { Item.IsEnabled: true } row) {
			return;
		}
		// Closing first restores the earlier focus, so the action runs with the palette hidden and
		// the keyboard back in the window.
		Close();
		row.Item.Execute();
	}

	/// <summary>
	/// Moves the selection one enabled row in <c>step</c>'s direction, bringing it into view — a no-op at
	/// either end so holding the key at an end stops at the boundary rather than wrapping.
	/// </summary>
	private void MoveSelection(int step) {
		// With nothing selected (-1), Down starts at row 0 while Up finds nothing and does
		// nothing.
		int next = NextRunnable(ResultsList.SelectedIndex, step);
		if (next < 0) {
			return;
		}
		ResultsList.SelectedIndex = next;
		ResultsList.ScrollIntoView(ResultsList.Items[next]);
	}

	// Events

	private void SearchBox_TextChanged(object sender, TextChangedEventArgs e) => RefreshResults(SearchBox.Text);

	/// <summary>
	/// The search box preview-intercepts Up/Down/Enter/Escape — they belong to the list and to the palette's
	/// own dismissal, not the caret.
	/// </summary>
	private void SearchBox_PreviewKeyDown(object sender, KeyEventArgs e) {
		// Any other key falls through to the text box as typing.
		switch (e.Key) {
			case Key.Down:
				MoveSelection(+1);
				e.Handled = true;
				break;

			case Key.Up:
				MoveSelection(-1);
				e.Handled = true;
				break;

			case Key.Enter:
				ExecuteSelected();
				e.Handled = true;
				break;

			case Key.Escape:
				Close();
				e.Handled = true;
				break;
		}
	}

	/// <summary>Clicking the backdrop outside the panel dismisses the palette.</summary>
	private void Backdrop_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => Close();

	/// <summary>
	/// Executes the selected row when a mouse-up lands on a row; a click on group-header chrome does nothing.
	/// </summary>
	private void ResultsList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
		// The list selects on mouse-down, so by mouse-up SelectedItem is the clicked row; a
		// disabled row is selected but still refused by ExecuteSelected.
		if (e.OriginalSource is not DependencyObject source || ContainingRow(source) is null) {
			return;
		}
		ExecuteSelected();
	}

	/// <summary>
	/// The <see cref="ListBoxItem"/> holding <paramref name="source"/>, or null when the hit landed outside
	/// any row.
	/// </summary>
	private static ListBoxItem? ContainingRow(DependencyObject source) {
		for (DependencyObject? element = source; element is not null; element = ElementTree.ParentOf(element)) {
			if (element is ListBoxItem row) {
				return row;
			}
		}
		return null;
	}

	/// <summary>
	/// One palette row with its resolved icon <see cref="DataTemplate"/> — resolved eagerly at
	/// <see cref="OnItemsSourceChanged"/>, once per source change, not per render.
	/// </summary>
	private sealed record PaletteRow(CommandPaletteItem Item, DataTemplate Icon) {
		/// <summary>
		/// Exposed as a property because the group description names it by nameof.
		/// </summary>
		public string Group => Item.Group;
	}
}
