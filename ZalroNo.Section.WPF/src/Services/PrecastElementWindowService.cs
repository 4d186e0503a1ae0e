using System.IO;
using System.Reactive.Linq;
using System.Windows;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ZalroNo.Section.WPF.Windows;
using ZalroNo.Telemetry;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// The one keep open <see cref="PrecastElementWindow"/> for the application (8.152). It
/// opens it to where it was, a project on disk or the starter, and brings the existing
/// one forward rather than opening a second. The project is preserved across an app
/// restart the way the open project's is, by the same confirmation and close and restore
/// the main window keeps for its own.
/// </summary>
public sealed class PrecastElementWindowService
{
    /// <summary>The application scoped services the window's project page needs and no other throwaway scope holds.</summary>
    private static readonly Type[] SharedWithTheApp =
    [
        typeof(ITelemetryService),
        typeof(IAppSettingsService),
        typeof(IDialogHostService),
        typeof(IToastService),
        typeof(SteelGradeService),
        typeof(ReinforcementGradeCatalog),
        typeof(FeedbackLauncher)
    ];

    /// <summary>One page model field set wrapped as a <see cref="ReactiveUI.IScreen"/> the factories need no routing of.</summary>
    private sealed class NoRouting : IScreen
    {
        /// <summary>
        /// The factories only need an IScreen to build pages; this router is never navigated.
        /// </summary>
        public RoutingState Router { get; } = new RoutingState();
    }

    private readonly Func<PrecastWindowOpening, PrecastElementWindow> _windowFor;

    private readonly IAppSettingsService _settings;

    private PrecastElementWindow? _window;

    public PrecastElementWindowService(
        Func<PrecastWindowOpening, PrecastElementWindow> windowFor,
        IAppSettingsService settings)
    {
        // Both are required up front, so a bad registration fails at construction rather than on
        // the first Open.
        ArgumentNullException.ThrowIfNull(windowFor);
        ArgumentNullException.ThrowIfNull(settings);
        _windowFor = windowFor;
        _settings = settings;
    }

    /// <summary>The open window, or null when it is shut. The app's close and restart checks read this.</summary>
    public PrecastElementWindow? OpenWindow => _window;

    /// <summary>
    /// The page model a window opens over, built from the application's services and the
    /// window's own error dialogs and toasts.
    /// </summary>
    public static Func<IErrorDialogService, IToastService, PrecastElementWindowViewModel> ViewModels(IServiceProvider services, PrecastWindowOpening opening)
    {
        // Services are resolved each time the returned function runs, so every window gets its own
        // view model and its own SectionPrecastMemberRunner.
        return (dialogs, toasts) => new PrecastElementWindowViewModel(
            new SectionPrecastMemberRunner(),
            services.GetRequiredService<ITelemetryService>(),
            services.GetRequiredService<IFileDialogService>(),
            dialogs,
            services.GetRequiredService<ICoordinateConventionSource>(),
            services.GetRequiredService<ISectionDrawingReader>(),
            RxSchedulers.MainThreadScheduler,
            services.GetRequiredService<IAppSettingsService>(),
            services.GetRequiredService<IPrecastSettingsService>(),
            opening,
            services.GetRequiredService<EditGate>(),
            new StrandPatternServices(
                services.GetRequiredService<StrandPatternLibraryService>(),
                services.GetRequiredService<IFileDialogService>(),
                toasts,
                services.GetRequiredService<StrandPatternUsageService>()),
            services.GetRequiredService<ConcreteGradeCatalog>(),
            MemberSectionPagesOver(services));
    }

