using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ZalroNo.Section.Core.Extensions;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.Behaviors;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.PrecastElement;

public partial class PrecastElementView : ReactiveUserControl<PrecastElementWindowViewModel>
{
    /// <summary>
    /// A host that shows the picker <em>inline</em> sets this, and the picker never becomes its
    /// own window. Unset (the default), <see cref="PrecastElementView"/> opens the modal picker
    /// window.
    /// </summary>
    public bool HostsPickerInline { get; init; }

    public PrecastElementView()
    {
        InitializeComponent();

        // Setting Handled cancels the context menu, so only a member tab offers one and the
        // overview never does.
        MemberTabs.ContextMenuOpening += (_, e) =>
            e.Handled = ViewModel?.SelectedTab is not MemberTabViewModel;
        // Registered on the view itself so a pick bubbling up from any member's elevation reaches
        // this one handler, whichever tab raised it.
        AddHandler(MemberElevationView.LoadPickedEvent,
            new EventHandler<LoadPickedEventArgs>(OnLoadPicked));

        this.WhenActivated(d =>
        {
            // XAML bindings read DataContext, so it follows the view model and a swapped view
            // model rebinds the whole view.
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, v => v.DataContext)
                .DisposeWith(d);

            // The undo and redo tooltips follow the store's edit timeline.
            this.WhenAnyValue(x => x.ViewModel)
                .WhereNotNull()
                .Select(vm => vm.Store.Timeline)
                .Switch()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .SubscribeResilient(timeline =>
                {
                    UndoButton.ToolTip = EditHistoryProjection.UndoToolTip(timeline);
                    RedoButton.ToolTip = EditHistoryProjection.RedoToolTip(timeline);
                }).DisposeWith(d);

            // HostsPickerInline is read on each emission. The window opens only when IsWindowOpen
            // becomes true, and because ShowDialog blocks, this callback returns only after the
            // picker closes.
            this.WhenAnyValue(x => x.ViewModel.BuiltPicker.IsWindowOpen)
                .Where(isOpen => isOpen && !HostsPickerInline)
                .SubscribeResilient(_ => OpenPickerWindow())
                .DisposeWith(d);

            this.WhenAnyValue(x => x.ViewModel.Import.IsOpen)
                .Where(isOpen => isOpen)
                .SubscribeResilient(_ => OpenImportWindow())
                .DisposeWith(d);
        });
    }

    private void OnTabPicked(object sender, RoutedEventArgs e)
    {
        if (ViewModel is { } vm && sender is FrameworkElement { DataContext: PrecastTabViewModel tab })
            vm.SelectedTab = tab;
    }

    /// <summary>
    /// The spine's vertical margin is what a figure's maximum height is <em>measured against</em>,
    /// so the margin has to be knowable without the figure — which is why the note's
    /// reservation lives on the spine and not on the figure, the thing being sized and which the
    /// WPF measure pass therefore visits <em>after</em> the sizing.
    /// </summary>
    private void OnStageSpineLoaded(object sender, RoutedEventArgs e)
    {
        var spine = (FrameworkElement)sender;
        // LayoutUpdated fires after every layout pass anywhere in the tree, so the margin is
        // rechecked whenever a note moves. It is detached on unload so a later load attaches it
        // only once.
        EventHandler room = (_, _) => MakeRoomForTheCoverNote(spine);
        spine.LayoutUpdated += room;

        void OnUnloaded(object? unloaded, RoutedEventArgs args)
        {
            spine.LayoutUpdated -= room;
            spine.Unloaded -= OnUnloaded;
        }
        spine.Unloaded += OnUnloaded;
    }

    private static void MakeRoomForTheCoverNote(FrameworkElement spine)
    {
        // The notes are found among the spine's siblings, so a spine outside a Panel gets no room.
        if (spine.Parent is not Panel panel || !spine.IsVisible) return;

        var bottom = 0.0;
        foreach (var note in panel.Children.OfType<NoteCallout>())
        {
            if (note is not { IsOpen: true }) continue;

            var target = note.Target;
            if (target is null || !target.IsVisible) continue;

            var banner = note.Banner;
            if (banner is null || !banner.IsVisible || !target.IsDescendantOf(panel)) continue;

            // The banner's slot bottom plus RoomBelowTheNote is read as a y in the target's
            // coordinates and then carried into the panel's.
            var anchored = target.TranslatePoint(
                new Point(0, LayoutInformation.GetLayoutSlot(note.Banner).Bottom + RoomBelowTheNote),
                panel);
            bottom = Math.Max(bottom, anchored.Y);
        }

        // The gap is taken from the spine's *arranged* top rather than from the margin, which
        // may not have been applied yet when this runs.
        var arrangedTop = spine.TranslatePoint(new Point(), panel).Y - spine.Margin.Top;
        // Never negative. A note ending at 120 above a spine arranged at 90 needs 30, and a note
        // ending above the spine needs 0.
        var clearance = Math.Max(0, bottom - arrangedTop);
        // Setting Margin starts another layout pass and so another LayoutUpdated. The half-pixel
        // tolerance stops that pass from resetting the same margin without end.
        if (Math.Abs(clearance - spine.Margin.Top) <= 0.5) return;

        // Only the top is kept; any left, right or bottom margin is replaced by zero.
        spine.Margin = new Thickness(0, clearance, 0, 0);
    }

    /// <summary>
    /// Caught for the whole tab: an entered load opens in the stage grid, and a weight load
    /// reveals the row it stands for.
    /// </summary>
    private void OnLoadPicked(object sender, LoadPickedEventArgs e)
    {
        // The nearest MemberDrawingView above the source names the tab. A pick from outside a
        // member drawing stays unhandled and keeps bubbling.
        var tab = ElementTree.SelfAndAncestors(e.OriginalSource as DependencyObject)
            .OfType<MemberDrawingView>().FirstOrDefault()?.DataContext as MemberTabViewModel;
        if (tab is null) return;

        e.Handled = true;
        Action reveal = e.Edits switch
        {
            ElevationLoadSource.Entered entered => () => tab.Grid.OpenLoad(entered.Id),
            ElevationLoadSource.SelfWeight => () => RevealRow(tab, grid => grid.SelfWeightRow),
            ElevationLoadSource.JointGrout => () => RevealRow(tab, grid => grid.JointGroutRow),
            ElevationLoadSource.Topping => () => RevealRow(tab, grid => grid.ToppingWeightRow),
        };
        reveal();
    }

    /// <summary>
    /// Opens the list and brings a row into view once the layout has made it real — a block
    /// that has never been shown has no height to centre on.
    /// </summary>
    private void RevealRow(MemberTabViewModel tab, Func<StageGridView, FrameworkElement> row)
    {
        tab.ShowsStageInputs = true;
        // ContextIdle runs after the layout that ShowsStageInputs starts, so the grid and its rows
        // have been measured by then.
        Dispatcher.InvokeAsync(() =>
        {
            // Pages of other tabs can stay in the tree, so only a visible grid bound to this tab's
            // Grid is used.
            var grid = Helpers.ElementTree.Descendants(this).OfType<StageGridView>()
                .FirstOrDefault(grid => grid.IsVisible && ReferenceEquals(grid.DataContext, tab.Grid));
            grid?.Reveal(row(grid));
        }, System.Windows.Threading.DispatcherPriority.ContextIdle);
    }

    /// <summary>
    /// The awaited- and missing-input links are handled by <c>AwaitedInputLink</c>.
    /// </summary>
    private void OnAwaitedInputClick(object sender, RoutedEventArgs e) =>
        AwaitedInputLink.OnAwaitedInputClick(sender, e);

    private void OnMissingInputClick(object sender, RoutedEventArgs e) =>
        AwaitedInputLink.OnMissingInputClick(sender, e);

    /// <summary>
    /// The flag follows whether the keyboard is within the stage inputs card.
    /// </summary>
    private void OnInputsCardFocusChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (((FrameworkElement)sender).DataContext is MemberTabViewModel tab)
            tab.EditsInputsCard = (bool)e.NewValue;
    }

    /// <summary>
    /// The result meta's "as placed" nudge — go to the Overview and bring the strand cover
    /// and spacing choice into view with the keyboard on it.
    /// </summary>
    private void OnCoverAsPlacedClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel is not { } vm) return;
        vm.SelectedTab = vm.Overview;
        // Loaded priority lets the Overview page build after the tab switch, before the choice is
        // looked up. If it isn't found, nothing happens.
        Dispatcher.InvokeAsync(() =>
        {
            var figureChoice = ElementTree.Descendants(this).OfType<SegmentedRadioGroup>()
                .FirstOrDefault(choice => AutomationProperties.GetAutomationId(choice) == "StrandCoverAndSpacingChoice");
            if (figureChoice is null) return;
            figureChoice.BringIntoView();
            figureChoice.Focus();
        }, System.Windows.Threading.DispatcherPriority.Loaded);
    }

    private void OnHumiditySourceInitialized(object sender, EventArgs e) =>
        SegmentedChoiceBinding.BindOptions<MemberTabViewModel, HumiditySourceOption>(
            (SegmentedRadioGroup)sender,
            vm => vm.WhenAnyValue(x => x.HumiditySources),
            choice => choice.Label,
            vm => vm.ChooseHumiditySourceCommand);

    private void OnHumiditySourceClick(object sender, RoutedEventArgs e)
    {
        // Only an own-value option whose label matches the clicked button's Tag goes on; any other
        // click is ignored.
        if (e.OriginalSource is not RadioButton { Tag: string humidity }
            || ViewModel?.SelectedTab is not MemberTabViewModel tab
            || tab.HumiditySources.FirstOrDefault(option => option.IsOwn && option.Label == humidity)
                is not { } chosen) return;

        // A ReactiveCommand runs only when its Execute observable is subscribed. It is chosen only
        // while the inputs are closed.
        if (!tab.ShowsStageInputs) tab.ChooseHumiditySourceCommand.Execute(chosen).Subscribe();
        // The own humidity is typed into the 28-day stage's cell.
        TypeOwnHumidity(tab.Grid.HumidityIn(Member.Stage.Erection), attempts: OwnHumidityAttempts);
    }

    /// <summary>
    /// Focus lags the row's expansion, so each attempt waits for the next layout pass.
    /// </summary>
    private void TypeOwnHumidity(StageHumidityCellViewModel cell, int attempts) =>
        Dispatcher.InvokeAsync(() =>
        {
            if (HumidityFieldOf(this, cell) is { } field)
            {
                Keyboard.Focus(field);
                field.SelectAll();
                return;
            }

            // With attempts: 4 there are at most four ContextIdle passes; after that the field is
            // left unfocused.
            if (attempts > 1) TypeOwnHumidity(cell, attempts - 1);
        }, System.Windows.Threading.DispatcherPriority.ContextIdle);

    private static NumberField? HumidityFieldOf(System.Windows.DependencyObject node, StageHumidityCellViewModel cell)
    {
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
        {
            var child = VisualTreeHelper.GetChild(node, i);
            // Hidden subtrees are skipped entirely, so a field under a collapsed row is never
            // focused.
            if (child is UIElement { IsVisible: false }) continue;
            if (child is NumberField { Name: "HumidityField" } field && ReferenceEquals(field.DataContext, cell)) return field;
            if (HumidityFieldOf(child, cell) is { } found) return found;
        }
        return null;
    }

    /// <summary>
    /// Pins the inspector column's width once the member body loads, and again whenever the
    /// section panel opens or closes.
    /// </summary>
    private void OnMemberBodyLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not Grid body) return;
        RefreshInspectorWidth(body);
        if (body.DataContext is not MemberTabViewModel tab) return;
        // WhenAnyValue also emits the current value, so the width is refreshed again right away.
        // The subscription ends on unload.
        var refresh = tab.Panel.WhenAnyValue(x => x.IsOpen)
            .SubscribeResilient(_ => RefreshInspectorWidth(body));

        void OnUnloaded(object? unloaded, RoutedEventArgs args)
        {
            refresh.Dispose();
            body.Unloaded -= OnUnloaded;
        }
        body.Unloaded += OnUnloaded;
    }

    private void RefreshInspectorWidth(Grid body)
    {
        // Column 2 is the inspector; a body with fewer than three columns is left as it is.
        if (body.ColumnDefinitions.Count < 3) return;
        var inspector = body.ColumnDefinitions[2];
        // A hidden inspector whose column isn't pinned has nothing to size.
        if ((body.Children.OfType<FrameworkElement>().FirstOrDefault(child => child.Name == "Inspector") is not { Visibility: Visibility.Visible })
            && !inspector.Width.IsAbsolute) return;

        // The inspector's share and ceiling read off the *real* area (the body's parent spans
        // it), not the body, whose own box reflows with its inspector column.
        var area = body.Parent as FrameworkElement ?? body;
        if (area.ActualWidth <= 0)
        {
            // Not measured yet — try again once layout has run.
            body.Dispatcher.InvokeAsync(() => RefreshInspectorWidth(body), System.Windows.Threading.DispatcherPriority.Loaded);
            return;
        }

        // MinWidth 320 holds even when a later re-pin asks for less.
        inspector.MinWidth = InspectorWidthAtLeast;
        inspector.Width = new GridLength(InspectorWidthIn(area));
    }

    private void OnInspectorShown(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not FrameworkElement { Parent: Grid body }
            || body.ColumnDefinitions.Count < 3) return;
        var inspector = body.ColumnDefinitions[2];
        if (e.NewValue is true) RefreshInspectorWidth(body);
        else
        {
            // Unpinning lets the hidden inspector's column shrink to its content.
            inspector.MinWidth = 0;
            inspector.Width = GridLength.Auto;
        }
    }

    /// <summary>
    /// Caps the stage inputs at a share of the member area's height and, when the width
    /// changes, re-pins an inspector column that has a fixed width.
    /// </summary>
    private void OnMemberAreaSized(object sender, SizeChangedEventArgs e)
    {
        if (sender is not Panel { Children: var areaChildren })
            return;

        var stageInputs = areaChildren.OfType<Border>().FirstOrDefault(border => border.Name == "StageInputs");
        // The stage inputs take at most half the area's height: 900 tall allows 450.
        if (stageInputs is not null) stageInputs.MaxHeight = ((FrameworkElement)sender).ActualHeight * StageInputsShareOfMember;

        if (!e.WidthChanged) return;
        if (areaChildren.OfType<Grid>().FirstOrDefault(grid => grid.Name == "MemberBody") is not { ColumnDefinitions.Count: >= 3 } body)
            return;
        // Only a pinned column is re-pinned; an Auto column, which is a hidden inspector, is left
        // alone.
        if (body.ColumnDefinitions[2] is { Width.IsAbsolute: true } inspector)
            inspector.Width = new GridLength(InspectorWidthIn((FrameworkElement)sender));
    }

    /// <summary>
    /// Remembered per <em>drag</em>, not per window: the hand's width survives a member
    /// switch, because it is captured here rather than from a field seeded at load or
    /// cleared on switch.
    /// </summary>
    private void OnInspectorDragged(object sender, DragCompletedEventArgs e)
    {
        if (sender is FrameworkElement { Parent: Grid body }
            && body.ColumnDefinitions.Count >= 3
            && body.ColumnDefinitions[2].Width is { IsAbsolute: true } width)
            _inspectorWidthDragged = Math.Max(width.Value, InspectorWidthAtLeast);
    }

    /// <summary>
    /// How much of a member area the side panel can take: a dragged width, capped by what the
    /// area can spare; with the section panel open, tiered by whether member column and panel
    /// share the row; otherwise a share of the member area.
    /// </summary>
    private double InspectorWidthIn(FrameworkElement area)
    {
        if (_inspectorWidthDragged is { } dragged)
            return Math.Min(dragged, area.ActualWidth > 0
                ? Math.Max(InspectorWidthAtLeast, area.ActualWidth - 400 - 2)
                : dragged);

        if (area.DataContext is MemberTabViewModel { Panel: { IsOpen: true } })
        {
            if (area.ActualWidth >= AreaWidthForSideBySide)
                return Math.Clamp(Math.Floor(area.ActualWidth * InspectorSideBySideShare), 738, InspectorSideBySideMax);
            // Below 1532, a 1200 area gives floor(426) = 426, raised to 480.
            return Math.Clamp(Math.Floor(area.ActualWidth * InspectorStackedShare), InspectorWidthAtStart, InspectorStackedMax);
        }
        // With the panel closed, a 2000 area gives 600, capped at 572.
        return Math.Clamp(area.ActualWidth * InspectorShareOfMember, InspectorWidthAtStart, InspectorWidthWithWholeNames);
    }

    private void OnSectionPanelShown(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (sender is not FrameworkElement panel) return;

        if (ElementTree.SelfAndAncestors(panel).OfType<Grid>().FirstOrDefault(grid => grid.Name == "MemberBody") is { } body)
            RefreshInspectorWidth(body);

        if (e.NewValue is bool open && open)
            panel.Dispatcher.InvokeAsync(() => panel.BringIntoView(),
                System.Windows.Threading.DispatcherPriority.Loaded);
    }

    /// <summary>
    /// Every member page opens focused: a TabControl's Tab only travels when an element
    /// *of* its tab holds keyboard focus, and an opened member starts with the keyboard
    /// nowhere. Focus the page itself, never a field inside it.
    /// </summary>
    private void OnMemberPageLoaded(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement page) return;
        if (page.IsVisible)
        {
            FocusPage(page);
            return;
        }

        // Hidden at load — a page under an inactive tab stays in the tree, and focusing it
        // while not visible would steer the keyboard somewhere it can't be seen.
        void OnShown(object? _, DependencyPropertyChangedEventArgs shown)
        {
            if (shown.NewValue is not true) return;
            // Detached after the first show, so a page takes focus once and later tab switches
            // leave focus alone.
            page.IsVisibleChanged -= OnShown;
            FocusPage(page);
        }
        page.IsVisibleChanged += OnShown;
    }

    private static void FocusPage(FrameworkElement page)
    {
        // A text field or grid cell holding the keyboard is the user's own working context,
        // and ours to leave in place.
        if (Keyboard.FocusedElement is not TextBoxBase)
            page.Focus();
    }

    /// <summary>
    /// The overview's delete-row key: removes the row's member, then parks the keyboard on
    /// the neighbouring row.
    /// </summary>
    private void OnOverviewRowKeyDown(object sender, KeyEventArgs e)
    {
        if (!e.Handled
            && sender is FrameworkElement { DataContext: MemberTabViewModel tab } element
            && ViewModel is { } vm
            && e.Key == Key.Delete
            && Keyboard.Modifiers == ModifierKeys.None
            && vm.RemoveListedMemberCommand is { } remove)
        {
            e.Handled = true;
            // Delete is marked handled even when the remove is refused, so the key goes no
            // further.
            if (!((ICommand)remove).CanExecute(tab)) return;

            // The row below takes the focus; the last row hands it upwards.
            var members = vm.Overview.Members;
            var position = members.IndexOf(tab);
            // Members A, B, C: deleting B moves focus to C, and deleting C moves it to B.
            var focused = position < members.Length - 1 ? members[position + 1] : members[position - 1];
            // Resolved before the remove, while the row's container still exists.
            var rows = ItemsControl.ItemsControlFromItemContainer(ElementTree.ParentOf(element));
            // The remove is in the view model, so the row's container may already be gone here;
            // the list control was resolved before it.
            remove.Execute(tab);
            // Once the list has settled, the neighbouring row takes the keyboard.
            Dispatcher.InvokeAsync(() =>
            {
                // The row's first visual child is the element that takes the keyboard.
                if (rows?.ItemContainerGenerator.ContainerFromItem(focused) is { } container
                    && VisualTreeHelper.GetChildrenCount(container) > 0
                    && VisualTreeHelper.GetChild(container, 0) is IInputElement row)
                    Keyboard.Focus(row);
            }, System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }

    /// <summary>
    /// Escape closes the member's open header menu, else escapes the member's current state;
    /// with no text field focused and no modifier held, 1–5 (top row or keypad) draw that
    /// stage, G the governing stage, and Left/Right the previous/next section (skipped while
    /// a button holds the keyboard).
    /// </summary>
    private void OnMemberKeyDown(object sender, KeyEventArgs e)
    {
        if (!e.Handled && sender is FrameworkElement { DataContext: MemberTabViewModel tab })
        {
            if (e.Key == Key.Escape)
            {
                if (CloseHeaderMenu((FrameworkElement)sender) || tab.Escape())
                    e.Handled = true;
                return;
            }

            // While a text field is focused or a modifier is held, digits, G and arrows pass
            // through untouched.
            if (Keyboard.FocusedElement is TextBoxBase || Keyboard.Modifiers != ModifierKeys.None) return;
            switch (e.Key)
            {
                case >= Key.D1 and <= Key.D5:
                    // Stages are zero-based: 1 draws stage 0, and 5 draws stage 4.
                    tab.DrawStage(e.Key - Key.D1);
                    break;
                case >= Key.NumPad1 and <= Key.NumPad5:
                    tab.DrawStage(e.Key - Key.NumPad1);
                    break;
                case Key.G:
                    tab.ShowGoverningCommand.Execute().SubscribeResilient(_ => { });
                    break;
                case Key.Left:
                    // Returning without Handled leaves arrow navigation to the focused button.
                    if (e.OriginalSource is ButtonBase) return;
                    tab.PreviousSectionCommand.Execute().SubscribeResilient(_ => { });
                    break;
                case Key.Right:
                    if (e.OriginalSource is ButtonBase) return;
                    tab.NextSectionCommand.Execute().SubscribeResilient(_ => { });
                    break;
                default:
                    return;
            }
            e.Handled = true;
        }
    }

    /// <summary>
    /// Walks the member's chip menus for the open one.
    /// </summary>
    /// <returns>Whether one was open.</returns>
    private static bool CloseHeaderMenu(FrameworkElement member)
    {
        // Fields are tried in HeaderMenuFields order, and only the first open menu closes, so each
        // Escape closes one.
        foreach (var field in HeaderMenuFields)
            if (member.FindName(field) is ToggleButton { IsChecked: true } chip)
            {
                chip.IsChecked = false;
                return true;
            }
        return false;
    }

    public static readonly object RefusedChip = new();

    private static readonly string[] HeaderMenuFields = ["MemberMenuButton", "LengthToken", "ConcreteField", "ReleaseField", "FireField", "FreeEdgesField", "ExposureField", "HumidityField"];

    private const double RoomBelowTheNote = 8;
    private const int OwnHumidityAttempts = 4;

    /// <summary>
    /// The width the user dragged the inspector to; while set, it takes the place of the
    /// tiered widths below.
    /// </summary>
    private double? _inspectorWidthDragged;
    private const double InspectorWidthAtStart = 480;
    private const double InspectorWidthWithWholeNames = 572;
    private const double InspectorWidthAtLeast = 320;
    private const double InspectorShareOfMember = 0.30;
    private const double MemberWidthBesideSideBySide = 800;
    private const double InspectorSideBySideShare = 0.475;
    private const double InspectorSideBySideMax = 920;
    private const double InspectorStackedShare = 0.355;
    private const double InspectorStackedMax = 540;
    private const double AreaWidthForSideBySide = 1532;
    private const double StageInputsShareOfMember = 0.50;

    /// <summary>
    /// The picker opens as a dialog over this view. If showing it fails, the wait cursor is
    /// cleared and the pick is cancelled so nothing is left running.
    /// </summary>
    private SectionPickerWindow? _pickerWindow;

    private void OpenPickerWindow()
    {
        if (ViewModel is not { } viewModel) return;

        // A second open while one is up focuses the live window instead.
        if (_pickerWindow is { IsLoaded: true })
        {
            _pickerWindow.Activate();
            return;
        }

        var owner = Window.GetWindow(this);
        // The outside-press popups are told before the dialog opens over the owner.
        if (owner is not null) OutsidePressClosesPopupBehavior.ADialogOpensOver(owner);
        WaitCursor.Show();
        try
        {
            _pickerWindow = new SectionPickerWindow(viewModel.Picker) { Owner = Window.GetWindow(this) };
            // Clearing the field on close lets the next open build a new window.
            _pickerWindow.Closed += (_, _) => _pickerWindow = null;
            WaitCursor.UntilRendered(_pickerWindow);
            _pickerWindow.ShowDialog();
        }
        catch
        {
            WaitCursor.Clear();
            _pickerWindow = null;
            viewModel.Picker.CancelCommand.Execute().SubscribeResilient(_ => { });
            // The cleanup runs and then the failure is rethrown to the caller.
            throw;
        }
    }

    /// <summary>
    /// Starts the profile pick for the member whose button was clicked, after telling the
    /// outside-press popups that a dialog opens over the window.
    /// </summary>
    private void OnChooseStrandPattern(object sender, RoutedEventArgs e)
    {
        var owner = Window.GetWindow(this);
        if (owner is not null) OutsidePressClosesPopupBehavior.ADialogOpensOver(owner);

        if (ViewModel is { } viewModel && sender is FrameworkElement { DataContext: MemberTabViewModel tab })
            viewModel.PickProfileCommand.Execute(tab).Subscribe();
    }

    /// <summary>
    /// Enter on a length field refuses text that doesn't read as a number rather than
    /// leaving it standing.
    /// </summary>
    private void OnLengthFieldKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter && FindField(e.OriginalSource as DependencyObject) is { } field)
            RefuseUnreadableLength(field);
    }

    /// <summary>
    /// The leave path (`PreviewLostKeyboardFocus`, deliberately not `LostKeyboardFocus`): a
    /// click that carries focus away refuses unreadable text in the same gesture.
    /// </summary>
    private void OnLengthFieldLeaving(object sender, KeyboardFocusChangedEventArgs e) => RefuseUnreadableLength(sender);

    private static NumberField? FindField(DependencyObject? source)
    {
        while (source is not null)
        {
            // The nearest NumberField at or above the source is the field Enter was pressed in.
            if (source is NumberField field) return field;
            source = ElementTree.ParentOf(source);
        }

        return null;
    }

    private static void RefuseUnreadableLength(object? sender)
    {
        // Blank text is never refused. Only non-blank text that fails to parse once trimmed goes
        // to RefuseLengthText, and it goes untrimmed.
        if (sender is NumberField { DataContext: MemberTabViewModel tab } field
            && !string.IsNullOrWhiteSpace(field.Text)
            && FlexibleDecimalNumberFormatter.Instance.ParseDouble(field.Text.Trim()) is null)
            tab.RefuseLengthText(field.Text);
    }

    /// <summary>
    /// The import opens in its own window, owned by the one this view sits in.
    /// </summary>
    private void OpenImportWindow()
    {
        if (ViewModel?.Import is not { } viewModel) return;
        // The import window is owned by this view's window.
        SectionImportWindow.Show(Window.GetWindow(this), viewModel);
    }
}
