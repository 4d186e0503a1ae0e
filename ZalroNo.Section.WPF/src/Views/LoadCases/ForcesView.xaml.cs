using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.WPF.Controls.StatusPatterns;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Desktop.Markup;
using ZalroNo.UI;
using ZalroNo.UI.Behaviors;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZalroNo.Section.WPF.Views.LoadCases;

/// <summary>
/// Hosts the forces editors: the characteristic loads with their variable-load
/// factors, and the design forces, which merge user-keyed forces with the load
/// combinations in one grid.
/// </summary>
public partial class ForcesView : ReactiveUserControl<ForcesViewModel>
{
    public ForcesView()
    {
        InitializeComponent();
        // This must run after InitializeComponent, because it bases the name cell style on the
        // grid's CellStyle as it is at this point. Replacing the grid's CellStyle later does not
        // reach the name column.
        ApplyDesignForceNameCellStyle();
        NameAddButton(CharLoadsContainer, "Add characteristic load");
        NameAddButton(DesignForcesContainer, "Add design force");

        // Everything set up here is disposed on deactivation and built again on the next
        // activation.
        this.WhenActivated(disposables =>
        {
            // ReactiveUI does not set DataContext; the bindings declared in XAML
            // read it, so it mirrors the ViewModel.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext).DisposeWith(disposables);
            SetupUnifiedDesignForcesBindings(disposables);
            SetupCharacteristicLoadsBindings(disposables);
            SetupOutOfScopeColumnVisibility(disposables);
            SetupDesignForceColumnVisibility(disposables);
        });
    }

    /// <summary>
    /// Gives the container's Add button (automation id ending in AddButton) an
    /// accessible name once its template has been realized.
    /// </summary>
    private static void NameAddButton(FrameworkElement container, string name)
    {
        // The handler detaches only after at least one matching button was named. Until then the
        // whole visual tree is searched on every layout pass of the container.
        void NameWhenRealized(object? _, EventArgs __)
        {
            if (!Named(container, name)) return;

            container.LayoutUpdated -= NameWhenRealized;
        }

        container.LayoutUpdated += NameWhenRealized;
    }

    /// <summary>
    /// This is a depth-first walk of the entire subtree, the container included. It names every
    /// button whose automation id ends in AddButton (ordinal, case-sensitive), not just the first
    /// one.
    /// </summary>
    private static bool Named(DependencyObject container, string name)
    {
        var named = false;
        var pending = new Stack<DependencyObject>();
        pending.Push(container);
        while (pending.Count > 0)
        {
            var element = pending.Pop();
            if (element is ButtonBase button && AutomationProperties.GetAutomationId(button).EndsWith(
                    "AddButton", StringComparison.Ordinal))
            {
                AutomationProperties.SetName(button, name);
                named = true;
            }

            var children = VisualTreeHelper.GetChildrenCount(element);
            for (var index = 0; index < children; index++)
                pending.Push(VisualTreeHelper.GetChild(element, index));
        }

        return named;
    }

