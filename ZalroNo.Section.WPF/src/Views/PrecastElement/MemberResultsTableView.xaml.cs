using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

/// <summary>
/// The results ledger of one member or topping-comparison pane. That table is the one
/// model; nothing below re-derives the cell strings, headers, or tooltips.
/// </summary>
public partial class MemberResultsTableView : UserControl
{
    /// <summary>
    /// The inset of the utilisation column.
    /// </summary>
    private const double UtilisationInset = 20d;

    /// <summary>
    /// No default value is given, so this stays null until a host sets it, and Export then does
    /// nothing.
    /// </summary>
    public static readonly DependencyProperty ExportContextProperty =
        DependencyProperty.Register(nameof(ExportContext), typeof(PrecastElementWindowViewModel), typeof(MemberResultsTableView));

    /// <summary>
    /// The window view model behind the sheet - a comparison pane hosts its member's own
    /// view model, and the export belongs to the window, not to a member.
    /// </summary>
    public PrecastElementWindowViewModel? ExportContext
    {
        get => (PrecastElementWindowViewModel?)GetValue(ExportContextProperty);
        set => SetValue(ExportContextProperty, value);
    }

    /// <summary>
    /// Assigning a new subscription disposes the previous one, so rebinding never leaves two
    /// subscriptions alive.
    /// </summary>
    private readonly SerialDisposable _rows = new();
    private ImmutableArray<ResultsColumn> _columns = [];
    /// <summary>
    /// True while Show pushes the view model's pick into the grid, so SelectionChanged does not
    /// echo it back as a new pick.
    /// </summary>
    private bool _syncing;
    private MemberResultsTable _table = MemberResultsTable.None;

