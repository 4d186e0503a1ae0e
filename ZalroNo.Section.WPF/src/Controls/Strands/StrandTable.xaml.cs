/*
 * Code-behind that keeps a strand data grid, its empty state, a selection toolbar and a section
 * preview in step with a set of dependency properties. Every property registered through Register
 * shares OnChanged, which refreshes columns, headers, visibility and the preview through
 * ShowColumns; a change to Strands also moves the row subscriptions from the old collection to the
 * new one. Row and collection events call DrawStrands, which rebuilds the preview's strand list
 * from the rows. Paste is intercepted twice: a preview handler sends clipboards that look like
 * rows to the configurations window, and a command binding on the grid handles Paste itself.
 */
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.WPF.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Controls.Strands;

/// <summary>The strand table: the rows, the add/remove toolbar and the preview.</summary>
public partial class StrandTable : UserControl
{
    /// <summary>
    /// Registered through Register, so assigning a new collection both rewires row subscriptions
    /// and redraws.
    /// </summary>
    public static readonly DependencyProperty StrandsProperty =
        Register(nameof(Strands), typeof(IEnumerable), null);
    /// <summary>
    /// Set from outside rather than derived from Strands; ShowColumns uses it alone to choose
    /// between the grid and the empty state.
    /// </summary>
    public static readonly DependencyProperty HasStrandsProperty =
        Register(nameof(HasStrands), typeof(bool), false);
    /// <summary>
    /// Registered directly because it needs two-way binding by default, but it still uses
    /// OnChanged, so a bound value reaches the grid's selection through ShowColumns.
    /// </summary>
    public static readonly DependencyProperty SelectedStrandProperty =
        DependencyProperty.Register(nameof(SelectedStrand), typeof(StrandRowViewModel), typeof(StrandTable),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnChanged));
    public static readonly DependencyProperty AddCommandProperty =
        Register(nameof(AddCommand), typeof(System.Windows.Input.ICommand), null);
    public static readonly DependencyProperty RemoveCommandProperty =
        Register(nameof(RemoveCommand), typeof(System.Windows.Input.ICommand), null);
    public static readonly DependencyProperty RemoveSelectedCommandProperty =
        Register(nameof(RemoveSelectedCommand), typeof(System.Windows.Input.ICommand), null);
    public static readonly DependencyProperty SectionGeometryProperty =
        Register(nameof(SectionGeometry), typeof(GeometryState), null);
    public static readonly DependencyProperty ShowsStrandCountProperty =
        Register(nameof(ShowsStrandCount), typeof(bool), false);
    /// <summary>
    /// Defaults to true and toggles two columns at once: steel area and initial stress.
    /// </summary>
    public static readonly DependencyProperty ShowsSteelPerStrandProperty =
        Register(nameof(ShowsSteelPerStrand), typeof(bool), true);
    public static readonly DependencyProperty ShowsDebondingProperty =
        Register(nameof(ShowsDebonding), typeof(bool), false);
    public static readonly DependencyProperty ShowsCoverProperty =
        Register(nameof(ShowsCover), typeof(bool), true);
    public static readonly DependencyProperty ShowsPlacementDotsProperty =
        Register(nameof(ShowsPlacementDots), typeof(bool), false);
    public static readonly DependencyProperty ShowsCoverChipsProperty =
        Register(nameof(ShowsCoverChips), typeof(bool), false);
    public static readonly DependencyProperty EmptyDescriptionProperty =
        Register(nameof(EmptyDescription), typeof(string), null);
    public static readonly DependencyProperty FooterProperty =
        Register(nameof(Footer), typeof(object), null);

    public IEnumerable Strands
    {
        get => (IEnumerable)GetValue(StrandsProperty);
        set => SetValue(StrandsProperty, value);
    }
    public bool HasStrands
    {
        get => (bool)GetValue(HasStrandsProperty);
        set => SetValue(HasStrandsProperty, value);
    }
    public StrandRowViewModel SelectedStrand
    {
        get => (StrandRowViewModel)GetValue(SelectedStrandProperty);
        set => SetValue(SelectedStrandProperty, value);
    }
    public System.Windows.Input.ICommand AddCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(AddCommandProperty);
        set => SetValue(AddCommandProperty, value);
    }
    public System.Windows.Input.ICommand RemoveCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(RemoveCommandProperty);
        set => SetValue(RemoveCommandProperty, value);
    }
    public System.Windows.Input.ICommand RemoveSelectedCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(RemoveSelectedCommandProperty);
        set => SetValue(RemoveSelectedCommandProperty, value);
    }
    public GeometryState SectionGeometry
    {
        get => (GeometryState)GetValue(SectionGeometryProperty);
        set => SetValue(SectionGeometryProperty, value);
    }
    public bool ShowsStrandCount
    {
        get => (bool)GetValue(ShowsStrandCountProperty);
        set => SetValue(ShowsStrandCountProperty, value);
    }
    public bool ShowsSteelPerStrand
    {
        get => (bool)GetValue(ShowsSteelPerStrandProperty);
        set => SetValue(ShowsSteelPerStrandProperty, value);
    }
    public bool ShowsDebonding
    {
        get => (bool)GetValue(ShowsDebondingProperty);
        set => SetValue(ShowsDebondingProperty, value);
    }
    public bool ShowsCover
    {
        get => (bool)GetValue(ShowsCoverProperty);
        set => SetValue(ShowsCoverProperty, value);
    }
    public bool ShowsPlacementDots
    {
        get => (bool)GetValue(ShowsPlacementDotsProperty);
        set => SetValue(ShowsPlacementDotsProperty, value);
    }
    public bool ShowsCoverChips
    {
        get => (bool)GetValue(ShowsCoverChipsProperty);
        set => SetValue(ShowsCoverChipsProperty, value);
    }
    public string EmptyDescription
    {
        get => (string)GetValue(EmptyDescriptionProperty);
        set => SetValue(EmptyDescriptionProperty, value);
    }
    public object Footer
    {
        get => GetValue(FooterProperty);
        set => SetValue(FooterProperty, value);
    }

    public StrandTable()
    {
        InitializeComponent();
        // Paste on the grid is enabled only while Configurations is set; the handler opens the
        // configurations and pastes into them.
        StrandsDataGrid.CommandBindings.Add(new System.Windows.Input.CommandBinding(
            System.Windows.Input.ApplicationCommands.Paste,
            PasteIntoConfigurations,
            (_, e) => e.CanExecute = Configurations != null));
        // A preview handler runs before the grid handles the command, which lets a row-shaped
        // clipboard be diverted before any cell receives it.
        System.Windows.Input.CommandManager.AddPreviewExecutedHandler(StrandsDataGrid,
            PasteRowsIntoConfigurations);
        // Stops the cover cell from entering edit mode on rows where the cover is locked.
        StrandsDataGrid.BeginningEdit += KeepLockedCoverOutOfEdit;
        // Grid selection flows into SelectedStrand here; the reverse direction is in ShowColumns,
        // where a reference check keeps the two from setting each other in a loop.
        StrandsDataGrid.SelectionChanged += (_, _) => SelectedStrand = StrandsDataGrid.SelectedItem as StrandRowViewModel;
        // Source = this reads the table's own AddCommand whatever the buttons' DataContext is;
        // both add buttons share the same command.
        AddStrandButton.SetBinding(Button.CommandProperty,
            new System.Windows.Data.Binding(nameof(AddCommand)) { Source = this });
        EmptyStateAddStrandButton.SetBinding(Button.CommandProperty,
            new System.Windows.Data.Binding(nameof(AddCommand)) { Source = this });
        // Passes the container's full SelectedItems rather than SelectedStrand, so several rows
        // can be removed at once, and only when the command allows it.
        RemoveStrandButton.Click += (_, _) =>
        {
            var command = RemoveSelectedCommand;
            if (command is not null && command.CanExecute(StrandContainer.SelectedItems))
                command.Execute(StrandContainer.SelectedItems);
        };
        // Fires when either the SelectedItems reference or HasSelection changes; WhenAnyValue also
        // emits the current values at once, so the toolbar is set up during construction.
        this.WhenAnyValue(x => x.StrandContainer.SelectedItems, x => x.StrandContainer.HasSelection)
            .Subscribe(_ => ShowSelectionToolbar());
        // Held outside the handlers so Unloaded can dispose the subscription; ??= prevents a
        // second subscription if Loaded fires again without an Unloaded in between.
        IDisposable followsConvention = null;
        Loaded += (_, _) =>
        {
            // Observed on the main-thread scheduler because the handler writes column headers and
            // other UI state.
            followsConvention ??= AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => ShowColumns());
            // Re-reads headers on load, since labels may have changed while the control was
            // unloaded and unsubscribed.
            ShowColumns();
        };
        // Nulling the field after disposal lets the next Loaded subscribe again.
        Unloaded += (_, _) => { followsConvention?.Dispose(); followsConvention = null; };
        // Applies the default property values to the columns before any property has changed.
        ShowColumns();
    }

    // The cell that shows the edited coordinate of a row.
    public FrameworkElement CellFor(StrandRowViewModel row, string editedField) =>
        DataGridCellLocator.ResolveCell(StrandsDataGrid, row, editedField switch
        {
            nameof(StrandRowViewModel.X) => StrandXColumn,
            "Y" => StrandYColumn,
            _ => null,
        });

    /// <summary>
    /// Its presence enables the Paste binding, shows the configurations button and lets the
    /// row-paste diversion run.
    /// </summary>
    public StrandConfigurationsViewModel Configurations
    {
        get => (StrandConfigurationsViewModel)GetValue(ConfigurationsProperty);
        set => SetValue(ConfigurationsProperty, value);
    }
    public static readonly DependencyProperty ConfigurationsProperty =
        Register(nameof(Configurations), typeof(StrandConfigurationsViewModel), null);

    /// <summary>
    /// Button click entry point: opens the configurations without reading the clipboard.
    /// </summary>
    private void OpenConfigurations(object sender, RoutedEventArgs e) => OpenConfigurations(pastes: false);

    private void OpenConfigurations(bool pastes)
    {
        // Without a configurations view model, opening and pasting are both no-ops.
        if (Configurations is not { } configurations) return;
        var owner = Window.GetWindow(this);
        // Execute returns a cold observable; the Subscribe is what actually runs the open command,
        // before the paste and before the window is shown.
        configurations.OpenCommand.Execute().Subscribe();
        if (pastes) StrandConfigurationsView.PasteFromTheClipboard(configurations);
        StrandConfigurationsWindow.Show(owner, configurations);
    }

    // Previewed, so that while the grid has the focus, a clipboard of rows
    // opens the configurations instead of being pasted into the cells.
    private void PasteRowsIntoConfigurations(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
        // Every other command, and a clipboard without rows, passes through untouched, so a single
        // value still pastes into a cell as usual.
        if (!ReferenceEquals(e.Command, System.Windows.Input.ApplicationCommands.Paste)
            || Configurations is null || !ClipboardHoldsRows())
            return;
        // Discards any cell edit in progress so no half-typed value is committed while the rows go
        // to the configurations.
        StrandsDataGrid.CancelEdit();
        OpenConfigurations(pastes: true);
        // Marking it handled keeps the grid from pasting the same text into its cells.
        e.Handled = true;
    }

    private static bool ClipboardHoldsRows()
    {
        try
        {
            // Rows mean text that, once trimmed, still holds a tab, newline or semicolon: "12.5"
            // followed by a newline trims to "12.5" and stays a cell paste, while "10<tab>20" or
            // "10;20" opens the configurations.
            return Clipboard.ContainsText()
                && Clipboard.GetText().Trim().IndexOfAny(['\t', '\n', ';']) >= 0;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // The system clipboard can be held by another process and throw COMException; that
            // case counts as no rows, so the normal paste proceeds.
            return false;
        }
    }

    private void PasteIntoConfigurations(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
        // Unlike the preview handler, this pastes whatever the clipboard holds, without checking
        // for rows.
        OpenConfigurations(pastes: true);
        e.Handled = true;
    }

    /// <summary>
    /// Shared registration: every property made here gets OnChanged, so any change refreshes the
    /// whole view.
    /// </summary>
    private static DependencyProperty Register(string name, Type type, object defaultValue) =>
        DependencyProperty.Register(name, type, typeof(StrandTable),
            new PropertyMetadata(defaultValue, OnChanged));

    private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var table = (StrandTable)d;
        // Only Strands needs its subscriptions moved; every property, Strands included, then goes
        // through ShowColumns, which also redraws.
        if (e.Property == StrandsProperty)
            table.FollowRows(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
        table.ShowColumns();
    }

    /// <summary>
    /// Unsubscribes the old collection and its rows before subscribing the new ones, so a replaced
    /// collection stops triggering redraws; a null collection counts as empty.
    /// </summary>
    private void FollowRows(IEnumerable before, IEnumerable after)
    {
        if (before is INotifyCollectionChanged previous) previous.CollectionChanged -= OnRowsChanged;
        foreach (var row in (before ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>())
            row.PropertyChanged -= OnRowMoved;
        if (after is INotifyCollectionChanged current) current.CollectionChanged += OnRowsChanged;
        foreach (var row in (after ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>())
            row.PropertyChanged += OnRowMoved;
    }

    /// <summary>
    /// Keeps the per-row subscriptions matched to adds and removes, then redraws for the new row
    /// set.
    /// </summary>
    private void OnRowsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        foreach (var removed in (e.OldItems ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>())
            removed.PropertyChanged -= OnRowMoved;
        foreach (var added in (e.NewItems ?? Array.Empty<object>()).OfType<INotifyPropertyChanged>())
            added.PropertyChanged += OnRowMoved;
        DrawStrands();
    }

    /// <summary>
    /// Any property change on any row redraws, not only a change to a coordinate.
    /// </summary>
    private void OnRowMoved(object sender, PropertyChangedEventArgs e) => DrawStrands();

    // The preview is fed from the table's own rows, so it follows every edit.
    private void DrawStrands()
    {
        // Without section geometry the preview is hidden, so no strands are built.
        if (SectionGeometry is null) return;
        var preview = StrandsDrawing;
        var strands = new List<StrandDisplayData>();
        // Items that are not StrandRowViewModel are skipped. Each strand weighs area times the
        // count, with a count below 1 treated as 1: area 140 with count 0 gives 140, and with
        // count 3 gives 420.
        strands.AddRange((Strands ?? Array.Empty<object>()).OfType<StrandRowViewModel>()
            .Select(row => new StrandDisplayData(row.X, row.Y, row.StrandArea * Math.Max(1, row.StrandCount))));
        // A new list is assigned on each redraw, never the same instance mutated.
        preview.Strands = strands;
    }

    private void ShowColumns()
    {
        // Headers come from AxisLabels on each call, which is why LabelsChanged triggers
        // ShowColumns.
        StrandXColumn.Header = AxisLabels.HorizontalCoordMm_LaTeX;
        StrandYColumn.Header = AxisLabels.VerticalCoordMm_LaTeX;
        ConfigurationsButton.Visibility = (Configurations is not null).ToVisibility();
        StrandsDrawing.SectionGeometry = SectionGeometry;
        StrandsDrawing.Visibility = (SectionGeometry is not null).ToVisibility();
        DrawStrands();
        // Each optional column follows its own flag; the steel flag drives both area and initial
        // stress.
        StrandCountColumn.Visibility = ShowsStrandCount.ToVisibility();
        StrandAreaColumn.Visibility = ShowsSteelPerStrand.ToVisibility();
        StrandInitialStressColumn.Visibility = ShowsSteelPerStrand.ToVisibility();
        StrandDebondedLeftColumn.Visibility = ShowsDebonding.ToVisibility();
        StrandDebondedRightColumn.Visibility = ShowsDebonding.ToVisibility();
        StrandCoverColumn.Visibility = ShowsCover.ToVisibility();
        StrandErrorChipColumn.Visibility = ShowsPlacementDots.ToVisibility();
        StrandCoverViolationChipColumn.Visibility = ShowsCoverChips.ToVisibility();
        // The grid and the empty state are mutually exclusive, both decided by HasStrands.
        StrandsDataGrid.Visibility = HasStrands.ToVisibility();
        StrandsEmptyState.Visibility = (!HasStrands).ToVisibility();
        // The reference check avoids reassigning the same item, which would raise SelectionChanged
        // and set SelectedStrand again.
        if (!ReferenceEquals(StrandsDataGrid.SelectedItem, SelectedStrand))
            StrandsDataGrid.SelectedItem = SelectedStrand;
    }

    private void ShowSelectionToolbar()
    {
        // The button shows only while something is selected, and its label is built from the
        // number of selected items.
        RemoveStrandButton.Visibility = StrandContainer.HasSelection.ToVisibility();
        RemoveStrandButton.Content = SelectionToolbarCopy.Remove(StrandContainer.SelectedItems.Count);
    }

    private void KeepLockedCoverOutOfEdit(object sender, DataGridBeginningEditEventArgs e)
    {
        // Cancels only on the cover column and only for rows whose cover is not editable; every
        // other cell edits normally.
        if (e.Column == StrandCoverColumn
            && e.Row.Item is StrandRowViewModel { CoverIsEditable: false })
            e.Cancel = true;
    }
}