    private void ApplyDesignForceNameCellStyle()
    {
        // The name cell inherits the grid's cell looks and sets only what
        // differs, taking its foreground from the row.
        var nameCellStyle = new Style(typeof(DataGridCell), DesignForcesDataGrid.CellStyle);
        nameCellStyle.Setters.Add(new Setter(Panel.ZIndexProperty, 1));
        nameCellStyle.Setters.Add(new Setter(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch));
        nameCellStyle.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
        nameCellStyle.Setters.Add(new Setter(Control.ForegroundProperty, new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1)
        }));

        // A read-only row locks its name cell: no focus, no tab stop, no
        // editing chrome.
        var lockedNameCell = new DataTrigger { Binding = new Binding(nameof(IDesignForceRow.IsRowReadOnly)), Value = true };
        lockedNameCell.Setters.Add(new Setter(UIElement.FocusableProperty, false));
        lockedNameCell.Setters.Add(new Setter(KeyboardNavigation.IsTabStopProperty, false));
        lockedNameCell.Setters.Add(new Setter(Control.BackgroundProperty, Brushes.Transparent));
        lockedNameCell.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Transparent));
        lockedNameCell.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Arrow));

        nameCellStyle.Triggers.Add(lockedNameCell);

        DesignForceNameColumn.CellStyle = nameCellStyle;
    }

    // ── Design forces ──────────────────────────────────────────────────────

    /// <summary>
    /// Suppresses the click that would begin cell entry on a combination's
    /// name cells, on any cell of a switched-off row, and on the force cells
    /// of a row that carries no force values. Clicks on buttons inside a cell
    /// pass through.
    /// </summary>
    private void OnDesignForcesCellPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var element = e.OriginalSource as DependencyObject;
        if (element?.FindAncestor<DataGridCell>() is not { } cell ||
            cell.DataContext is not IDesignForceRow row)
            return;

        // A toolbar button's own click must not be swallowed.
        if (element.FindAncestor<ButtonBase>() is not null ||
            element.FindAncestor<TogglePopupButton>() is not null)
            return;

        // DisplayIndex follows the columns' current display order, not their order in XAML. So 0–1
        // mean Type and Name, and 2–7 mean N to T, only while that order holds. A collapsed column
        // keeps its display index, so hiding zero-only columns does not shift these ranges.
        var nameCell = row.Kind is not DesignForceRowKind.Entered && cell.Column.DisplayIndex is >= 0 and <= 1;
        var outOfScope = row.HasNoForceValues &&
            cell.Column.DisplayIndex is >= 2 and <= 7;
        // Marking the preview handled keeps the grid from selecting the cell or starting an edit
        // on it.
        if (row.IsSwitchedOff || nameCell || outOfScope)
            e.Handled = true;
    }

    /// <summary>
    /// Begins editing the N cell of a newly added design force once its row
    /// container exists, retrying at Loaded priority while it does not.
    /// </summary>
    private void BeginEntryOnNewDesignForce(LoadCombinationRowViewModel row, int attemptsLeft)
    {
        // Loaded priority runs after the pending layout pass, when the new row's container may
        // exist. The caller passes 5, so there are at most six tries. After the last one the edit
        // is not started.
        Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () =>
        {
            var grid = DesignForcesDataGrid;
            var rowRealized = grid.Items.Contains(row) && grid.ItemContainerGenerator.ContainerFromItem(row) != null;
            if (!rowRealized)
            {
                // While the row is in Items but has no container, scrolling to it lets
                // virtualization generate one for the next try. If the item has not reached Items
                // yet, it only waits.
                if (grid.Items.Contains(row)) grid.ScrollIntoView(row, DesignNColumn);
                if (attemptsLeft > 0) BeginEntryOnNewDesignForce(row, attemptsLeft - 1);

                return;
            }

            // The order matters. BeginEdit acts on CurrentCell, so the current cell is set first.
            // The grid takes focus before that so the editing TextBox receives the keystrokes.
            grid.ScrollIntoView(row, DesignNColumn);
            grid.Focus();
            grid.CurrentCell = new DataGridCellInfo(row, DesignNColumn);
            grid.BeginEdit();
        });
    }

    /// <summary>
    /// Binds the merged design-force grid: user-keyed forces and load
    /// combinations come as one list from the viewmodel. Selection, add and
    /// remove, duplication, entry focus, empty state, display toggles, headers
    /// and the duplicate banner are wired here.
    /// </summary>
    private void SetupUnifiedDesignForcesBindings(System.Reactive.Disposables.CompositeDisposable d)
    {
        this.OneWayBind(ViewModel, vm => vm.MergedDesignForces, v => v.DesignForcesDataGrid.ItemsSource)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.DesignForces.AddDesignForceCommand, v => v.DesignForcesContainer.AddCommand)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.DeleteSelectedRowsCommand, v => v.DesignForcesContainer.DeleteCommand)
            .DisposeWith(d);

        // Only deletable rows count towards the Remove button.
        ObservableEx.CombineLatest(
                this.WhenAnyValue(x => x.DesignForcesContainer.HasSelection),
                this.WhenAnyValue(x => x.DesignForcesContainer.SelectedItems))
            .Subscribe(tuple =>
            {
                // Visibility follows the deletable count, not HasSelection. A selection made only
                // of rows that cannot be deleted therefore hides the button and its separator.
                var deletable = ForcesViewModel.DeletableRows(tuple.Item2).Count;
                var visibility = (deletable > 0).ToVisibility();
                DesignForcesRemoveButton.Visibility = visibility;
                DesignForcesSep.Visibility = visibility;
                DesignForcesRemoveButton.Content = SelectionToolbarCopy.Remove(deletable);
            })
            .DisposeWith(d);
        DesignForcesRemoveButton.Events().Click.Subscribe(_ =>
        {
            var selected = DesignForcesContainer.SelectedItems;
            // The selection is copied, so the command gets a fixed list even if the selection
            // changes while it runs. A ReactiveCommand's Execute does nothing until it is
            // subscribed.
            if (selected.Count > 0)
                ViewModel.DeleteSelectedRowsCommand.Execute(new List<object>(selected)).Subscribe();
        }).DisposeWith(d);

        this.Bind(ViewModel, vm => vm.SelectedDesignForce, v => v.DesignForcesContainer.SelectedItem)
            .DisposeWith(d);

        // A newly added design force enters edit mode once its row is realized.
        this.WhenAnyObservable(x => x.ViewModel.DesignForces.AddedForEntry)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(row => BeginEntryOnNewDesignForce(row, 5))
            .DisposeWith(d);

        // Duplicate-row shortcut for the design forces grid.
        this.WhenAnyValue(x => x.ViewModel.DuplicateRowCommand)
            .Subscribe(cmd =>
                DataGridDuplicateRowBehavior.SetDuplicateCommand(DesignForcesDataGrid, cmd))
            .DisposeWith(d);

        // The grid shows while any manual or envelope combination or equation
        // row exists; otherwise the empty state takes its place.
        Observable.CombineLatest(
                this.WhenAnyValue(x => x.ViewModel.DesignForces.HasLoadCombinations),
                this.WhenAnyValue(x => x.ViewModel.Envelope.HasEnvelopeCombinations),
                this.WhenAnyValue(x => x.ViewModel.Envelope.EquationRows.Count),
                this.WhenAnyValue(x => x.ViewModel.Envelope.ShowNoEquationsSelected),
                (hasManual, hasEnvelope, equationRows, noEquations) =>
                    (hasAny: hasManual || hasEnvelope || equationRows > 0,
                     noEquations))
            .Subscribe(state =>
            {
                NoEquationsPrompt.Visibility = state.noEquations.ToVisibility();
                // The no-equations prompt is driven separately, so it can appear together with
                // either the grid or the empty state.
                DesignForcesEmptyState.Visibility = (!state.hasAny).ToVisibility();
                DesignForcesDataGrid.Visibility = state.hasAny ? Visibility.Visible : Visibility.Collapsed;
            })
            .DisposeWith(d);

        // Grid display toggles.
        this.Bind(ViewModel, vm => vm.HighlightMaxMin, v => v.HighlightMaxMinCheck.IsChecked)
            .DisposeWith(d);
        this.Bind(ViewModel, vm => vm.HideSwitchedOffEquations, v => v.HideSwitchedOffEquationsCheck.IsChecked)
            .DisposeWith(d);

        // The reveal button's label comes from the viewmodel.
        this.OneWayBind(ViewModel, vm => vm.SwitchedOffEquationsLabel, v => v.SwitchedOffEquationsRevealButton.Content)
            .DisposeWith(d);
        this.BindCommand(ViewModel, vm => vm.ToggleRevealSwitchedOffEquationsCommand, v => v.SwitchedOffEquationsRevealButton)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.ShowSwitchedOffEquationsAffordance, v => v.SwitchedOffEquationsRevealButton.Visibility,
                shown => shown.ToVisibility())
            .DisposeWith(d);

        // Receipt and toggle for the design columns that hold only zeros.
        this.OneWayBind(ViewModel, vm => vm.HasZeroOnlyColumns, v => v.ZeroOnlyColumnsReceipt.Visibility,
                shown => shown.ToVisibility())
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.ZeroOnlyColumnsStateLabel, v => v.ZeroOnlyColumnsStateText.Text)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.ZeroOnlyColumnsToggleLabel, v => v.ZeroOnlyColumnsToggleText.Text)
            .DisposeWith(d);
        this.BindCommand(ViewModel, vm => vm.ToggleZeroOnlyColumnsCommand, v => v.ZeroOnlyColumnsToggleLink)
            .DisposeWith(d);

        // This sets the labels once on activation, because LabelsChanged reports only later
        // changes.
        UpdateDesignForceHeaders();
        UpdateSignConvention();

        AxisLabels.LabelsChanged
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ =>
            {
                UpdateDesignForceHeaders();
                UpdateSignConvention();
            })
            .DisposeWith(d);

        // The banner receives its message only while it is flagged as shown; otherwise it receives
        // null.
        this.WhenAnyValue(x => x.ViewModel.ShowDuplicateDesignForcesBanner,
                x => x.ViewModel.DuplicateDesignForcesMessage,
                (shown, message) => shown ? message : null)
            .BindTo(this, v => v.DuplicateDesignForcesBanner.Message)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.ConsolidateDuplicateDesignForcesCommand,
                v => v.DuplicateDesignForcesBanner.ActionCommand)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.DismissDuplicateDesignForcesBannerCommand,
                v => v.DuplicateDesignForcesBanner.CloseCommand)
            .DisposeWith(d);
    }
}

