using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.Controls.EditHistory;

/// <summary>
/// The undo/redo history dropdown. Opening it fills the rows and selects the
/// current one; the arrow keys move the selection, Enter or a row click jumps
/// to that row, and Escape closes it. Closing gives keyboard focus back to
/// whatever held it before the dropdown opened.
/// </summary>
public partial class EditHistoryDropdown : UserControl
{
    public static readonly DependencyProperty RowsProviderProperty = DependencyProperty.Register(
        nameof(RowsProvider),
        typeof(Func<IReadOnlyList<EditHistoryRow>>),
        typeof(EditHistoryDropdown));

    public static readonly DependencyProperty JumpCommandProperty = DependencyProperty.Register(
        nameof(JumpCommand),
        typeof(ICommand),
        typeof(EditHistoryDropdown));

    public static readonly DependencyProperty HasHistoryProperty = DependencyProperty.Register(
        nameof(HasHistory),
        typeof(bool),
        typeof(EditHistoryDropdown),
        new PropertyMetadata(false));

    public static readonly DependencyProperty AutomationNameProperty = DependencyProperty.Register(
        nameof(AutomationName),
        typeof(string),
        typeof(EditHistoryDropdown),
        new PropertyMetadata("Edit history"));

    public static readonly DependencyProperty IsDropdownOpenProperty = DependencyProperty.Register(
        nameof(IsDropdownOpen),
        typeof(bool),
        typeof(EditHistoryDropdown),
        new FrameworkPropertyMetadata(
            false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnIsDropdownOpenChanged));

    // Where keyboard focus sat when the dropdown opened, for the close to give back.
    private IInputElement? _focusBeforeOpening;

    // The window whose keys this instance listens to while it is open.
    private Window? _keyboardHost;

    public EditHistoryDropdown()
    {
        InitializeComponent();

        // The tunnelling event reaches this handler before child elements can mark the click
        // handled.
        RowList.PreviewMouseLeftButtonUp += OnRowListMouseLeftButtonUp;
    }

    public Func<IReadOnlyList<EditHistoryRow>>? RowsProvider
    {
        get => (Func<IReadOnlyList<EditHistoryRow>>?)GetValue(RowsProviderProperty);
        set => SetValue(RowsProviderProperty, value);
    }

    public ICommand? JumpCommand
    {
        get => (ICommand?)GetValue(JumpCommandProperty);
        set => SetValue(JumpCommandProperty, value);
    }

    public bool HasHistory
    {
        get => (bool)GetValue(HasHistoryProperty);
        set => SetValue(HasHistoryProperty, value);
    }

    public string AutomationName
    {
        get => (string)GetValue(AutomationNameProperty);
        set => SetValue(AutomationNameProperty, value);
    }

    public bool IsDropdownOpen
    {
        get => (bool)GetValue(IsDropdownOpenProperty);
        set => SetValue(IsDropdownOpenProperty, value);
    }

    private void MoveSelection(int step)
    {
        if (RowList.Items.Count == 0)
        {
            return;
        }

        // Clamped to the list ends: with 5 rows, Down at index 4 stays at 4, and Up at 0 stays at
        // 0; with nothing selected (-1), Down lands on 0.
        int index = Math.Clamp(RowList.SelectedIndex + step, 0, RowList.Items.Count - 1);
        RowList.SelectedIndex = index;
        RowList.ScrollIntoView(RowList.Items[index]);
    }

    private void OnRowListMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (e.OriginalSource is not DependencyObject source)
        {
            return;
        }

        // Clicks outside any row, such as in gaps or on the scrollbar, do nothing.
        if (ContainingRow(source)?.DataContext is not EditHistoryRow row)
        {
            return;
        }

