using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using ZalroNo.Desktop.Animations;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Services;
using ZalroNo.Section.WPF.ViewModels;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.Telemetry;
using ZalroNo.UI.Charts.Theming;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF;

/// <summary>
/// The application shell; handles the global keystrokes and folds the rail by the window's
/// width — see <see cref="RailFoldsAt"/>.
/// </summary>
[ExcludeFromCodeCoverage]
[ReactiveUI.SourceGenerators.IViewFor<MainWindowViewModel>]
public partial class MainWindow : ZalroNo.Section.WPF.Controls.ShellWindow, ReactiveMarbles.Extensions.Hosting.Wpf.IWpfShell
{
    /// <summary>True when the rail folds by default at <paramref name="shellWidth"/>.</summary>
    internal static bool RailFoldsAt(double shellWidth) => shellWidth < 1560.0;

    /// <summary>
    /// What the person has last said about the rail's width. <c>null</c> means the width
    /// alone decides.
    /// </summary>
    private bool? _railFoldedByChoice;

    /// <summary>
    /// True when the window is too narrow to hold the expanded rail beside the content
    /// column's minimum width and the panel. Overrides <see cref="_railFoldedByChoice"/>.
    /// </summary>
    private bool _isWindowTooNarrowForTheExpandedRail;

    /// <summary>
    /// True when the window is narrow enough for the rail to fold unless the person has
    /// chosen otherwise.
    /// </summary>
    private bool _isWindowShortOfRoomForTheExpandedRail;

    /// <summary>
    /// 240 is also the rail's width in the XAML, so the rail starts out expanded until
    /// ApplySidebarState decides.
    /// </summary>
    internal const double SidebarExpandedWidth = 240.0;
    internal const double SidebarCollapsedWidth = 50.0;

    /// <summary>The rail footer's padding when the rail is expanded.</summary>
    internal const double SidebarFooterExpandedPadding = 8.0;

    /// <summary>The width the panel keeps when the content column takes room from it.</summary>
    internal const double PanelWidthThePageYieldsTo = 200.0;

    internal const double PanelWidthBesideAFullPage = 600.0;

    /// <summary>
    /// The content column's width once the person has moved the splitter; <c>null</c> until
    /// then, and reset on every navigation.
    /// </summary>
    private double? _splitterPreferredContentWidth;

    /// <summary>
    /// The column's floor is kept within this range whatever the page reports.
    /// </summary>
    private const double ContentFloorMin = 360.0;
    private const double ContentFloorMax = 720.0;

    /// <summary>The page's reported minimum width.</summary>
    private double _minimumContentWidth = ContentFloorMin;

    /// <summary>The page's reported preferred width.</summary>
    private double _pagePreferredWidth = ContentFloorMax;

    /// <summary>
    /// Whether the page states its preferred width. When it does not, the preferred width
    /// is capped at the content floor's maximum ( see <see cref="PreferredContentWidth"/> ).
    /// </summary>
    private bool _pageStatesItsWidth;

    /// <summary>The width the docked calculation asks the content column for.</summary>
    private double _calculationWidth;

    private readonly IAppSettingsService _appSettings;
    private readonly ZalroNo.Desktop.IApplicationLifecycleService _lifecycle;
    private readonly IChartThemeService _chartTheme;
    private readonly CompositeDisposable _windowStateSubscriptions = new();

    /// <summary>
    /// The rail's buttons that can be marked as the active section, in rail order.
    /// </summary>
    private Button[] NavButtons =>
    [
        GeometryNavItem,
        ConcreteNavItem,
        SteelNavItem,
        ExposureClassNavItem,
        CreepShrinkageNavItem,
        FireNavItem,
        ReinforcementNavItem,
        ShearReinforcementNavItem,
        PrestressingNavItem,
        ForcesNavItem,
        ResultsNavItem,
        DesignNavItem,
        ReportNavItem,
        SettingsNavItem
    ];