public partial class ForcesView
{
    /// <summary>
    /// Footer caption: the sign convention, naming each axis by the current
    /// axis labels.
    /// </summary>
    private void UpdateSignConvention()
    {
        InlineMath.SetText(SignConventionText, SignConventionCopy.Caption(
            AxisLabels.MomentH_Math, AxisLabels.MomentV_Math,
            AxisLabels.ShearH_Math, AxisLabels.ShearV_Math));
    }

    private void UpdateDesignForceHeaders()
    {
        // The Mx and Vx columns take the horizontal labels, and My and Vy the vertical ones. In
        // the grid, Vy sits before Vx.
        DesignMxColumn.Header = AxisLabels.MomentH_LaTeX_kNm;
        DesignMyColumn.Header = AxisLabels.MomentV_LaTeX_kNm;
        DesignVxColumn.Header = AxisLabels.ShearH_LaTeX_kN;
        DesignVyColumn.Header = AxisLabels.ShearV_LaTeX_kN;
    }

    // ── Characteristic loads ───────────────────────────────────────────────

    private void SetupCharacteristicLoadsBindings(CompositeDisposable d)
    {
        // This reads ViewModel at activation, so it must already be set then. The Remove click
        // below keeps calling this captured instance even if CharacteristicLoads is later
        // replaced, while the bindings follow the new one.
        var cl = ViewModel.CharacteristicLoads;

        this.Bind(ViewModel, vm => vm.CharacteristicLoads.SelectedBasicLoad,
                v => v.CharLoadsContainer.SelectedItem)
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.AddBasicLoadCommand,
                v => v.CharLoadsContainer.AddCommand)
            .DisposeWith(d);