        JumpTo(row);
    }

    private void JumpTo(EditHistoryRow? row)
    {
        if (row is null)
        {
            return;
        }

        // The dropdown closes before the command runs, and still closes when CanExecute refuses
        // the position.
        IsDropdownOpen = false;
        if (JumpCommand is { } command && command.CanExecute(row.Position))
        {
            command.Execute(row.Position);
        }
    }

    private static ListBoxItem? ContainingRow(DependencyObject source)
    {
        // Walks up from the clicked element to the nearest ListBoxItem; null when there is none.
        for (DependencyObject? element = source; element is not null; element = ElementTree.ParentOf(element))
        {
            if (element is ListBoxItem item)
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Opening fills the rows and starts listening for keys; closing stops
    /// listening and gives keyboard focus back.
    /// </summary>
    private static void OnIsDropdownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        EditHistoryDropdown? deck = (EditHistoryDropdown)d;
        // Only a real false-to-true or true-to-false change acts, so setting the same value twice
        // does nothing.
        if (e.OldValue is false && e.NewValue is true)
        {
            deck.OpenOnTheCurrentRow();
        }
        else if (e.OldValue is true && e.NewValue is false)
        {
            deck.HandTheKeyboardBack();
        }
    }

    private void OpenOnTheCurrentRow()
    {
        // Captured before filling or focusing anything, so it is the element the user was in.
        _focusBeforeOpening = Keyboard.FocusedElement;
        EditHistoryRow? landing = FillRows();
        ListenForKeys();
        if (landing is null)
        {
            return;
        }

        // Deferred to Loaded priority so the list has generated the new rows before scrolling;
        // skipped if the dropdown closed in the meantime.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
        {
            if (!IsDropdownOpen)
            {
                return;
            }

            RowList.ScrollIntoView(landing);
        }));
    }

    /// <summary>
    /// Fills the list from the provider the host wires and selects the
    /// current row, or the first row when none is current.
    /// </summary>
    internal EditHistoryRow? FillRows()
    {
        IReadOnlyList<EditHistoryRow> rows = RowsProvider?.Invoke() ?? [];
        RowList.ItemsSource = rows;

        // An empty list gives null and leaves nothing selected.
        EditHistoryRow? landing = rows.FirstOrDefault(r => r.Side == EditHistoryRowSide.Current) ?? rows.FirstOrDefault();
        RowList.SelectedItem = landing;
        return landing;
    }

    /// <summary>
    /// Stops listening for keys and, when the keyboard was inside the rows,
    /// returns focus to whatever held it before the dropdown opened.
    /// </summary>
    private void HandTheKeyboardBack()
    {
        StopListeningForKeys();
        // Focus goes back only when it is still inside the rows, so focus the user moved elsewhere
        // is not taken back.
        if (RowList.IsKeyboardFocusWithin && _focusBeforeOpening is not null)
        {
            Keyboard.Focus(_focusBeforeOpening);
        }

        _focusBeforeOpening = null;
    }

    private void ListenForKeys()
    {
        // Hooks the window, not the list, so keys are seen wherever focus sits in that window.
        // Reopening in the same window adds no second handler; a different window unhooks the old
        // one first.
        Window? window = Window.GetWindow(this);
        if (window == _keyboardHost)
        {
            return;
        }

        StopListeningForKeys();
        _keyboardHost = window;
        if (_keyboardHost is not null)
        {
            _keyboardHost.PreviewKeyDown += OnKeyDown;
        }
    }

    private void StopListeningForKeys()
    {
        if (_keyboardHost is null)
        {
            return;
        }

        _keyboardHost.PreviewKeyDown -= OnKeyDown;
        _keyboardHost = null;
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Keys already handled, keys arriving while closed, and any modifier combination pass
        // through.
        if (e.Handled || !IsDropdownOpen || Keyboard.Modifiers != ModifierKeys.None)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Up:
                MoveSelection(-1);
                break;
            case Key.Down:
                MoveSelection(1);
                break;
            case Key.Enter:
                JumpTo(RowList.SelectedItem as EditHistoryRow);
                break;
            case Key.Escape:
                IsDropdownOpen = false;
                break;
            // Other keys are left unhandled so they reach their normal targets.
            default:
                return;
        }

        e.Handled = true;
    }
}
