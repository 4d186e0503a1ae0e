using System.ComponentModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.WPF.Controls;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.Services;
using DesktopControls = ZalroNo.Desktop.Controls;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;
using Unit = System.Reactive.Unit;
using ReactiveObject = ReactiveUI.ReactiveObject;
using Window = System.Windows.Window;

namespace ZalroNo.Section.WPF.Windows;

/// <summary>
/// The precast element editor window. It owns its own state (a
/// <see cref="PrecastElementWindowViewModel"/> around its own store);
/// undo / redo, save / open / the unsaved-changes prompt and the title are all relative to it.
/// </summary>
/// <remarks>
/// The window has its own toast stack, its own error-dialog host and its own feedback button;
/// the application settings (including the remembered window placement) are shared.
/// </remarks>
public partial class PrecastElementWindow : ShellWindow
{
    private readonly IAppSettingsService _appSettings;

    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

    /// <summary>A confirmed close must pass through the permit exactly once.</summary>
    private bool _closeConfirmed;

    /// <summary>
    /// Set in OnClosed before anything else. The deferred close prompt, the ContentRendered handler
    /// and the placement capture all check it, so none of them acts on a closed window.
    /// </summary>
    private bool _closed;

    /// <summary>
    /// Creates the window around the view model a host supplies. The error-dialog service is the
    /// window's own and the toast service its toast stack; both are handed to
    /// <paramref name="viewModelFor"/> to build the view model.
    /// </summary>
    public PrecastElementWindow(
        Func<IErrorDialogService, IToastService, PrecastElementWindowViewModel> viewModelFor,
        IAppSettingsService appSettings)
    {
        ArgumentNullException.ThrowIfNull(viewModelFor);
        ArgumentNullException.ThrowIfNull(appSettings);
        _appSettings = appSettings;

        InitializeComponent();
        // This runs after InitializeComponent so the stored size overrides the XAML size. It runs
        // before the window is shown so a Manual startup location still takes effect.
        ApplySavedWindowPlacement();

        var toasts = new ToastService();
        Toasts.Bind(toasts);
        BlockedAddToast.SetService(this, toasts);

        ViewModel = viewModelFor(new Services.ErrorDialogService(() => RootDialogHost), toasts);
        View.ViewModel = ViewModel;

        // The title follows the project session.
        ViewModel.WhenAnyValue(x => x.WindowTitle)
            .Subscribe(title => Title = title)
            .DisposeWith(_subscriptions);

        // Each board is handed back at Loaded priority, which is after the dispatcher's pending
        // layout work rather than inside the Boards notification.
        ViewModel.Runs.Boards
            .Subscribe(board => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => ViewModel.Runs.Shown(board))))
            .DisposeWith(_subscriptions);

        var feedback = new FeedbackForm(() => RootDialogHost, "ZalroNo Section Feedback",
            App.Services.GetRequiredService<IConfiguration>()[FeedbackForm.EndpointKey]);
        View.FeedbackButton.Click += async (_, _) =>
        {
            // The attachment is taken at click time, so it reflects the editor as it is when
            // feedback is opened.
            var (definition, image) = ViewModel.FeedbackAttachment();
            await feedback.ShowAsync(
                definition,
                image,
                FeedbackPrefill.Blank);
        };

        // Both of these read ViewModel, so they must come after it is assigned.
        BindShortcuts();
        WireWindowStateCapture();

        // Shown once the window is on screen, unless it has already closed.
        ContentRendered += (_, _) =>
        {
            // ReSharper disable once HeapView.ClosureAllocation
            if (!_closed) ViewModel.Shown();
        };

        Closing += OnWindowClosing;
    }

    public PrecastElementWindowViewModel ViewModel { get; }

    /// <summary>
    /// Closes the window after the unsaved-changes prompt. <c>true</c> when the window closed or
    /// was already closed; a cancelled prompt reports <c>false</c>.
    /// </summary>
    public async Task<bool> ConfirmCloseAsync()
    {
        // An already closed window counts as closed, so callers need not track it.
        if (_closed) return true;

        if (!await ViewModel.ConfirmCloseAsync()) return false;

        // This is set before Close so OnWindowClosing lets this close through instead of prompting
        // a second time.
        _closeConfirmed = true;
        Close();
        return true;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Flagged first, so a pending prompt or state capture no longer acts on this window.
        _closed = true;

        // Toasts, subscriptions and the view model are released after the base close. The view
        // model goes last, once nothing subscribed to it can still fire.
        base.OnClosed(e);

        Toasts.Unbind();
        _subscriptions.Dispose();
        ViewModel.Dispose();
    }

    private async void OnWindowClosing(object? sender, CancelEventArgs e)
    {
        // With nothing unsaved, or a close already confirmed, the close proceeds without a prompt.
        if (_closeConfirmed || !ViewModel.Store.HasUnsavedChanges) return;

        // This must be set before the first await: once the handler yields, Closing has already
        // returned and a later Cancel is ignored.
        e.Cancel = true;

        // Deferred: a dialog cannot be shown from within Closing (re-entrancy).
        await Dispatcher.Yield();
        // The window may have closed some other way during the yield.
        if (_closed) return;

        // The result is ignored; a cancelled prompt leaves the window open.
        await ConfirmCloseAsync();
    }

    /// <summary>
    /// The editor's own accelerators: new, open, save, save as, undo, and redo on both
    /// <c>Ctrl+Y</c> and <c>Ctrl+Shift+Z</c>.
    /// </summary>
    private void BindShortcuts()
    {
        // The dialog host yields - see ShellKeyboardExtensions.ShortcutKeys.
        var keys = RootDialogHost.ShortcutKeys(this);

        Shortcut(keys, Key.N, ModifierKeys.Control, ViewModel.NewProjectCommand);
        Shortcut(keys, Key.O, ModifierKeys.Control, ViewModel.OpenCommand);
        Shortcut(keys, Key.S, ModifierKeys.Control, ViewModel.SaveCommand);
        // ReSharper disable once HeapView.BoxingAllocation
        Shortcut(keys, Key.S, ModifierKeys.Control | ModifierKeys.Shift, ViewModel.SaveAsCommand);
        // ReSharper disable once HeapView.BoxingAllocation
        Shortcut(keys, Key.Z, ModifierKeys.Control, ViewModel.UndoCommand);
        // ReSharper disable once HeapView.BoxingAllocation
        Shortcut(keys, Key.Y, ModifierKeys.Control, ViewModel.RedoCommand);
        // Shortcut matches modifiers exactly, so Ctrl+Shift+Z never also fires Undo, just as
        // Ctrl+Shift+S never fires Save.
        Shortcut(keys, Key.Z, ModifierKeys.Control | ModifierKeys.Shift, ViewModel.RedoCommand);
    }

    /// <summary>Executes <paramref name="command"/> for exactly this combination, marking it handled.</summary>
    private void Shortcut(
        IObservable<KeyEventArgs> keys,
        Key key,
        ModifierKeys modifiers,
        ReactiveCommand<Unit, Unit> command)
    {
        // ReSharper disable once HeapView.ObjectAllocation, HeapView.BoxingAllocation
        keys
            .Where(e => e.Key == key && Keyboard.Modifiers == modifiers)
            .Do(e => e.Handled = true)
            .Select(_ => Unit.Default)
            .InvokeCommand(command)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Restores the window's remembered placement before it is first shown. A stored position is
    /// only used when it still lies on the virtual screen; with no stored position, or when it was
    /// maximized, the window opens maximized.
    /// </summary>
    private void ApplySavedWindowPlacement()
    {
        var saved = _appSettings.PrecastWindowState;
        Width = saved.Width;
        Height = saved.Height;

        // A stored position is dropped when the window would lie wholly off the virtual screen.
        // For example, left -3000 and width 800 end at -2200, left of a screen starting at 0. The
        // size is still kept.
        if (saved is { Left: { } left, Top: { } top } && RectIntersectsVirtualScreen(left, top, saved.Width, saved.Height))
        {
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
        }

        // A missing Left means no placement was ever stored. A stored but off-screen position is
        // not maximized; it only falls back to the XAML startup location.
        if (saved.IsMaximized || saved.Left is null)
        {
            WindowState = WindowState.Maximized;
        }
    }

    /// <summary>
    /// Captures the window's bounds and maximized state whenever its size, position or state
    /// changes - throttled, and only while the window is open and not minimized - and hands them
    /// to the settings service.
    /// </summary>
    private void WireWindowStateCapture()
    {
        // Only the last event of a burst is kept, after 400 ms without changes, so a drag writes
        // once. Throttle emits on a timer thread, hence the switch to the UI thread before window
        // properties are read.
        Observable.Merge(
                this.Events().SizeChanged.Select(_ => Unit.Default),
                this.Events().LocationChanged.Select(_ => Unit.Default),
                this.Events().StateChanged.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(400))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Where(_ => !_closed && WindowState is not WindowState.Minimized)
            .Subscribe(_ => _appSettings.SetPrecastWindowState(CaptureWindowState()))
            .DisposeWith(_subscriptions);
    }

    private WindowStateSettings CaptureWindowState()
    {
        // While maximized, Left/Top/Width/Height describe the maximized frame. RestoreBounds keeps
        // the normal bounds the window returns to.
        Rect bounds = WindowState is WindowState.Maximized
            ? RestoreBounds
            : new Rect(Left, Top, Width, Height);

        // The record copy keeps any other stored settings unchanged.
        return _appSettings.PrecastWindowState with
        {
            IsMaximized = WindowState is WindowState.Maximized,
            Left = bounds.Left,
            Top = bounds.Top,
            Width = bounds.Width,
            Height = bounds.Height
        };
    }

    /// <summary>Whether the given rectangle overlaps the virtual screen at all.</summary>
    private static bool RectIntersectsVirtualScreen(double left, double top, double width, double height)
    {
        double screenLeft = SystemParameters.VirtualScreenLeft;
        double screenTop = SystemParameters.VirtualScreenTop;
        double screenRight = screenLeft + SystemParameters.VirtualScreenWidth;
        double screenBottom = screenTop + SystemParameters.VirtualScreenHeight;

        // The inequalities are strict, so a rectangle that only touches an edge does not count.
        // With a screen spanning 0 to 1920, a left of 1920 is off-screen.
        return left < screenRight && left + width > screenLeft && top < screenBottom && top + height > screenTop;
    }
}