        ObservableEx.CombineLatest(
                this.WhenAnyValue(x => x.CharLoadsContainer.HasSelection),
                this.WhenAnyValue(x => x.CharLoadsContainer.SelectedItems))
            .Subscribe(tuple =>
            {
                var (hasSelection, selected) = tuple;
                // Unlike the design forces, this follows HasSelection and counts every selected
                // row. For example, 3 selected rows give the Remove label for 3.
                CharLoadsRemoveButton.Visibility = hasSelection.ToVisibility();
                CharLoadsToolbarSep.Visibility = hasSelection.ToVisibility();
                CharLoadsRemoveButton.Content = SelectionToolbarCopy.Remove(selected.Count);
            })
            .DisposeWith(d);

        CharLoadsRemoveButton.Events().Click.Subscribe(_ =>
        {
            var selected = CharLoadsContainer.SelectedItems;
            if (selected.Count > 0)
                cl.DeleteSelectedBasicLoadsCommand.Execute(new List<object>(selected)).Subscribe();
        }).DisposeWith(d);

        // Duplicate-row shortcut for the characteristic loads grid.
        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.DuplicateBasicLoadCommand)
            .Subscribe(cmd =>
                DataGridDuplicateRowBehavior.SetDuplicateCommand(CharLoadsDataGrid, cmd))
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.BasicLoads,
                v => v.CharLoadsDataGrid.ItemsSource)
            .DisposeWith(d);

        // Empty state while there are no characteristic loads.
        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.BasicLoads.Count)
            .Subscribe(count =>
            {
                CharLoadsEmptyState.Visibility = (count == 0).ToVisibility();
                CharLoadsDataGrid.Visibility = (count > 0).ToVisibility();
            })
            .DisposeWith(d);

        // Receipt and toggle for the load columns that hold only zeros.
        this.OneWayBind(ViewModel, vm => vm.HasLoadZeroOnlyColumns,
                v => v.LoadZeroOnlyColumnsReceipt.Visibility, shown => shown.ToVisibility())
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.LoadZeroOnlyColumnsStateLabel,
                v => v.LoadZeroOnlyColumnsStateText.Text)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.LoadZeroOnlyColumnsToggleLabel,
                v => v.LoadZeroOnlyColumnsToggleText.Text)
            .DisposeWith(d);
        this.BindCommand(ViewModel, vm => vm.ToggleLoadZeroOnlyColumnsCommand,
                v => v.LoadZeroOnlyColumnsToggleLink)
            .DisposeWith(d);

        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.ShowDuplicateLoadsBanner,
                x => x.ViewModel.CharacteristicLoads.DuplicateLoadsMessage,
                (shown, message) => shown ? message : null)
            .BindTo(this, v => v.CharLoadsDuplicateBanner.Message)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.ConsolidateDuplicateLoadsCommand,
                v => v.CharLoadsDuplicateBanner.ActionCommand)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.DismissDuplicateLoadsBannerCommand,
                v => v.CharLoadsDuplicateBanner.CloseCommand)
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.VariableLoads,
                v => v.CharLoadsVariableDataGrid.ItemsSource)
            .DisposeWith(d);

        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.PsiOverrideReceiptLabel,
                v => v.PsiOverrideReceiptText.Text)
            .DisposeWith(d);
        this.OneWayBind(ViewModel, vm => vm.CharacteristicLoads.PsiOverrideCount,
                v => v.PsiOverrideReceipt.Visibility, count => (count > 0).ToVisibility())
            .DisposeWith(d);
        this.BindCommand(ViewModel, vm => vm.CharacteristicLoads.RevertAllPsiOverridesCommand,
                v => v.PsiOverrideResetAllLink)
            .DisposeWith(d);

        // The variable-load section shows only while there are variable loads.
        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.HasAnyVariableLoads)
            .Select(has => has.ToVisibility())
            .BindTo(this, v => v.CharLoadsVariableSection.Visibility)
            .DisposeWith(d);

        // The condition column shows only while the catalogue is topped.
        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.IsTopped)
            .Subscribe(topped => CharLoadsConditionColumn.Visibility = topped.ToVisibility())
            .DisposeWith(d);

        // A count of 3 shows as "(3)".
        this.WhenAnyValue(x => x.ViewModel.CharacteristicLoads.VariableLoads.Count)
            .Select(count => $"({count})")
            .BindTo(this, v => v.CharLoadsVariableCount.Text)
            .DisposeWith(d);

        UpdateCharLoadsHeaders();
        AxisLabels.LabelsChanged
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => UpdateCharLoadsHeaders())
            .DisposeWith(d);

        SetupSafetyClass(d);
    }

    /// <summary>
    /// Binds the chosen safety class, the visibility of its bar and the
    /// displayed factor.
    /// </summary>
    private void SetupSafetyClass(CompositeDisposable d)
    {
        this.Bind(ViewModel, vm => vm.Envelope.SelectedSafetyClassCode,
                v => v.SafetyClassSegmented.SelectedValue)
            .DisposeWith(d);

        this.WhenAnyValue(x => x.ViewModel.Envelope.ShowSafetyClass)
            .Subscribe(show => SafetyClassBar.Visibility = show.ToVisibility())
            .DisposeWith(d);

        // F2 with the current culture: a factor of 1.1 shows as "= 1.10", with the culture's
        // decimal separator.
        this.WhenAnyValue(x => x.ViewModel.Envelope.CurrentSafetyClassFactor)
            .Subscribe(factor => SafetyClassFactorText.Text = $"= {factor:F2}")
            .DisposeWith(d);
    }

    private void UpdateCharLoadsHeaders()
    {
        CharLoadsMxColumn.Header = AxisLabels.MomentH_LaTeX_kNm;
        CharLoadsMyColumn.Header = AxisLabels.MomentV_LaTeX_kNm;
        CharLoadsVxColumn.Header = AxisLabels.ShearH_LaTeX_kN;
        CharLoadsVyColumn.Header = AxisLabels.ShearV_LaTeX_kN;
    }
}