    public MainWindow(
        MainWindowViewModel viewModel,
        ITelemetryService telemetry,
        IAppSettingsService appSettings,
        ZalroNo.Desktop.IApplicationLifecycleService lifecycle,
        IChartThemeService chartTheme,
        PrecastSolverWarmUp precastWarmUp)
    {
        SplashScreenHost.Mark("main window ctor entered");
        InitializeComponent();
        SplashScreenHost.Mark("main window xaml loaded");
        _appSettings = appSettings;
        _lifecycle = lifecycle;
        _chartTheme = chartTheme;

        // Follow the system's light or dark preference.
        SystemThemeFollower.Follow(this, () => _appSettings.Theme, _chartTheme);
        // The theme menu writes the preference; the view model applies whatever is stored.
        ThemeLightMenuItem.Click += (_, _) => _appSettings.SetTheme(AppThemePreference.Light);
        ThemeDarkMenuItem.Click += (_, _) => _appSettings.SetTheme(AppThemePreference.Dark);
        ThemeSystemMenuItem.Click += (_, _) => _appSettings.SetTheme(AppThemePreference.System);

        // DataContext serves the XAML {Binding} on Title, and ViewModel serves the ReactiveUI
        // bindings.
        ViewModel = viewModel;
        DataContext = viewModel;

        // Place the window back where the person last left it, before the first
        // frame, so there is no visible jump from one position to another.
        ApplySavedWindowPlacement();
        WireWindowStateCapture();

        RoutedViewHost.Router = viewModel.Router;
        // A view that fails to load is logged and tracked, with "(unknown)" standing in for a
        // missing page name.
        RoutedViewHost.ViewLocator = new ResilientViewLocator(
            ViewLocator.Current,
            (pageName, ex) =>
            {
                Serilog.Log.Error(ex, "View for page {Page} failed to load; showing inline error page", pageName ?? "(unknown)");
                telemetry.TrackException(ex, new Dictionary<string, string> { ["Source"] = "ViewLocator", ["Page"] = pageName ?? "(unknown)" });
            });

        // Close the splash screen once the window has drawn its first frame.
        this.Events().ContentRendered.Take(1).Subscribe(_ =>
        {
            SplashScreenHost.Close();
            Activate();

            // Warm up the precast solver once the application is idle.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, precastWarmUp.StartWhenIdle);

            // Both times are local, and the span runs from process start, so it includes
            // everything done before the window.
            var startupMs = (DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;
            telemetry.TrackMetric("Startup.DurationMs", startupMs, new Dictionary<string, string>(PrecastTelemetry.Machine())
            {
                ["Version"] = viewModel.Version,
                ["StartupFileOpened"] = (App.StartupFilePath != null).ToString(),
            });
        });

        Loaded += OnWindowLoaded;
        Closing += OnWindowClosing;

        this.WhenActivated(d =>
        {
            // Bind title.
            this.OneWayBind(ViewModel, vm => vm.WindowTitle, v => v.Title)
                .DisposeWith(d);

            // Bind menu commands.
            this.BindCommand(ViewModel, vm => vm.NewCommand, v => v.NewMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.OpenCommand, v => v.OpenMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SaveAsCommand, v => v.SaveAsMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ExitCommand, v => v.ExitMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditHistory.UndoCommand, v => v.UndoMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditHistory.RedoCommand, v => v.RedoMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditHistory.OpenEditHistoryCommand, v => v.EditHistoryMenuItem,
                    Observable.Return(HistoryDoor.Menu))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowWhatsNewCommand, v => v.WhatsNewMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowFeedbackCommand, v => v.ReportFeedbackMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowLicenseCommand, v => v.LicenseMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowAboutCommand, v => v.AboutMenuItem)
                .DisposeWith(d);

            // The precast element entries show only when that feature is granted.
            this.OneWayBind(ViewModel, vm => vm.IsPrecastElementGranted, v => v.PrecastElementMenuItem.Visibility,
                    granted => granted ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.OpenPrecastElementCommand, v => v.PrecastElementMenuItem)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsPrecastElementGranted, v => v.PrecastElementExampleMenuItem.Visibility,
                    granted => granted ? Visibility.Visible : Visibility.Collapsed)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.OpenPrecastElementExampleCommand, v => v.PrecastElementExampleMenuItem)
                .DisposeWith(d);

            // The Settings menu item and the rail's Settings entry navigate to the
            // same page.
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.SettingsMenuItem,
                    Observable.Return(NavDestination.Settings))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowFeedbackCommand, v => v.FeedbackButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ToggleThemeCommand, v => v.ThemeToggleButton)
                .DisposeWith(d);

            // Bind toolbar commands.
            this.BindCommand(ViewModel, vm => vm.NewCommand, v => v.NewButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.OpenCommand, v => v.OpenButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.SaveCommand, v => v.SaveButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditHistory.UndoCommand, v => v.UndoButton)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.EditHistory.RedoCommand, v => v.RedoButton)
                .DisposeWith(d);

            // The undo and redo buttons name what they would undo or redo.
            this.OneWayBind(ViewModel, vm => vm.EditHistory.UndoToolTip, v => v.UndoButton.ToolTip)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.EditHistory.RedoToolTip, v => v.RedoButton.ToolTip)
                .DisposeWith(d);

            // Bind nav commands.
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.GeometryNavItem,
                    Observable.Return(NavDestination.Geometry))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ConcreteNavItem,
                    Observable.Return(NavDestination.Concrete))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.SteelNavItem,
                    Observable.Return(NavDestination.Steel))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ExposureClassNavItem,
                    Observable.Return(NavDestination.ExposureClass))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.CreepShrinkageNavItem,
                    Observable.Return(NavDestination.CreepShrinkage))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ReinforcementNavItem,
                    Observable.Return(NavDestination.Reinforcement))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ShearReinforcementNavItem,
                    Observable.Return(NavDestination.ShearReinforcement))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.PrestressingNavItem,
                    Observable.Return(NavDestination.Prestressing))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ForcesNavItem,
                    Observable.Return(NavDestination.Forces))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.FireNavItem,
                    Observable.Return(NavDestination.Fire))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ReportNavItem,
                    Observable.Return(NavDestination.Report))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ShowTheoryManualCommand, v => v.TheoryManualMenuItem)
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ToggleChatCommand, v => v.ChatToggleButton)
                .DisposeWith(d);
            // The assistant pane shows its conversation and opens and closes with the toggle.
            this.OneWayBind(ViewModel, vm => vm.ChatViewModel, v => v.ChatView.ViewModel)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsChatPanelOpen, v => v.ChatPanel.Visibility,
                    open => open.ToVisibility())
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.ResultsNavItem,
                    Observable.Return(NavDestination.Results))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.DesignNavItem,
                    Observable.Return(NavDestination.Design))
                .DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.NavigateCommand, v => v.SettingsNavItem,
                    Observable.Return(NavDestination.Settings))
                .DisposeWith(d);

            // The mark on the Results entry that says the results changed.
            WireResultsChangedMark(d);

            // Bind the right panel.
            this.OneWayBind(ViewModel, vm => vm.RightPanelViewModel, v => v.RightPanelView.ViewModel)
                .DisposeWith(d);

            DockedCalculation
                .Follow(ViewModel!.DockedResults)
                .DisposeWith(d);

            // The docked calculation reports the width it needs; the content column takes it.
            DockedCalculation.WidthNeeded += GiveTheCalculationItsWidth;
            // The handler is removed on deactivation, so repeated activations do not stack
            // handlers.
            d.Add(Disposable.Create(() => DockedCalculation.WidthNeeded -= GiveTheCalculationItsWidth));

            // Keys the docked calculation handles itself.
            this.Events().KeyDown
                .Subscribe(e => e.Handled = DockedCalculation.HandleKey(e.Key))
                .DisposeWith(d);

            // Bind status bar.
            this.OneWayBind(ViewModel, vm => vm.StatusBar, v => v.StatusBar.ViewModel)
                .DisposeWith(d);

            // While a recovery is on offer the shell and the status bar stay hidden.
            this.OneWayBind(ViewModel, vm => vm.IsOfferingRecovery, v => v.ShellGrid.Visibility,
                    offering => offering ? Visibility.Hidden : Visibility.Visible)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.IsOfferingRecovery, v => v.StatusBar.Visibility,
                    offering => offering ? Visibility.Hidden : Visibility.Visible)
                .DisposeWith(d);

            // Bind the update banner and the waiting-update button.
            if (ViewModel.UpdateBannerViewModel is not null)
            {
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel, v => v.UpdateBanner.DataContext)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.Message, v => v.UpdateBanner.Message)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.BannerMode, v => v.UpdateBanner.BannerMode)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.ActionButtonText, v => v.UpdateBanner.ActionButtonText)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.DismissButtonText, v => v.UpdateBanner.DismissButtonText)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.LinkUrl, v => v.UpdateBanner.LinkUrl)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.DownloadProgress, v => v.UpdateBanner.DownloadProgress)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.IsVisible, v => v.UpdateBanner.Visibility,
                        isVisible => isVisible.ToVisibility())
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.PrimaryActionCommand, v => v.UpdateBanner.ActionCommand)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.DismissCommand, v => v.UpdateBanner.DismissCommand)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.ReleaseNotesText, v => v.UpdateBanner.ReleaseNotesText)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.ShowReleaseNotesCommand, v => v.UpdateBanner.ReleaseNotesCommand)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.WaitingUpdateText, v => v.WaitingUpdateButton.Content)
                    .DisposeWith(d);
                this.OneWayBind(ViewModel, vm => vm.UpdateBannerViewModel.WaitingUpdateText, v => v.WaitingUpdateButton.Visibility,
                        text => (text != null).ToVisibility())
                    .DisposeWith(d);
                this.BindCommand(ViewModel, vm => vm.UpdateBannerViewModel.RestartCommand, v => v.WaitingUpdateButton)
                    .DisposeWith(d);

                // A hard block found while running re-checks the version policy and shuts
                // the application down when it may not go on.
                ViewModel.UpdateBannerViewModel.HardBlockDetected
                    .ObserveOn(RxSchedulers.MainThreadScheduler)
                    .SelectMany(_ => Observable.FromAsync(() => ViewModel!.CheckVersionPolicyAsync()))
                    .Where(allowed => !allowed)
                    .Subscribe(_ => _lifecycle.Shutdown())
                    .DisposeWith(d);
            }

            // Keyboard shortcuts, raised through the dialog host.
            var shortcuts = RootDialogHost.ShortcutKeys(this);
            // Modifiers are compared exactly, so Ctrl+Shift+Z never matches the Ctrl+Z undo.
            // Handled is set before the command runs, so the focused control does not also act on
            // the key.
            shortcuts
                .Where(e => e.Key == Key.Z && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.EditHistory.UndoCommand)
                .DisposeWith(d);
            // Ctrl+Y and Ctrl+Shift+Z both redo.
            shortcuts
                .Where(e => e.Key == Key.Y && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.EditHistory.RedoCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.Z && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.EditHistory.RedoCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.S && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                // The status bar flashes to confirm the save key press.
                .Do(_ => StatusBar.PlaySaveFlash())
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.SaveCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.S && Keyboard.Modifiers == (ModifierKeys.Control | ModifierKeys.Shift))
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.SaveAsCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.N && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.NewCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.O && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.OpenCommand)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.Space && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Subscribe(_ => CommandPalette.Toggle())
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.CommandPalette.Items, v => v.CommandPalette.ItemsSource)
                .DisposeWith(d);
            shortcuts
                .Where(e => e.Key == Key.OemComma && Keyboard.Modifiers == ModifierKeys.Control)
                .Do(e => e.Handled = true)
                .Select(_ => NavDestination.Settings)
                .InvokeCommand(ViewModel.NavigateCommand)
                .DisposeWith(d);

            // Sidebar collapse/expand toggle button.
            SidebarCollapseButton.Click += (_, _) => ToggleSidebar();

            // Mouse back and forward buttons walk the navigation history, unless a dialog is showing.
            Observable
                .FromEventPattern<MouseButtonEventArgs>(this, nameof(PreviewMouseDown))
                .Where(e => e.EventArgs.ChangedButton == MouseButton.XButton1 && !RootDialogHost.IsShowing)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.NavigateBackCommand)
                .DisposeWith(d);
            Observable
                .FromEventPattern<MouseButtonEventArgs>(this, nameof(PreviewMouseDown))
                .Where(e => e.EventArgs.ChangedButton == MouseButton.XButton2 && !RootDialogHost.IsShowing)
                .Select(_ => Unit.Default)
                .InvokeCommand(ViewModel.NavigateForwardCommand)
                .DisposeWith(d);

            // Page transition, forward or Back.
            ViewModel.Router.Navigate.Merge(ViewModel.Router.NavigateBack)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(vm =>
                {
                    ContentScroller.ScrollToTop();
                    AnimationHelper.PlayEntrance(ContentBorder, 6, AnimationHelper.Normal);
                    SetActiveNavItem(vm?.UrlPathSegment);
                    // Each page starts from its own widths; a splitter line dragged on one page
                    // does not carry over to the next.
                    _splitterPreferredContentWidth = null;

                    // Read the new page's widths once it has been laid out.
                    Dispatcher.BeginInvoke(DispatcherPriority.Loaded, ApplyPageWidthReport);
                })
                .DisposeWith(d);

            // Theme change — re-apply the active rail entry's brushes from the new theme.
            _chartTheme.ThemeChanged
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    HoldNormalFontWeight();
                    SetActiveNavItem(ViewModel.Router.NavigationStack.LastOrDefault()?.UrlPathSegment);
                })
                .DisposeWith(d);

            // A left click outside the design code button and its flyout closes the flyout.
            Action<MouseButtonEventHandler> addLeftButtonDown = h => PreviewMouseLeftButtonDown += h;
            Action<MouseButtonEventHandler> removeLeftButtonDown = h => PreviewMouseLeftButtonDown -= h;
            Observable
                .FromEventPattern<MouseButtonEventHandler, MouseButtonEventArgs>(addLeftButtonDown, removeLeftButtonDown)
                .Where(_ => ViewModel?.IsDesignCodeFlyoutOpen ?? false)
                .Where(_ => !DesignCodeSelector.SidebarDesignCodeButton.IsMouseOver
                         && (DesignCodeSelector.DesignCodeFlyout.Child?.IsMouseOver != true))
                .Subscribe(_ => ViewModel!.IsDesignCodeFlyoutOpen = false)
                .DisposeWith(d);

            // Close the flyout when the window is deactivated.
            Action<EventHandler> deactivatedHandler = h => Deactivated += h;
            Action<EventHandler> removeDeactivatedHandler = h => Deactivated -= h;
            Observable
                .FromEventPattern(deactivatedHandler, removeDeactivatedHandler)
                .Where(_ => ViewModel?.IsDesignCodeFlyoutOpen ?? false)
                .Subscribe(_ => ViewModel!.IsDesignCodeFlyoutOpen = false)
                .DisposeWith(d);

            // Remember the focused element when the flyout opens, so Esc can return focus to it.
            IInputElement? focusBeforeFlyout = null;
            Action<EventHandler> flyoutOpenedHandler = h => DesignCodeSelector.DesignCodeFlyout.Opened += h;
            Action<EventHandler> removeFlyoutOpenedHandler = h => DesignCodeSelector.DesignCodeFlyout.Opened -= h;
            Observable
                .FromEventPattern(flyoutOpenedHandler, removeFlyoutOpenedHandler)
                .Subscribe(_ => focusBeforeFlyout = Keyboard.FocusedElement)
                .DisposeWith(d);

            // Esc closes the flyout, unless the version combo box's own drop-down is open.
            this.Events().PreviewKeyDown
                .Where(e => e.Key == Key.Escape
                         && (ViewModel?.IsDesignCodeFlyoutOpen ?? false)
                         && !DesignCodeSelector.FlyoutVersionComboBox.IsDropDownOpen)
                .Subscribe(e =>
                {
                    e.Handled = true;
                    ViewModel!.IsDesignCodeFlyoutOpen = false;
                    // Focus goes back to where it was when the flyout opened; if nothing had
                    // focus, focus is cleared rather than left inside the closed flyout.
                    if (focusBeforeFlyout != null)
                        focusBeforeFlyout.Focus();
                    else
                        Keyboard.ClearFocus();
                })
                .DisposeWith(d);

            PopupTopEdge.Hold(DesignCodeSelector.DesignCodeFlyout).DisposeWith(d);

            // While the flyout is open, keep its selection in step with the chosen design code.
            this.WhenAnyValue(
                    x => x.ViewModel!.IsDesignCodeFlyoutOpen,
                    x => x.ViewModel!.SelectedNationalAnnex,
                    x => x.ViewModel!.SelectedVersion,
                    x => x.ViewModel!.SelectedEurocodeVersionCode,
                    (open, _, _, _) => open)
                .Where(open => open)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateFlyoutSelection())
                .DisposeWith(d);

            // Recent files
            this.WhenAnyValue(x => x.ViewModel!.RecentFiles)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateRecentFilesMenu())
                .DisposeWith(d);

            // Quick recent files in the File menu
            this.WhenAnyValue(x => x.ViewModel!.QuickRecentFiles)
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Subscribe(_ => UpdateQuickRecentFiles())
                .DisposeWith(d);
        });
    }

    /// <summary>
    /// The content column's preferred width: the splitter's when the person has moved it,
    /// otherwise the page's, capped at the content floor's maximum unless the page states
    /// its width, and never under the page's minimum.
    /// </summary>
    private double PreferredContentWidth =>
        _splitterPreferredContentWidth
        ?? Math.Max(_pageStatesItsWidth ? _pagePreferredWidth : Math.Min(_pagePreferredWidth, ContentFloorMax), _minimumContentWidth);

    // ---- Splitter width line ----

    /// <summary>
    /// The page's widths change when the scroller's viewport width changes, for example
    /// when the vertical scrollbar comes or goes; read them again once laid out.
    /// </summary>
    private void OnContentViewportResized(object sender, System.Windows.Controls.ScrollChangedEventArgs e)
    {
        // ScrollChanged bubbles up from scrollers inside the page, so only the content scroller's
        // own event counts. Scrolling that leaves the viewport width unchanged is ignored.
        if (ReferenceEquals(e.OriginalSource, ContentScroller) && (e.ViewportWidthChange != 0))
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, ApplyPageWidthReport);
    }

    private void OnShellGridSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        ApplyRailForTheWindowWidth();
        ApplyContentWidth();
    }

    private void OnContentSplitterDragDelta(object? sender, DragDeltaEventArgs e)
    {
        // GridSplitter has already resized the column by the time DragDelta fires, so the new
        // width is read back, capped like any other width, and kept as the person's line until the
        // next navigation.
        _splitterPreferredContentWidth = ContentWidthFor(ContentColumn.Width.Value);
        ApplyContentWidth();
    }

    /// <summary>
    /// Read the page's own measured widths, or keep the ones already held when the page
    /// has none; apply them when they changed.
    /// </summary>
    private void ApplyPageWidthReport()
    {
        var (minimum, preferred) = ReadPageWidths();
        var statesItsWidth = PageWidthReporter.PageStatesItsWidth;
        // Changes under half a unit count as no change, so sub-pixel differences in the report do
        // not re-apply the whole layout each time the scroller reports.
        if ((Math.Abs(minimum - _minimumContentWidth) < 0.5)
            && (Math.Abs(preferred - _pagePreferredWidth) < 0.5)
            && (statesItsWidth == _pageStatesItsWidth))
            return;

        _minimumContentWidth = minimum;
        _pagePreferredWidth = preferred;
        _pageStatesItsWidth = statesItsWidth;
        // Only the column's MinWidth is clamped to 360..720; the raw page minimum is kept for
        // PreferredContentWidth. A page reporting 200 gets a floor of 360, and one reporting 900
        // gets 720 while still preferring at least 900.
        ContentColumn.MinWidth = Math.Clamp(minimum, ContentFloorMin, ContentFloorMax);
        // The order matters. The shell minimum and the rail's fit test both read
        // ContentColumn.MinWidth, set just above. ApplyContentWidth then reads the rail width
        // settled by the rail step.
        ApplyShellMinimumWidth();
        ApplyRailForTheWindowWidth();
        ApplyContentWidth();
    }

    private (double Minimum, double Preferred) ReadPageWidths()
    {
        // NaN = unmeasured, ZERO = nothing measured.
        static bool IsUsable(double width) => !double.IsNaN(width) && !double.IsInfinity(width) && width > 0.0;

        var minimum = PageWidthReporter.MinimumWidth;
        var preferred = PageWidthReporter.PreferredWidth;
        // If either width is unusable, both held values are kept, so a half-measured page never
        // mixes old and new numbers.
        if (!IsUsable(minimum) || !IsUsable(preferred))
            return (_minimumContentWidth, _pagePreferredWidth);

        // When the vertical scrollbar shows, the column needs its width on top of the page's.
        if (ContentScroller.ComputedVerticalScrollBarVisibility == Visibility.Visible)
        {
            // Both widths grow by the scrollbar's width, so a page that fits exactly still fits
            // once the bar takes its share of the column.
            minimum += SystemParameters.VerticalScrollBarWidth;
            preferred += SystemParameters.VerticalScrollBarWidth;
        }

        return (minimum, preferred);
    }

    private void ApplyContentWidth()
    {
        // Before layout the shell is 0 wide and the limit would be negative, so nothing is applied
        // until a real width arrives.
        if (ShellGrid.ActualWidth <= 0.0)
            return;

        // Neither the person's line nor the page's width is wider than the rest of the
        // shell can give once the rail and the panel have taken theirs.
        ContentColumn.Width = new GridLength(ContentWidthFor(Math.Max(PreferredContentWidth, _calculationWidth)));
    }

    /// <summary>
    /// Hand the content column the width the docked calculation asks for.
    /// </summary>
    private void GiveTheCalculationItsWidth(double width)
    {
        _calculationWidth = width;
        ApplyContentWidth();
    }

    private double ContentWidthFor(double preferred)
    {
        // The room left for the content column is the shell minus the rail, minus the 200 the
        // panel keeps, minus the splitter's 6. For example, a 1300 shell with the expanded rail
        // gives 1300 − 240 − 200 − 6 = 854.
        var limit = ShellGrid.ActualWidth - SettledRailWidth - PanelWidthThePageYieldsTo - SplitterColumnWidth;

        // The preferred width, capped by the room the shell leaves, but never under the
        // column's own floor.
        return Math.Max(Math.Min(limit, preferred), ContentColumn.MinWidth);
    }

    /// <summary>
    /// True when the rail is drawn folded: always when the window is too narrow for the
    /// expanded rail, otherwise as the person chose, or by the width when they have not.
    /// </summary>
    private bool IsRailCollapsed => _isWindowTooNarrowForTheExpandedRail || (_railFoldedByChoice ?? _isWindowShortOfRoomForTheExpandedRail);

    /// <summary>
    /// The rail's width in its current state.
    /// </summary>
    private double SettledRailWidth => IsRailCollapsed ? SidebarCollapsedWidth : SidebarExpandedWidth;

    /// <summary>
    /// The splitter's width and margins.
    /// </summary>
    private double SplitterColumnWidth => ContentSplitter.Width + ContentSplitter.Margin.Left + ContentSplitter.Margin.Right;

    /// <summary>
    /// The smallest window that still draws: the folded rail, the content floor, the
    /// splitter and the panel's minimum, plus the window's own frame.
    /// </summary>
    private void ApplyShellMinimumWidth()
    {
        // The frame is whatever the window is wider than the shell grid, less ClientInset on both
        // sides. Before the window has a width it counts as 0.
        var clientInset = ActualWidth > 0.0 ? ActualWidth - ShellGrid.ActualWidth - ClientInset.Left - ClientInset.Right : 0.0;
        // With a 360 floor, the splitter of 6 and the panel's 445, this comes to 50 + 360 + 6 +
        // 445 = 861 plus the frame. With the 720 floor it is 1221 plus the frame.
        MinWidth = SidebarCollapsedWidth + ContentColumn.MinWidth + SplitterColumnWidth + RightPanelColumn.MinWidth + clientInset;
    }

    /// <summary>
    /// The width the shell must have for the expanded rail to fit beside the content
    /// column's floor, the splitter and the panel.
    /// </summary>
    private double WidthTheExpandedRailNeeds => SidebarExpandedWidth + ContentColumn.MinWidth + SplitterColumnWidth + PanelWidthThePageYieldsTo;

    /// <summary>
    /// Fold or unfold the rail for the shell's current width.
    /// </summary>
    private void ApplyRailForTheWindowWidth()
    {
        // Nothing to judge before the shell has been laid out.
        if (ShellGrid.ActualWidth <= 0.0)
            return;

        var tooNarrow = ShellGrid.ActualWidth < WidthTheExpandedRailNeeds;
        var shortOfRoom = RailFoldsAt(ShellGrid.ActualWidth);

        // Only a change in either flag re-applies the rail. Resizing inside one band therefore
        // never restarts the width animation or touches the person's choice.
        if ((tooNarrow == _isWindowTooNarrowForTheExpandedRail) && (shortOfRoom == _isWindowShortOfRoomForTheExpandedRail))
            return;

        _isWindowTooNarrowForTheExpandedRail = tooNarrow;
        _isWindowShortOfRoomForTheExpandedRail = shortOfRoom;
        // Before the window has loaded the rail jumps straight to its width; after that it
        // animates.
        ApplySidebarState(animate: IsLoaded);
    }

    /// <summary>
    /// Hide or show every label in the rail's navigation panel, and centre the entries
    /// when folded.
    /// </summary>
    internal static void FoldNavItems(StackPanel navItemsPanel, bool collapsed)
    {
        // Group headers sit directly in the panel.
        foreach (var label in navItemsPanel.Children.OfType<TextBlock>())
            label.Visibility = (!collapsed).ToVisibility();
        foreach (var navItem in navItemsPanel.Children.OfType<Button>())
        {
            if (navItem.Content is StackPanel content)
            {
                foreach (var label in content.Children.OfType<TextBlock>())
                    label.Visibility = (!collapsed).ToVisibility();

                // A folded entry centres its icon.
                content.HorizontalAlignment = collapsed
                    ? HorizontalAlignment.Center
                    : HorizontalAlignment.Left;
            }

            NameOnHover(navItem, collapsed);
        }

        navItemsPanel.Margin = collapsed ? new Thickness(4, 8, 4, 8) : new Thickness(10, 8, 10, 8);
    }

    /// <summary>
    /// A folded rail keeps no label, so each entry names itself on hover; expanded, the
    /// entry's label names it and the tip must not double it.
    /// </summary>
    private static void NameOnHover(Button button, bool collapsed)
    {
        // Taken from the entry's own label.
        var name = (button.Content as StackPanel)?.Children.OfType<TextBlock>().FirstOrDefault()?.Text;

        if (name is null)
            return;

        // A tip is added only where there is none and removed only when it equals the label text.
        // A tip set from elsewhere, such as the Results tip, is left as it is.
        if (collapsed && button.ToolTip is null)
            button.ToolTip = name;
        else if (!collapsed && Equals(button.ToolTip, name))
            button.ToolTip = null;
    }

    /// <summary>
    /// Toggle between collapsed (icons only) and expanded (icons + labels) sidebar states.
    /// The choice is remembered in the window settings.
    /// </summary>
    internal void ToggleSidebar()
    {
        // The choice stored is the opposite of what is drawn now. A first toggle therefore pins
        // the rail against whatever the width had decided, and from then on the width alone no
        // longer decides.
        _railFoldedByChoice = !IsRailCollapsed;
        ApplySidebarState(animate: true);
        _appSettings.SetWindowState(_appSettings.WindowState with { RailFoldedByChoice = _railFoldedByChoice });
    }

    /// <summary>
    /// Animate sidebar width and footer layout to match the current state.
    /// When <paramref name="animate"/> is false the change is instant (used on startup).
    /// </summary>
    private void ApplySidebarState(bool animate)
    {
        var collapsed = IsRailCollapsed;

        if (animate)
        {
            var anim = new DoubleAnimation
            {
                To = SettledRailWidth,
                Duration = TimeSpan.FromMilliseconds(200),
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseInOut }
            };
            // A finished animation keeps holding Width at its end value, and this holding
            // overrides any local value set later.
            SidebarBorder.BeginAnimation(WidthProperty, anim);
        }
        else
        {
            // The held animation is removed first; otherwise the local Width set next would stay
            // hidden behind the last animated value.
            SidebarBorder.BeginAnimation(WidthProperty, null);
            SidebarBorder.Width = SettledRailWidth;
        }

        FoldNavItems(NavItemsPanel, collapsed);

        // Design code chip only visible when expanded
        DesignCodeSelector.SidebarDesignCodeButton.Visibility = (!collapsed).ToVisibility();

        // The Settings entry in the footer folds like the other entries.
        var settingsContent = SettingsNavItem.Content as StackPanel;
        // The Settings entry sits in the footer, not in NavItemsPanel, so FoldNavItems does not
        // reach it and it is folded here.
        if (settingsContent is not null)
        {
            foreach (var label in settingsContent.Children.OfType<TextBlock>())
                label.Visibility = (!collapsed).ToVisibility();
            settingsContent.HorizontalAlignment = collapsed
                ? HorizontalAlignment.Center
                : HorizontalAlignment.Left;
        }

        NameOnHover(SettingsNavItem, collapsed);

        // Position the collapse button within the footer.
        SidebarCollapseButton.Margin = collapsed
            ? new Thickness(0)
            : new Thickness(4, 0, 0, 0);
        SidebarCollapseButton.HorizontalAlignment = collapsed
            ? HorizontalAlignment.Center
            : HorizontalAlignment.Stretch;

        // Reduce footer padding to keep square button flush in collapsed state.
        SidebarFooter.Padding = collapsed
            ? new Thickness(4)
            : new Thickness(SidebarFooterExpandedPadding);

        // A window too narrow for the expanded rail cannot expand it; the tooltip says why.
        SidebarCollapseButton.IsEnabled = !_isWindowTooNarrowForTheExpandedRail;
        SidebarCollapseButton.ToolTip = _isWindowTooNarrowForTheExpandedRail
            ? "Widen the window to expand the sidebar"
            : collapsed ? "Expand sidebar" : "Collapse sidebar";

        // The rail's new width changes the room the content column has.
        ApplyContentWidth();
    }

    /// <summary>
    /// Wire the Results entry's changed-results mark, its accessible name and its tooltip.
    /// </summary>
    private void WireResultsChangedMark(CompositeDisposable d)
    {
        this.OneWayBind(ViewModel, vm => vm.ResultsChangedMark.IsShown, v => v.ResultsChangedMarkDot.Visibility)
            .DisposeWith(d);

        this.WhenAnyObservable(v => v.ViewModel!.ResultsNavAccessibleName)
            .Subscribe(name => AutomationProperties.SetName(ResultsNavItem, name))
            .DisposeWith(d);

        this.WhenAnyObservable(v => v.ViewModel!.ResultsNavToolTip)
            .Subscribe(tip =>
            {
                ResultsNavItem.ToolTip = tip;
                // The Results tip has just been replaced, so the entries are folded again to add
                // or drop tips for the current rail state.
                FoldNavItems(NavItemsPanel, IsRailCollapsed);
            })
            .DisposeWith(d);

        // The mark fades in each time it is shown.
        this.WhenAnyObservable(v => v.ViewModel!.ResultsMarkShown)
            .Where(shown => shown)
            .Subscribe(_ => ResultsChangedMarkDot.BeginAnimation(OpacityProperty, AnimationHelper.FadeIn(AnimationHelper.Normal)))
            .DisposeWith(d);
    }

    private async void OnWindowLoaded(object sender, RoutedEventArgs e)
    {
        ToastContainer.Bind(App.Services.GetRequiredService<IToastService>());
        ThemeApplicator.ApplyTheme(_appSettings.Theme, _chartTheme);
        HoldNormalFontWeight();

        // A self-check run only walks the window tree.
        if (WindowTreeSelfCheck.IsArmed)
        {
            // A self-check run skips the version check and never opens a project.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => WindowTreeSelfCheck.Walk(this)));
            return;
        }

        // The version policy is checked before any project opens; a refused policy ends the
        // application and opens nothing.
        if (!await ViewModel!.CheckVersionPolicyAsync())
        {
            _lifecycle.Shutdown();
            return;
        }

        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Func<Task>(async () =>
        {
            // The view model is read again at idle time, and the work stops if it has gone.
            var viewModel = ViewModel;
            if (viewModel is null)
                return;

            await OpenStartupProjectAsync(viewModel);

            var precastProjectPath = App.StartupPrecastProjectPath;
            if (precastProjectPath != null)
                await viewModel.OpenPrecastElementFileAsync(precastProjectPath);
        }));
    }

    /// <summary>
    /// Open what the session starts with: a resumed session, a recovered autosave, the file
    /// named at startup, the project behind a declined autosave, or a fresh project.
    /// </summary>
    private static async Task OpenStartupProjectAsync(MainWindowViewModel viewModel)
    {
        // These prompts and the strand-pattern import run before any project is opened.
        await App.Services.GetRequiredService<SpentTrialPrompt>().ShowOnceAsync();
        App.Services.GetRequiredService<TrialStartedPrompt>().WatchOnce();
        StrandPatternLibraryStartupImport.RunIfRequested();

        // The startup order is: resumed session, recovered autosave, file named at startup, the
        // project behind a declined autosave, then a fresh project. A startup file wins over a
        // declined autosave. What's-new is checked only after a resume or a fresh project.
        if (await viewModel.ResumeAfterRestartAsync())
        {
            await viewModel.CheckWhatsNewOnStartupAsync();
            return;
        }

        var offer = await viewModel.RecoverAutosaveAsync();
        if (offer is AutosaveOffer.Recovered)
            return;

        if (!string.IsNullOrEmpty(App.StartupFilePath))
        {
            await viewModel.OpenFileAsync(App.StartupFilePath);
            return;
        }

        if (offer is AutosaveOffer.Declined declined)
        {
            await viewModel.OpenFileAsync(declined.ProjectFile);
            return;
        }

        viewModel.LoadFreshProject();
        await viewModel.CheckWhatsNewOnStartupAsync();
    }

    private async void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        if (ViewModel is null)
            return;

        if (ViewModel.MayCloseWithoutAsking)
        {
            // Placement capture is stopped before the window closes, so no throttled save fires
            // during teardown.
            _windowStateSubscriptions.Dispose();
            return;
        }

        // Cancel is set before the first await. An async void handler returns to WPF at that
        // await, and the close would go ahead unless it had already been cancelled. Only a
        // confirmed close then ends the application, through the lifecycle service.
        e.Cancel = true;
        if (await ViewModel.ConfirmCloseAsync())
            _lifecycle.Shutdown();
    }

    private void ApplySavedWindowPlacement()
    {
        var saved = _appSettings.WindowState;
        Width = saved.Width;
        Height = saved.Height;

        // Only restore a position that still lies on one of the screens.
        if (saved.Left is double left && saved.Top is double top
            && RectIntersectsVirtualScreen(left, top, saved.Width, saved.Height))
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
        }

        // Maximizing comes after Width, Height, Left and Top are set, so those become the bounds
        // the window restores to.
        if (saved.IsMaximized)
            WindowState = WindowState.Maximized;

        if (saved.RailFoldedByChoice is bool folded)
        {
            _railFoldedByChoice = folded;
            // This runs before layout, so the rail is set without animation and ApplyContentWidth
            // inside it returns early on the zero shell width.
            ApplySidebarState(animate: false);
        }

        // At construction the window has no width yet, so the minimum counts no frame until
        // ApplyPageWidthReport recomputes it.
        ApplyShellMinimumWidth();
    }

    private void WireWindowStateCapture()
    {
        Observable.Merge(
                this.Events().SizeChanged.Select(_ => Unit.Default),
                this.Events().LocationChanged.Select(_ => Unit.Default),
                this.Events().StateChanged.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(400))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Where(_ => WindowState != WindowState.Minimized)
            .Subscribe(_ => _appSettings.SetWindowState(CaptureWindowState()))
            .DisposeWith(_windowStateSubscriptions);
    }

    private WindowStateSettings CaptureWindowState()
    {
        var current = _appSettings.WindowState;
        if (WindowState == WindowState.Maximized)
        {
            // While maximized, the normal-state bounds are saved, so leaving maximized after a
            // restart returns to them.
            var bounds = RestoreBounds;
            return current with
            {
                IsMaximized = true,
                Left = bounds.Left,
                Top = bounds.Top,
                Width = bounds.Width,
                Height = bounds.Height,
                RailFoldedByChoice = _railFoldedByChoice
            };
        }

        return current with
        {
            IsMaximized = false,
            Left = Left,
            Top = Top,
            Width = Width,
            Height = Height,
            RailFoldedByChoice = _railFoldedByChoice
        };
    }

    private static bool RectIntersectsVirtualScreen(double left, double top, double width, double height)
    {
        var screenLeft = SystemParameters.VirtualScreenLeft;
        var screenTop = SystemParameters.VirtualScreenTop;
        var screenRight = screenLeft + SystemParameters.VirtualScreenWidth;
        var screenBottom = screenTop + SystemParameters.VirtualScreenHeight;
        // Any overlap counts, even a sliver. On a 0..1920 desktop a window at left 1900, 400 wide,
        // is kept, while one at left 1920 is not.
        return left < screenRight && left + width > screenLeft && top < screenBottom && top + height > screenTop;
    }

    private void SearchTrigger_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        CommandPalette.Open();
    }

    private Button? NavButtonForSegment(string? segment) => segment switch
    {
        "geometry" => GeometryNavItem,
        "concrete" => ConcreteNavItem,
        "steel" => SteelNavItem,
        "creep-shrinkage" => CreepShrinkageNavItem,
        "exposure-class" => ExposureClassNavItem,
        "fire" => FireNavItem,
        "reinforcement" => ReinforcementNavItem,
        "shear-reinforcement" => ShearReinforcementNavItem,
        "prestressing" => PrestressingNavItem,
        "forces" => ForcesNavItem,
        "results" => ResultsNavItem,
        "design" => DesignNavItem,
        "report" => ReportNavItem,
        "settings" => SettingsNavItem,
        _ => null
    };

    /// <summary>
    /// Mark the rail entry for <paramref name="segment"/> as active and colour every entry's
    /// icon and label to match.
    /// </summary>
    private void SetActiveNavItem(string? segment)
    {
        var active = NavButtonForSegment(segment);
        // Brushes are looked up on every call, so a theme change picks up the new theme's brushes.
        // FindResource throws if a key is missing.
        var activeBrush = (Brush)FindResource("BrandSelectedTextBrush");
        var inactiveBrush = (Brush)FindResource("TextFillColorSecondaryBrush");

        foreach (var button in NavButtons)
        {
            var isActive = ReferenceEquals(button, active);
            // Only the matching entry carries "Active"; an unknown segment maps to none, so every
            // entry is drawn inactive.
            button.Tag = isActive ? "Active" : null;
            if (button.Content is not StackPanel content)
                continue;

            var brush = isActive ? activeBrush : inactiveBrush;
            foreach (var child in content.Children)
            {
                switch (child)
                {
                    case ContentPresenter presenter:
                        UpdateNavIconBrush(presenter, brush);
                        break;
                    case Viewbox viewbox:
                        UpdateNavIconBrush(viewbox, brush);
                        break;
                    case TextBlock label:
                        label.Foreground = brush;
                        label.FontWeight = isActive ? FontWeights.Medium : FontWeights.Normal;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Recolour the shapes of an icon; fills are only replaced where they are visible.
    /// </summary>
    private static void UpdateNavIconBrush(DependencyObject parent, Brush brush)
    {
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            switch (child)
            {
                case Path path:
                    path.Stroke = brush;
                    // Only visible solid fills are recoloured. A null or fully transparent fill
                    // stays empty, so outline icons are not filled in.
                    if (path.Fill is SolidColorBrush { Color.A: > 0 })
                        path.Fill = brush;
                    break;
                case Line line:
                    line.Stroke = brush;
                    break;
                case Ellipse ellipse:
                    if (ellipse.Stroke != null)
                        ellipse.Stroke = brush;
                    if (ellipse.Fill is SolidColorBrush { Color.A: > 0 })
                        ellipse.Fill = brush;
                    break;
                case Rectangle rectangle:
                    if (rectangle.Stroke != null)
                        rectangle.Stroke = brush;
                    break;
            }

            // The walk recurses, because a Viewbox holds its Path further down the tree.
            UpdateNavIconBrush(child, brush);
        }
    }

    private void HoldNormalFontWeight()
    {
        FontWeight = FontWeights.Normal;
    }

    private void UpdateFlyoutSelection()
    {
        if (ViewModel is null)
            return;

        DesignCodeSelector.UpdateFlyoutSelection(
            ViewModel.SelectedNationalAnnex.CountryCode,
            ViewModel.SelectedVersion?.VersionCode,
            ViewModel.SelectedEurocodeVersionCode);
    }

    private void UpdateRecentFilesMenu()
    {
        if (ViewModel is null)
            return;

        // The menu is cleared before rebuilding so entries never repeat. An empty list shows one
        // disabled placeholder.
        RecentFilesMenuItem.Items.Clear();
        var recentFiles = ViewModel.RecentFiles;
        if (recentFiles.Count == 0)
        {
            RecentFilesMenuItem.Items.Add(new MenuItem { Header = "(No recent files)", IsEnabled = false });
            return;
        }

        var labels = RecentFileLabels.Of(recentFiles.Select(f => f.FilePath));
        foreach (var entry in recentFiles)
        {
            var filePath = entry.FilePath;
            RecentFilesMenuItem.Items.Add(new MenuItem
            {
                Header = labels[filePath],
                ToolTip = filePath,
                Command = ViewModel.OpenRecentFileCommand,
                CommandParameter = filePath
            });
        }
    }

    private void UpdateQuickRecentFiles()
    {
        if (ViewModel is null)
            return;

        var quickRecentFiles = ViewModel.QuickRecentFiles;
        MenuItem[] slots = [QuickRecent1, QuickRecent2, QuickRecent3];
        // Labels come from both lists together, so a file is named the same way in the quick slots
        // and in the recent-files submenu.
        var labels = RecentFileLabels.Of(ViewModel.RecentFiles.Concat(quickRecentFiles).Select(f => f.FilePath));

        // There are only three slots; files beyond the third are not shown here.
        for (var i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            if (i < quickRecentFiles.Count)
            {
                var filePath = quickRecentFiles[i].FilePath;
                // The leading underscore makes the digit the item's access key.
                slot.Header = $"_{i + 1} {labels[filePath]}";
                slot.ToolTip = filePath;
                slot.Command = ViewModel.OpenRecentFileCommand;
                slot.CommandParameter = filePath;
                slot.Visibility = Visibility.Visible;
            }
            else
            {
                slot.Visibility = Visibility.Collapsed;
                // A hidden slot keeps no command or path from an earlier list.
                slot.Command = null;
                slot.CommandParameter = null;
            }
        }

        QuickRecentSeparator.Visibility = (quickRecentFiles.Count > 0).ToVisibility();
    }
}