    /// <summary>
    /// The design page models the Design page hosts, built over a service scope of their
    /// own that shares the application's instance of each service in
    /// <see cref="SharedWithTheApp"/>. The scope is disposed together with the pages.
    /// </summary>
    public static Func<MemberSectionPages> MemberSectionPagesOver(IServiceProvider app)
    {
        return () =>
        {
            // A new collection on every call gives each set of pages its own StateStore and core
            // services. The EditGate alone is taken from the app, so one gate covers both windows.
            var window = new ServiceCollection().AddSectionCoreServices(_ => app.GetRequiredService<EditGate>());
            // Use the application's own instance of each shared service in place of the
            // duplicate the core registration adds.
            foreach (var shared in SharedWithTheApp)
            {
                // A service registered as an existing instance is not disposed by the provider
                // that holds it. Disposing this provider with the pages therefore leaves the app's
                // shared instances alive.
                window.Replace(ServiceDescriptor.Singleton(shared, app.GetRequiredService(shared)));
            }

            PageViewModelFactories.AddPageViewModelFactories(window);

            var provider = window.BuildServiceProvider();
            var screen = new NoRouting();
            var store = provider.GetRequiredService<StateStore>();

            // Reinforcement and shear pages share one NoRouting screen. The preview gets the
            // reinforcement page's segment as a one-value sequence, so it always acts as if that
            // page were current.
            var reinforcement = provider.GetRequiredService<Func<IScreen, ReinforcementViewModel>>()(screen);

            // Ended with the window by the holder's Dispose, along with the service provider.
            var visualization = new SectionVisualizationViewModel(
                store,
                new NoPopOut(), // this window has no popout service; its preview is not popped out
                provider.GetRequiredService<IConcreteSectionProvider>(),
                provider.GetRequiredService<ILoadCaseSelectionService>(),
                Observable.Return(reinforcement.UrlPathSegment),
                provider.GetRequiredService<IStressResultsProvider>(),
                provider.GetRequiredService<IDesignCheckRunProvider>(),
                provider.GetRequiredService<ISelectedCaseBendingProvider>(),
                provider.GetRequiredService<IReinforcementValidityProvider>(),
                provider.GetRequiredService<ICoverAdequacyService>(),
                provider.GetRequiredService<ITelemetryService>(),
                provider.GetRequiredService<IAppSettingsService>());

            var slabPrestress = new SlabPrestressViewModel(
                store,
                provider.GetRequiredService<ICoverAdequacyService>(),
                provider.GetRequiredService<IReinforcementValidityProvider>(),
                provider.GetRequiredService<ICoordinateConventionSource>(),
                provider.GetRequiredService<IConcreteSectionProvider>());

            var slabReinforcement = new SlabReinforcementViewModel(
                store,
                provider.GetRequiredService<IDesignCheckRunProvider>(),
                provider.GetRequiredService<ICoordinateConventionSource>(),
                provider.GetRequiredService<ICoverAdequacyService>());

            // The CompositeDisposable disposes the preview first and then the provider with
            // everything it created.
            return new MemberSectionPages(
                store,
                reinforcement,
                provider.GetRequiredService<Func<IScreen, ShearReinforcementViewModel>>()(screen),
                slabPrestress,
                slabReinforcement,
                visualization,
                provider.GetRequiredService<ReinforcementGradeCatalog>(),
                new System.Reactive.Disposables.CompositeDisposable(visualization, provider));
        };
    }

    /// <summary>
    /// Opens the window where it was last left (open project or the starter), or brings
    /// the already open one forward. The toolbar and the menu item both call this (8.152).
    /// </summary>
    public void Open()
    {
        var open = _window;
        if (open is not null)
        {
            BringForward(open);
            return;
        }

        // Only a first open reads the starter setting; an open window is brought forward
        // unchanged.
        Open(PrecastWindowOpening.First(ExamplePath, _settings.PrecastStarterLeft));
    }

    /// <summary>Opens the one window over an opening, or brings the open one forward. The single path, so a shortcut cannot open a second copy.</summary>
    private void Open(PrecastWindowOpening opening)
    {
        // The field is read once so the check and BringForward act on the same window.
        var open = _window;
        if (open is not null)
        {
            BringForward(open);
            return;
        }

        // Only the failure path clears the cursor here; on success it is left to UntilRendered.
        WaitCursor.Show();
        try
        {
            var window = _windowFor(opening);
            // The field is set before Show, so an Open arriving during Show brings this window
            // forward instead of building a second.
            _window = window;
            window.Closed += OnWindowClosed;
            WaitCursor.UntilRendered(window);
            window.Show();
        }
        catch
        {
            WaitCursor.Clear();
            throw;
        }
    }