// ── Out-of-scope load column visibility ─────────────────────────────────────
// A load column is hidden when it holds only zeros (unless zero-only columns
// are shown) or when the section's actions make it not applicable.
public partial class ForcesView
{
    private void SetupOutOfScopeColumnVisibility(System.Reactive.Disposables.CompositeDisposable d)
    {
        this.WhenAnyValue(
                x => x.ViewModel.CarriesOnlyOneWayActions,
                x => x.ViewModel.OmitsTorque,
                x => x.ViewModel.LoadZeroOnlyColumns,
                x => x.ViewModel.ShowLoadZeroOnlyColumns)
            .Subscribe(state =>
            {
                // The deconstruction is positional. moments holds CarriesOnlyOneWayActions,
                // twistButNoShear holds OmitsTorque, selection holds the per-column zero-only
                // flags and zeroOnlyShown holds the toggle. Reordering the WhenAnyValue arguments
                // changes which flag lands in which name.
                var (moments, twistButNoShear, selection, zeroOnlyShown) = state;

                // A column shows when zero-only columns are shown or it holds a non-zero value.
                // For example, with selection.N true and zeroOnlyShown false, N is hidden.
                CharLoadsNColumn.Visibility = (zeroOnlyShown || !selection.N).ToVisibility();
                CharLoadsMxColumn.Visibility = (zeroOnlyShown || !selection.Mx).ToVisibility();
                CharLoadsVyColumn.Visibility = (zeroOnlyShown || !selection.Vy).ToVisibility();

                // My and Vx never apply to one-way actions; they are omitted
                // rather than shown as blank cells.
                CharLoadsMyColumn.Visibility = (!moments && (zeroOnlyShown || !selection.My)).ToVisibility();
                // Applicability wins over the toggle: with one-way actions, My and Vx stay hidden
                // even while zero-only columns are shown.
                CharLoadsVxColumn.Visibility = (!moments && (zeroOnlyShown || !selection.Vx)).ToVisibility();
                // Torque is omitted when the section omits it.
                CharLoadsTColumn.Visibility = (!twistButNoShear && (zeroOnlyShown || !selection.T)).ToVisibility();
            })
            .DisposeWith(d);
    }
}