    public MemberResultsTableView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => BindRows();
        Loaded += (_, _) => BindRows();
        // Unloading drops the subscription, and Loaded binds again when the control returns.
        Unloaded += (_, _) => _rows.Disposable = null;
        // A sheet that comes back into view brings the picked row back into view.
        IsVisibleChanged += (_, _) => { if (IsVisible) RevealSelection(); };
        ResultsGrid.SelectionChanged += (_, _) =>
        {
            if (_syncing)
            {
                return;
            }
            // Only a single selected row becomes a pick; a multi-row selection stays local for
            // copying.
            if (ResultsGrid.SelectedItems.Count != 1)
            {
                return;
            }
            if (ResultsGrid.SelectedItem is not ResultsRow row)
            {
                return;
            }
            if (DataContext is not MemberTabViewModel tab)
            {
                return;
            }
            tab.Drawing.PickRow(row);
        };
        // Ctrl+C copies the selected rows through the table's own format, not the grid's default
        // clipboard text.
        ResultsGrid.CommandBindings.Add(new CommandBinding(ApplicationCommands.Copy, (_, e) =>
        {
            CopyRows(ResultsGrid.SelectedItems.OfType<ResultsRow>(), ResultsGrid);
            e.Handled = true;
        }));
        // Requests raised inside the sheet stop here, so the outer scroll does not follow
        // the grid's rows; only the sheet itself is brought into view.
        RequestBringIntoView += (_, e) => e.Handled = !Equals(e.OriginalSource, this);
    }

    /// <summary>
    /// An unbounded height is held to a fixed height, so the grid scrolls its rows
    /// instead of growing with them.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        if (double.IsPositiveInfinity(constraint.Height))
        {
            constraint = new Size(constraint.Width, 128d);
        }

        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Binds to the drawing view model's table and picked row. The bind waits for the
    /// control to be loaded; the Loaded handler binds again once it is.
    /// </summary>
    private void BindRows()
    {
        // The old subscription is cleared first, so an early return leaves nothing bound to a
        // previous data context.
        _rows.Disposable = null;
        if (!IsLoaded)
        {
            return;
        }
        if (DataContext is not MemberTabViewModel tab)
        {
            return;
        }

        var drawing = tab.Drawing;
        // Either value changing re-runs Show with the current value of the other. Show touches the
        // grid, so it runs on the main thread.
        _rows.Disposable = drawing.WhenAnyValue(x => x.ResultsTable, x => x.PickedIndex)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(state => Show(state.Item1, state.Item2));
    }

    private void Show(MemberResultsTable table, int? picked)
    {
        _syncing = true;
        try
        {
            // Tables are compared by reference. Only a new table instance rebuilds columns and
            // rows; a pick change alone keeps the scroll.
            if (!ReferenceEquals(table, _table))
            {
                _table = table;
                ShowColumns(table.Columns);
                ResultsGrid.ItemsSource = table.Rows;
            }
            // A pick at or past the row count counts as no pick; for example, index 5 with 3 rows
            // clears the selection.
            var row = picked is int index && index < table.Rows.Length ? table.Rows[index] : null;
            Table.Visibility = table.Rows.IsEmpty ? Visibility.Collapsed : Visibility.Visible;
            Empty.Visibility = table.Rows.IsEmpty ? Visibility.Visible : Visibility.Collapsed;
            if (row is null)
            {
                ResultsGrid.UnselectAll();
                return;
            }

            // A row that is already among the selection leaves the selection as it is.
            if (ResultsGrid.SelectedItems.Contains(row))
            {
                return;
            }

            ResultsGrid.SelectedItem = row;
            RevealSelection();
        }
        finally
        {
            _syncing = false;
        }
    }

    /// <summary>
    /// Brings the picked row into the grid's viewport, once it is laid out on screen,
    /// so the reveal is queued at Loaded priority rather than running inside Show.
    /// </summary>
    private void RevealSelection()
    {
        _ = Dispatcher.InvokeAsync(() =>
        {
            // A hidden sheet skips the scroll; the IsVisibleChanged handler reveals the row again
            // once it is shown.
            if (!IsVisible)
            {
                return;
            }
            if (ResultsGrid.SelectedItem is ResultsRow row)
            {
                ResultsGrid.ScrollIntoView(row);
            }
        }, DispatcherPriority.Loaded);
    }

    private void ShowColumns(ImmutableArray<ResultsColumn> columns)
    {
        // An equal column set keeps the headers as they are rather than rebuilding them.
        if (_columns.SequenceEqual(columns))
        {
            return;
        }
        _columns = columns;
        ResultsGrid.Columns.Clear();

        foreach (var (column, index) in columns.Select((column, index) => (column, index)))
        {
            var foot = column as FigureColumn;
            // Marks the η column, which gets a right header padding of 28 instead of 8, plus a
            // cell padding.
            var tall = column.Header == "η (%)";
            // A new style based on the shared one adds the tooltip and automation name without
            // altering the shared style.
            var header = new Style(typeof(DataGridColumnHeader), foot is null
                ? ResultsGrid.ColumnHeaderStyle
                : (Style)FindResource("RightAlignedFormulaColumnHeaderStyle"));
            header.Setters.Add(new Setter(ToolTipProperty, column.ToolTip));
            header.Setters.Add(new Setter(AutomationProperties.NameProperty, column.Header));

            var col = new DataGridTextColumn
            {
                Header = foot?.Formula ?? column.Header,
                HeaderStyle = header,
                Binding = new Binding($"{nameof(ResultsRow.Cells)}[{index}].{nameof(ResultsCell.Text)}"),
                CanUserSort = false,
                // Text columns get the widest floor; figure columns a narrow one, wider
                // for long headers.
                MinWidth = column is TextColumn ? 148
                    : column is not FigureColumn ? 68
                    : column.Header switch
                    {
                        "x (m)" => 56,
                        "η (%)" => 76,
                        { Length: > 10 } => 96,
                        _ => 68
                    },
                Width = new DataGridLength(foot is null ? 4 : 1, DataGridLengthUnitType.Star)
            };
            if (foot is not null)
            {
                col.ElementStyle = (Style)FindResource("RightAlignedCellStyle");
                header.Setters.Add(new Setter(PaddingProperty, new Thickness(2, 8, tall ? 28 : 8, 8)));
                if (tall)
                {
                    // A derived style, so the shared RightAlignedCellStyle keeps its own padding.
                    var formula = new Style(typeof(TextBlock), col.ElementStyle);
                    formula.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(4, 0, 24, 0)));
                    col.ElementStyle = formula;
                }
            }

            ResultsGrid.Columns.Add(col);
        }
    }

    /// <summary>
    /// Copies every row of the current table, with the toast anchored to the copy button.
    /// </summary>
    private void CopyAll(object sender, RoutedEventArgs e) => CopyRows(_table.Rows, CopyResultsButton);

    private void CopyRows(IEnumerable<ResultsRow> rows, FrameworkElement anchor)
    {
        // An empty selection copies nothing and shows no toast.
        var chosen = rows.ToList();
        if (chosen.Count == 0)
        {
            return;
        }
        try
        {
            Clipboard.SetText(_table.Copied(chosen));
            AnchoredToastHelper.Show("Copied to clipboard", anchor, ToastType.Info);
        }
        catch (ExternalException)
        {
            AnchoredToastHelper.Show("Another program holds the clipboard. Try again.", anchor, ToastType.Info);
        }
    }

    /// <summary>
    /// Async void, as an event handler; the toast shows only when the export reports that it saved.
    /// </summary>
    private async void Export(object sender, RoutedEventArgs e)
    {
        if (DataContext is not MemberTabViewModel tab || ExportContext is not { } ledger)
        {
            return;
        }
        if (await ledger.ExportResultsAsync(tab))
        {
            AnchoredToastHelper.Show("Excel workbook saved", ExportResultsButton, ToastType.Info);
        }
    }
}
