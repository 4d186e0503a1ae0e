/*
 * Code-behind for a reactive user control that shows a section's reinforcement in one of three
 * grids: a grid of individual bars, a grid of bar rows, or a slab variant of the row grid. On
 * activation it binds display toggles, commands, status messages and item sources to the
 * ReinforcementViewModel, and ties each subscription to the activation's disposables.
 * ApplyGroupingMode picks the visible grid from DisplayByRow and IsSlabStrip, then hands that grid
 * to the container as its target. Selection moves both ways: container selection goes to the view
 * model through SyncGridSelection, and view-model selection changes are throttled before
 * ShowSelectionInVisibleGrid runs. Placement rejections appear as a callout anchored to the bar's
 * cell, and blocked or noted adds appear as toasts.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using DataGrid = System.Windows.Controls.DataGrid;
using DataGridCell = System.Windows.Controls.DataGridCell;
using DataGridColumn = System.Windows.Controls.DataGridColumn;
using ICommand = System.Windows.Input.ICommand;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.UI.Behaviors;
using ReactiveMarbles.ObservableEvents;
using ZalroNo.Section.WPF.Views.Dialogs;

namespace ZalroNo.Section.WPF.Controls.Reinforcement;

/// <summary>Interface grid for the section's reinforcement — bars listed one by one or grouped by row, with each bar's position, size, coverage and a per-piece validity chip.</summary>
public partial class BarTable : ReactiveUserControl<ReinforcementViewModel>
{
    public const string BarSelectionGroup = "ReinforcementBars";

    public BarTable()
    {
        // InitializeComponent fills the named element fields that every activation handler below
        // reads, so it must run first.
        InitializeComponent();

        // Each binding and subscription here is disposed on deactivation and rebuilt on the next
        // activation, so none of them outlives the control's time on screen.
        this.WhenActivated(disposables =>
        {
            // DataContext follows the ViewModel so that XAML bindings resolve against the same
            // view model as the code-side bindings.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(disposables);

            // The three optional-column toggles are bound two-way, so a checkbox click writes into
            // Display and a Display change updates the checkbox.
            this.Bind(ViewModel, vm => vm.Display.ShowArea,   v => v.ShowAreaCheckBox.IsChecked)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Display.ShowWeight, v => v.ShowWeightCheckBox.IsChecked)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.Display.ShowCover,  v => v.ShowCoverCheckBox.IsChecked)
                .DisposeWith(disposables);

            // The cover toggle shows only in the individual-bar view, because the row and slab
            // grids have no cover column to toggle.
            this.OneWayBind(ViewModel, vm => vm.Display.DisplayByRow, v => v.ShowCoverCheckBox.Visibility, byRow => (!byRow).ToVisibility())
                .DisposeWith(disposables);

            // Routes the popup button's click to the view model's exact-cover command.
            this.BindCommand(ViewModel, vm => vm.Cover.SetCoverExactlyCommand, v => v.SetCoverExactlyButton)
                .DisposeWith(disposables);
            // WhenAnyObservable emits each result of the command, so the settings popup closes
            // after every execution of SetCoverExactlyCommand.
            this.WhenAnyObservable(x => x.ViewModel.Cover.SetCoverExactlyCommand)
                .Subscribe(_ => SettingsToggle.IsPopupOpen = false)
                .DisposeWith(disposables);

            // Forward UI changes to the ReinforcementViewModel (direction from radio group to ViewModel)
            BarsDisplaySegment.Events().UserSelectionChanged.WhereNotNull()
                .SubscribeResilient(value => { ViewModel.Display.DisplayByRow = value == "ByRow"; })
                .DisposeWith(disposables);

            // Sync SegmentedRadioGroup visual state when DisplayByRow changes
            // externally (e.g. CurrentRowChanged in ViewModel switching to slab grid)
            this.WhenAnyValue(x => x.ViewModel.Display.DisplayByRow)
                .SubscribeResilient(byRow =>
                {
                    // These strings must match the values the segment reports, because the handler
                    // above treats any value other than "ByRow" as the individual view.
                    BarsDisplaySegment.SelectedValue = byRow ? "ByRow" : "Individual";
                })
                .DisposeWith(disposables);

            // Once the first VM is known, apply the grouping and column visibility, and
            // subscribe to the display options that change them.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Take(1)
                .Subscribe(vm =>
                {
                    // Initialize visibility before subscriptions fire
                    ApplyGroupingMode(GetCurrentGroupingMode());
                    // This applies the starting state directly because both subscriptions below
                    // use Skip(1) to drop WhenAnyValue's immediate first value. Without this call,
                    // the columns and grids would keep their XAML defaults until the user changed
                    // a toggle.
                    UpdateOptionalColumnVisibility(vm.Display.ShowArea, vm.Display.ShowWeight, vm.Display.ShowCover);

                    // Combines the three toggles so that any one change reapplies the visibility
                    // of every optional column.
                    vm.Display.WhenAnyValue(x => x.ShowArea, x => x.ShowWeight, x => x.ShowCover)
                              .Skip(1)
                              .Subscribe(t =>
                              {
                                  UpdateOptionalColumnVisibility(t.Item1, t.Item2, t.Item3);
                              })
                              .DisposeWith(disposables);

                    // A change of display mode swaps the visible grid and closes the settings
                    // popup.
                    vm.Display.WhenAnyValue(x => x.DisplayByRow)
                      .Skip(1)
                      .Subscribe(_ =>
                      {
                          SettingsToggle.IsPopupOpen = false;
                          ApplyGroupingMode(GetCurrentGroupingMode());
                      })
                      .DisposeWith(disposables);
                })
                .DisposeWith(disposables);

            // Wire up the shell's add button when the display mode switches
            this.WhenAnyValue(x => x.ViewModel.Display.DisplayByRow)
                .Subscribe(byRow =>
                {
                    // WhenAnyValue on this property chain emits only once ViewModel resolves, so
                    // ViewModel is non-null here. For example, when DisplayByRow is true, the
                    // container's add button creates a row instead of a bar.
                    ReinforcementContainer.AddCommand = byRow ? ViewModel.RowsGrid.AddRowCommand : ViewModel.BarsGrid.AddBarCommand;
                })
                .DisposeWith(disposables);

            // Both row grids get the row-duplicate command, since either one may be the visible
            // row grid depending on IsSlabStrip.
            this.WhenAnyValue(x => x.ViewModel.Selection.DuplicateRowCommand)
                .Subscribe(cmd =>
                {
                    DataGridDuplicateRowBehavior.SetDuplicateCommand(RowsDataGrid, cmd);
                    DataGridDuplicateRowBehavior.SetDuplicateCommand(RowsDataGrid_Slab, cmd);
                })
                .DisposeWith(disposables);

            // The bars grid gets its own command, which duplicates the selected bar rather than a
            // row.
            this.WhenAnyValue(x => x.ViewModel.Selection.DuplicateSelectedBarCommand)
                .Subscribe(cmd =>
                {
                    DataGridDuplicateRowBehavior.SetDuplicateCommand(BarsDataGrid, cmd);
                })
                .DisposeWith(disposables);

            // All three grids share the same edit-scope factory, so a batch edit behaves the same
            // whichever grid is showing.
            this.WhenAnyValue(x => x.ViewModel.BeginBatchEditScope)
                .Subscribe(factory =>
                {
                    DataGridBatchEditBehavior.SetBeginEditScope(RowsDataGrid, factory);
                    DataGridBatchEditBehavior.SetBeginEditScope(RowsDataGrid_Slab, factory);
                    DataGridBatchEditBehavior.SetBeginEditScope(BarsDataGrid, factory);
                })
                .DisposeWith(disposables);

            // This sets an initial target from the XAML visibility; ApplyGroupingMode and the
            // IsSlabStrip handler replace it later.
            ReinforcementContainer.TargetDataGrid = GetVisibleDataGrid();

            // Fires once on subscription and again whenever the container's selection changes;
            // SyncTheContainersSelectionAsItStandsNow returns early while there is no ViewModel.
            this.WhenAnyValue(
                    x => x.ReinforcementContainer.SelectedItem,
                    x => x.ReinforcementContainer.SelectedItems,
                    x => x.ReinforcementContainer.HasSelection)
                .Subscribe(_ => SyncTheContainersSelectionAsItStandsNow())
                .DisposeWith(disposables);

            // Debounced cross-grid follow: selection changes are coalesced into one pulse so
            // the follow fires once with all selection fields already settled.
            this.WhenAnyValue(
                    x => x.ViewModel.Selection.SelectedBar,
                    x => x.ViewModel.Selection.SelectedRow,
                    x => x.ViewModel.Selection.SelectedBars,
                    x => x.ViewModel.Selection.SelectedRows)
                .Throttle(TimeSpan.FromMilliseconds(25))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => ShowSelectionInVisibleGrid())
                .DisposeWith(disposables);

            // Each click removes selected items in the priority order that RemoveSelected applies.
            RemoveSelectedButton.Events().Click
                .Subscribe(_ => RemoveSelected())
                .DisposeWith(disposables);

            // Each grid is given the ViewModel as its DataContext and bound to its own items
            // collection. Both row grids share RowsGrid.Rows, so both show the same rows.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.RowsDataGrid.DataContext)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.RowsGrid.Rows, v => v.RowsDataGrid.ItemsSource)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.RowsDataGrid_Slab.DataContext)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.RowsGrid.Rows, v => v.RowsDataGrid_Slab.ItemsSource)
                .DisposeWith(disposables);

            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.BarsDataGrid.DataContext)
                .DisposeWith(disposables);

            this.OneWayBind(ViewModel, vm => vm.BarsGrid.Bars, v => v.BarsDataGrid.ItemsSource)
                .DisposeWith(disposables);

            // The handler is attached by hand, and the matching Disposable detaches it. Without
            // that, each reactivation would attach it again and run it more than once per edit.
            BarsDataGrid.BeginningEdit += BarsDataGrid_BeginningEdit;
            Disposable.Create(() => BarsDataGrid.BeginningEdit -= BarsDataGrid_BeginningEdit)
                .DisposeWith(disposables);

            // Swaps the plain and slab row grids only while rows are being shown. In the
            // individual view the bars grid stays, and ApplyGroupingMode reads IsSlabStrip again
            // on the next switch to rows.
            this.WhenAnyValue(x => x.ViewModel.RowsGrid.IsSlabStrip)
                .Subscribe(isSlab =>
                {
                    if (GetCurrentGroupingMode() == GroupingMode.Rows)
                    {
                        RowsDataGrid.Visibility = (!isSlab).ToVisibility();
                        RowsDataGrid_Slab.Visibility = isSlab.ToVisibility();
                        ReinforcementContainer.TargetDataGrid = GetVisibleDataGrid();
                    }
                })
                .DisposeWith(disposables);

            // The empty-state panel shows only when Bars has no items; this relies on the
            // collection reporting changes to Count.
            this.WhenAnyValue(x => x.ViewModel.BarsGrid.Bars.Count)
                .Select(count => (count == 0).ToVisibility())
                .BindTo(this, x => x.BarsEmptyState.Visibility)
                .DisposeWith(disposables);

            // With no bars, the column headers are hidden too, so the empty state stands alone.
            this.WhenAnyValue(x => x.ViewModel.BarsGrid.Bars.Count)
                .Select(count => count == 0
                    ? DataGridHeadersVisibility.None
                    : DataGridHeadersVisibility.Column)
                .BindTo(this, x => x.BarsDataGrid.HeadersVisibility)
                .DisposeWith(disposables);

            // A primary-action add button, sized to the inline toolbar.
            ReinforcementContainer.Resources["InlineToolbarAddButtonStyle"] =
                FindResource("InlinePrimaryActionButtonStyle");

            this.OneWayBind(ViewModel, vm => vm.PatternLine.Message,
                    v => v.PatternLineNote.Text)
                .DisposeWith(disposables);

            // Opens the quick-patterns dialog and tells it that it was launched from the pattern
            // line.
            PatternLineChangeButton.Events().Click
                .Subscribe(async _ => await ShowQuickPatternsDialogAsync(fromPatternLine: true))
                .DisposeWith(disposables);

            // The placement message takes its text from Placement.GridLine and its two actions
            // from OutsidePieces: moving the pieces to cover as the primary action, and removing
            // them as the secondary action.
            this.OneWayBind(ViewModel, vm => vm.Placement.GridLine,
                    v => v.PlacementMessage.Message)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.OutsidePieces.MoveToCoverLabel,
                    v => v.PlacementMessage.ActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.OutsidePieces.MoveToCoverCommand,
                    v => v.PlacementMessage.ActionCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.OutsidePieces.RemoveLabel,
                    v => v.PlacementMessage.SecondaryActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.OutsidePieces.RemoveCommand,
                    v => v.PlacementMessage.SecondaryActionCommand)
                .DisposeWith(disposables);

            // The link-fit message offers moving the bars in as its primary action and enlarging
            // the link as its secondary action.
            this.OneWayBind(ViewModel, vm => vm.LinkFit.Message,
                    v => v.LinkFitMessage.Message)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.MoveTheBarsInLabel,
                    v => v.LinkFitMessage.ActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.MoveTheBarsInCommand,
                    v => v.LinkFitMessage.ActionCommand)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.EnlargeTheLinkLabel,
                    v => v.LinkFitMessage.SecondaryActionLabel)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.LinkFit.EnlargeTheLinkCommand,
                    v => v.LinkFitMessage.SecondaryActionCommand)
                .DisposeWith(disposables);

            // The merge prompt shows the rows-merge message and runs MergeDuplicateRowsCommand as
            // its action.
            this.OneWayBind(ViewModel, vm => vm.RowsGrid.RowsMergeMessage,
                    v => v.MergePromptMessage.Message)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.RowsGrid.MergeDuplicateRowsCommand,
                    v => v.MergePromptMessage.ActionCommand)
                .DisposeWith(disposables);

            // Headers are set once now and again on every label change; LabelsChanged is moved to
            // the UI thread because it sets column headers.
            UpdateReinforcementHeaders();
            AxisLabels.LabelsChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateReinforcementHeaders())
                .DisposeWith(disposables);

            // Same dialog as the pattern-line button, but opened from the toolbar launcher.
            QuickPatternsButton.Events().Click
                .Subscribe(async _ => await ShowQuickPatternsDialogAsync(fromPatternLine: false))
                .DisposeWith(disposables);

            this.WhenAnyObservable(x => x.ViewModel.Cover.FixCoverAnimations)
                .Subscribe(_ => { })
                .DisposeWith(disposables);

            // The cover-violation chip column appears only while at least one visible bar has a
            // cover-violation chip.
            this.WhenAnyValue(x => x.ViewModel.BarsGrid.AnyVisibleCoverViolationChip)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(any => CoverViolationChipColumn.Visibility = any.ToVisibility())
                .DisposeWith(disposables);

            // One flag drives the error-chip column in all three grids, so the grids stay
            // consistent when the view switches.
            this.WhenAnyValue(x => x.ViewModel.Placement.AnyVisibleErrorChip)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(any =>
                {
                    var v = any.ToVisibility();
                    BarsErrorChipColumn.Visibility = v;
                    RowsErrorChipColumn.Visibility = v;
                    SlabErrorChipColumn.Visibility = v;
                })
                .DisposeWith(disposables);

            this.WhenAnyObservable(x => x.ViewModel.QuickPatterns.NoPatternsReason)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(reason =>
                {
                    // The launcher shows only while patterns are available; otherwise the
                    // empty-state text carries the reason.
                    QuickPatternsButton.Visibility = (reason == null).ToVisibility();
                    // A null reason shows the launcher and the default description; any other
                    // reason hides the launcher and becomes the empty-state text.
                    BarsEmptyState.Description = reason ?? "Add one at a time, or start from a Quick Pattern";
                })
                .DisposeWith(disposables);

            // Dismissing the callout on deactivation keeps it from staying on screen after the
            // control is gone.
            disposables.Add(Disposable.Create(PlacementRejectCallout.Dismiss));
            // The callout is anchored to the cell found by ResolveBarCell, which can be null when
            // the bar is no longer in the grid.
            this.WhenAnyObservable(x => x.ViewModel.BarsGrid.PlacementRejected)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(r => PlacementRejectCallout.Show(ResolveBarCell(r), r.Message))
                .DisposeWith(disposables);

            // Two channels: a hard block (the piece never placed) and an added-with-a-note.
            BlockedAddToast.ShowEach(this, this.WhenAnyObservable(x => x.ViewModel.AddBlocked), disposables);
            BlockedAddToast.ShowEachNote(this, this.WhenAnyObservable(x => x.ViewModel.BarsGrid.AddNoted), disposables);
        });
    }

    /// <summary>Delete what the grid has selected: the selected rows, else the selected bars,
    /// else the single selected bar.</summary>
    private void RemoveSelected()
    {
        // Only reached through the remove button, which is wired during activation, when ViewModel
        // is set.
        var reinforcementVm = ViewModel!;

        // Rows take priority over bars. For example, a selection of two bars and no rows skips
        // this branch and sends a two-item list to DeleteSelectedBarsCommand.
        var rows = ReinforcementContainer.SelectedItems.OfType<ReinforcementRowViewModel>().ToList();
        if (rows.Count > 0)
        {
            // ReactiveCommand.Execute does nothing until it is subscribed to, so the trailing
            // Subscribe() is what runs the delete.
            reinforcementVm.Selection.DeleteSelectedRowsCommand.Execute(new List<object>(rows)).Subscribe();
            return;
        }

        var bars = ReinforcementContainer.SelectedItems.OfType<ReinforcementBarViewModel>().ToList();
        if (bars.Count > 0)
        {
            reinforcementVm.Selection.DeleteSelectedBarsCommand.Execute(new List<object>(bars)).Subscribe();
            return;
        }

        // Falls back to the single selected bar when the container reports no items of either
        // kind.
        if (reinforcementVm.Selection.SelectedBar is not null)
        {
            reinforcementVm.Selection.DeleteSelectedBarCommand.Execute(Unit.Default).Subscribe();
        }
    }

    /// <summary>The DataGrid currently shown among the per-grouping instances; null if none.</summary>
    private DataGrid? GetVisibleDataGrid()
    {
        // Checks run in a fixed order and the first visible grid wins; ApplyGroupingMode leaves at
        // most one grid visible.
        if (BarsDataGrid.Visibility == Visibility.Visible) return BarsDataGrid;
        if (RowsDataGrid.Visibility == Visibility.Visible) return RowsDataGrid;
        if (RowsDataGrid_Slab.Visibility == Visibility.Visible) return RowsDataGrid_Slab;
        return null;
    }

    /// <summary>Show the remove affordance while the container has a selection, and hand the
    /// container's selection to the view model.</summary>
    private void SyncTheContainersSelectionAsItStandsNow()
    {
        // The selection subscription fires as soon as it is made, which can happen before a
        // ViewModel exists.
        if (ViewModel is null) return;

        var selected = ReinforcementContainer.SelectedItems;
        bool hasSelection = ReinforcementContainer.HasSelection;

        // The remove button and its separator only render while there's something to remove.
        RemoveSelectedButton.Visibility = hasSelection.ToVisibility();
        ToolbarSep.Visibility = hasSelection.ToVisibility();
        // The button's label comes from SelectionToolbarCopy.Remove and depends on how many items
        // are selected.
        RemoveSelectedButton.Content = SelectionToolbarCopy.Remove(selected.Count);

        // Passes both the focused item and the whole selection, so the view model can keep single
        // and multiple selection in step.
        ViewModel.Selection.SyncGridSelection(ReinforcementContainer.SelectedItem, selected);
    }

    /// <summary>Refuse editing the cover cell of a bar whose cover can't be fixed.</summary>
    private void BarsDataGrid_BeginningEdit(object? sender, DataGridBeginningEditEventArgs e)
    {
        // Only edits to the cover column are checked; every other column edits normally.
        if (e.Column != BarsCoverColumn) return;
        // For a bar whose CanBeFixed is false, the edit is cancelled before the cell enters edit
        // mode.
        if (e.Row.Item is ReinforcementBarViewModel { CanBeFixed: false }) e.Cancel = true;
    }

    /// <summary>Show only the optional columns whose toggle is on, across every grid.</summary>
    private void UpdateOptionalColumnVisibility(bool showArea, bool showWeight, bool showCover)
    {
        // Area and weight apply to all three grids, but cover applies only to the bars grid, the
        // only one here with a cover column.
        var areaVisibility = showArea.ToVisibility();
        var weightVisibility = showWeight.ToVisibility();
        var coverVisibility = showCover.ToVisibility();

        RowAreaColumn.Visibility = areaVisibility;
        RowWeightColumn.Visibility = weightVisibility;
        SlabAreaColumn.Visibility = areaVisibility;
        SlabWeightColumn.Visibility = weightVisibility;
        BarsAreaColumn.Visibility = areaVisibility;
        BarsWeightColumn.Visibility = weightVisibility;
        BarsCoverColumn.Visibility = coverVisibility;
    }

    /// <summary>
    /// Shows <see cref="QuickPatternsEditorDialog"/> for the current section and applies the
    /// chosen pattern. <paramref name="fromPatternLine"/> tells the dialog it was opened from
    /// the pattern line.
    /// </summary>
    private async System.Threading.Tasks.Task ShowQuickPatternsDialogAsync(bool fromPatternLine = false)
    {
        // Also handles a click that arrives while no ViewModel is set.
        if (ViewModel is null) return;

        var geometry = ViewModel.QuickPatterns.CurrentGeometry;
        var reinforcement = ViewModel.QuickPatterns.CurrentReinforcement;

        // Opens the dialog with the current geometry, seat, existing bars, faces and the live
        // pattern from the pattern line.
        var result = await QuickPatternsEditorDialog.ShowAsync(
            this,
            geometry, ViewModel.QuickPatterns.Seat, reinforcement.Bars, ViewModel.QuickPatterns.Faces,
            ViewModel.PatternLine.LivePattern,
            fromPatternLine);

        // A null result leaves the reinforcement unchanged; otherwise the chosen request,
        // generated bars and append mode are applied together.
        if (result is not null)
        {
            ViewModel.QuickPatterns.ApplyQuickPattern(result.Request, result.GeneratedBars, result.AppendMode);
        }
    }

    /// <summary>The grid cell for a placement rejection — the edited bar's cell in the bars
    /// grid; null if the bar isn't found.</summary>
    private FrameworkElement? ResolveBarCell(ReinforcementPlacementRejection rejection)
    {
        // Finds the rejected piece by matching PieceId against bar Ids. If no bar matches, there
        // is no cell to anchor to.
        var bar = ViewModel?.BarsGrid.Bars.FirstOrDefault(b => b.Id == rejection.PieceId);
        if (bar is null) return null;

        // Only edits to X, Y and DiameterText map to a column; any other edited field passes a
        // null column to ResolveCell.
        var column = rejection.EditedField switch
        {
            nameof(ReinforcementBarViewModel.X) => ReinfXColumn,
            nameof(ReinforcementBarViewModel.Y) => ReinfYColumn,
            nameof(ReinforcementBarViewModel.DiameterText) => BarsDiameterColumn,
            _ => null
        };

        return DataGridCellLocator.ResolveCell(BarsDataGrid, bar, column);
    }

    private void UpdateReinforcementHeaders()
    {
        // The vertical-coordinate label heads the row, slab and bar grids, while the horizontal
        // label heads only the bars grid.
        RowYColumn.Header = AxisLabels.VerticalCoordMm_LaTeX;
        SlabRowYColumn.Header = AxisLabels.VerticalCoordMm_LaTeX;
        ReinfXColumn.Header = AxisLabels.HorizontalCoordMm_LaTeX;
        ReinfYColumn.Header = AxisLabels.VerticalCoordMm_LaTeX;
    }

    /// <summary>
    /// Switch the reinforcement grids between bars-only (one row per rebar) and bars-grouped-
    /// by-row, driven by the <see cref="GroupingMode"/> derived from the view model.
    /// </summary>
    private void ApplyGroupingMode(GroupingMode mode)
    {
        // A null ViewModel counts as not a slab strip.
        var isSlab = ViewModel?.RowsGrid.IsSlabStrip == true;
        // Collapsing all three grids first leaves exactly one visible after the switch, since the
        // enum has only these two modes.
        RowsDataGrid.Visibility = Visibility.Collapsed;
        RowsDataGrid_Slab.Visibility = Visibility.Collapsed;
        BarsDataGrid.Visibility = Visibility.Collapsed;

        switch (mode)
        {
            case GroupingMode.None:
                BarsDataGrid.Visibility = Visibility.Visible;
                break;
            case GroupingMode.Rows:
                if (isSlab) RowsDataGrid_Slab.Visibility = Visibility.Visible;
                else RowsDataGrid.Visibility = Visibility.Visible;
                break;
        }

        // Must run after the visibility changes, because GetVisibleDataGrid chooses the target by
        // reading visibility.
        ReinforcementContainer.TargetDataGrid = GetVisibleDataGrid();

        // Only the grids of the active mode are refreshed; in row mode both row grids are
        // refreshed, so whichever one IsSlabStrip later reveals is already current.
        if (mode == GroupingMode.None) ForceColumnRegeneration(BarsDataGrid);

        if (mode == GroupingMode.Rows)
        {
            ForceColumnRegeneration(RowsDataGrid);
            ForceColumnRegeneration(RowsDataGrid_Slab);
        }
    }

    /// <summary>
    /// A null ViewModel or DisplayByRow false gives the individual-bar view.
    /// </summary>
    private GroupingMode GetCurrentGroupingMode() =>
        ViewModel?.Display.DisplayByRow == true
            ? GroupingMode.Rows
            : GroupingMode.None;

    private static void ForceColumnRegeneration(DataGrid dataGrid)
    {
        // Setting ItemsSource to null and back to the same source makes the grid drop and re-read
        // its items. A grid with no source is skipped, since there is nothing to re-read.
        var source = dataGrid.ItemsSource;
        if (source is null) return;
        dataGrid.ItemsSource = null;
        dataGrid.ItemsSource = source;
    }

    private enum GroupingMode
    {
        /// <summary>
        /// None shows the individual-bar grid, and Rows shows the plain or slab row grid.
        /// </summary>
        None = 0,
        Rows = 1,
    }
}