// ── Design-force column visibility ──────────────────────────────────────────
// Mirror of the load columns above for the design-force grid. Its headers are
// set in SetupUnifiedDesignForcesBindings.
public partial class ForcesView
{
    private void SetupDesignForceColumnVisibility(System.Reactive.Disposables.CompositeDisposable d)
    {
        this.WhenAnyValue(
                x => x.ViewModel.CarriesOnlyOneWayActions,
                x => x.ViewModel.OmitsTorque,
                x => x.ViewModel.ZeroOnlyColumns,
                x => x.ViewModel.ShowZeroOnlyColumns)
            .Subscribe(state =>
            {
                // Same positional mapping as the load columns, but this grid reads its own
                // ZeroOnlyColumns flags and its own ShowZeroOnlyColumns toggle. The two grids are
                // toggled independently.
                var (moments, twistButNoShear, selection, zeroOnlyShown) = state;

                // N, Mx and Vy depend only on zero-only state. My, Vx and T also depend on whether
                // they apply to the section.
                var nVisible = zeroOnlyShown || !selection.N;
                var mxVisible = zeroOnlyShown || !selection.Mx;
                // My and Vx never apply to one-way actions; they are omitted
                // rather than shown as blank cells.
                var myVisible = !moments && (zeroOnlyShown || !selection.My);
                var vyVisible = zeroOnlyShown || !selection.Vy;
                var vxVisible = !moments && (zeroOnlyShown || !selection.Vx);
                // Torque is omitted when the section omits it.
                var tVisible = !twistButNoShear && (zeroOnlyShown || !selection.T);

                DesignNColumn.Visibility = nVisible.ToVisibility();
                DesignMxColumn.Visibility = mxVisible.ToVisibility();
                DesignMyColumn.Visibility = myVisible.ToVisibility();
                DesignVyColumn.Visibility = vyVisible.ToVisibility();
                DesignVxColumn.Visibility = vxVisible.ToVisibility();
                DesignTColumn.Visibility = tVisible.ToVisibility();
            })
            .DisposeWith(d);
    }
}