    /// <summary>Opens the one window and loads the project at <paramref name="path"/> into it, or into the already open one (8.165). A recent project on the main window is the caller.</summary>
    public Task OpenFileAsync(string path)
    {
        // When a window is already open the NewProject opening is unused, and the file loads into
        // that window. Either way Open leaves _window set or throws, so the null-forgiving
        // operator holds.
        Open(new PrecastWindowOpening.NewProject());
        return _window!.ViewModel.OpenFileAsync(path);
    }

    /// <summary>The shipped example asset, beside the application's other assets under Examples (8.155).</summary>
    public static string ExamplePath { get; } =
        Path.Combine(AppContext.BaseDirectory, "Examples", "Precast Element example.aspe");

    /// <summary>The project a keep open window that had nothing sensible to open starts over, the shipped example read now (8.157).</summary>
    public static PrecastProject Starter() => PrecastElementWindowViewModel.ReadExampleAsync(ExamplePath).GetAwaiter().GetResult();

    /// <summary>
    /// Opens the window over the example project, read now or on <c>Loaded</c> for a window
    /// that opens on its own, or brings it to the example of an open window that holds no
    /// project yet (8.155). It never touches a project already open.
    /// </summary>
    public async Task OpenExampleAsync()
    {
        PrecastProject? example = null;

        // The example is read up front only when no window exists, so a new window opens straight
        // over it.
        if (_window is null)
        {
            example = await PrecastElementWindowViewModel.ReadExampleAsync(ExamplePath);
        }

        // With a window already open, or an empty read, the example is loaded through the window's
        // view model instead.
        if (example is not null)
        {
            Open(new PrecastWindowOpening.Example(example, ExamplePath));
            return;
        }

        Open(new PrecastWindowOpening.NewProject());
        await _window!.ViewModel.OpenExampleAsync(ExamplePath);
    }

    /// <summary>
    /// Shows the confirmation only while the window is open, so the other window's close
    /// prompts only for that window.
    /// True when closing may go on or the window is not open.
    /// </summary>
    public Task<bool> ConfirmCloseAsync()
    {
        var window = _window;
        // With no window open, nothing blocks the app's close.
        if (window is null) return Task.FromResult(true);

        // The window is brought forward first so the user sees which window is asking.
        BringForward(window);
        return window.ConfirmCloseAsync();
    }

    /// <summary>
    /// Asks the application's restart check about the window and gives back what restarting
    /// would lose, or <see cref="PrecastElementOnRestart.KeptOpen"/> when the user
    /// declined to go on, or <see cref="PrecastElementOnRestart.NotOpen"/> when it is not open.
    /// </summary>
    public async Task<PrecastElementOnRestart> CloseForRestartAsync()
    {
        var window = _window;
        if (window is null) return new PrecastElementOnRestart.NotOpen();
        // A declined prompt leaves the window open and tells the restart check to stop.
        if (!await ConfirmCloseAsync()) return new PrecastElementOnRestart.KeptOpen();

        return new PrecastElementOnRestart.Closed(new ResumedPrecastElement(window.ViewModel.FilePath));
    }

    /// <summary>Restores a window the user has minimised rather than one that is on screen already.</summary>
    private static void BringForward(Window window)
    {
        // Only a minimised window changes state; a maximised one stays maximised.
        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        window.Activate();
    }

    private void OnWindowClosed(object? sender, EventArgs e)
    {
        // Any precast window that closes is unhooked. The field is cleared only when the sender is
        // the current window, so a late Closed from an earlier window cannot orphan a newer one.
        if (sender is PrecastElementWindow window) window.Closed -= OnWindowClosed;
        if (ReferenceEquals(_window, sender)) _window = null;
    }
}
