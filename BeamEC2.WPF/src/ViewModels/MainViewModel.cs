/*
 * The main window's view model routes the file menu to ProjectManager, opens the table and help
 * windows on the UI thread, and keeps the window title in step with the project. It also holds the
 * selected national annex. When a project loads, the annex is taken from the stored user
 * preference if the project has no load cases and no manual combinations; otherwise it comes from
 * the project's material. That annex is pushed into the model without regenerating load
 * combinations. When the user picks an annex, the setter updates the material, regenerates the
 * automatic load combinations and stores the annex's country code. The load path reads that stored
 * code back. A successful save through either save command shows a toast.
 */
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Model.Service;
using BeamEC2.Model.Serialization;
using BeamEC2.Utilities.Helpers;
using BeamEC2.WPF.Helpers;
using BeamEC2.WPF.Services;
using BeamEC2.WPF.Views.Help;
using BeamEC2.WPF.Views.Tables;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using Serilog;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using System.Reflection;
using System.Reactive.Linq;
using System.Windows;
using Akavache;
using ZalroNo.Update;
using Splat;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Messages;
using ToastNotifications.Position;
using Action = System.Action;
using Application = System.Windows.Application;

namespace BeamEC2.WPF.ViewModels;

public class MainViewModel : ViewModelBase
{
    /// <summary>
    /// Source of the current BeamModel, read for its concrete material and load cases; every change
    /// made here goes back through RefreshModel rather than by editing the model in place.
    /// </summary>
    private readonly ModelService _modelService;

    public ProjectManager ProjectManager { get; }

    public List<NationalAnnexViewModel> NationalAnnexes { get; }
    public NavigationViewModel NavigationViewModel { get; }
    public ResultService ResultService { get; }
    public ConcreteDesignService ConcreteDesignService { get; }

    /// <summary>
    /// FileOpenCommand awaits this only when it is called without a path; a null or blank answer
    /// means nothing is opened.
    /// </summary>
    public Interaction<Unit, string> FileOpen { get; } = new Interaction<Unit, string>(null);

    private readonly AutoLoadCombineService _autoLoadCombineService;
    private readonly TipsService _tipsService;

    /// <summary>
    /// Holds the list filtered to the *.beam-ec2 pattern. It is computed once at construction as
    /// the initial value, then recomputed on every ProjectLoaded emission.
    /// </summary>
    private readonly ObservableAsPropertyHelper<List<string>> _recentFiles;
    /// <summary>
    /// Backing field written both by the SelectedNationalAnnex setter and directly by the
    /// ProjectLoaded pipeline. The direct write skips the setter's regeneration and preference
    /// save.
    /// </summary>
    private NationalAnnexViewModel _selectedNationalAnnexViewModel;

    public MainViewModel(ModelService modelService,
        NavigationViewModel navigationViewModel,
        ProjectManager projectManager,
        ConcreteDesignService concreteDesignService,
        ResultService resultService,
        AutoLoadCombineService autoLoadCombineService,
        TipsService tipsService)
        : base("")
    {
        _modelService = modelService ?? throw new ArgumentNullException(nameof(modelService));
        ProjectManager = projectManager ?? throw new ArgumentNullException(nameof(projectManager));
        _autoLoadCombineService = autoLoadCombineService ?? throw new ArgumentNullException(nameof(autoLoadCombineService));
        ConcreteDesignService = concreteDesignService ?? throw new ArgumentNullException(nameof(concreteDesignService));
        NavigationViewModel = navigationViewModel ?? throw new ArgumentNullException(nameof(navigationViewModel));
        ResultService = resultService ?? throw new ArgumentNullException(nameof(resultService));
        _tipsService = tipsService ?? throw new ArgumentNullException(nameof(tipsService));
        // The dialog result is three-way. Null is cancel and does nothing. True saves first and
        // starts a new project only if the save went through, so cancelling the path prompt keeps
        // the current project. False discards the changes.
        FileNewCommand = CreateObservableCommand(async () =>
        {
            bool? isSaveChoice = await CommonInteractions.ShowYesNoCancel.Handle(("Save File", "Save changes before starting a new calculation?"));
            if (isSaveChoice.HasValue)
            {
                if (isSaveChoice.Value)
                {
                    var isSaved = await SaveAskingForAPathIfNeededAsync();
                    if (isSaved)
                    {
                        ProjectManager.NewProject();
                        Telemetry.TrackFeatureUsage("Project.New");
                    }
                }
                else
                {
                    ProjectManager.NewProject();
                    Telemetry.TrackFeatureUsage("Project.New");
                }
            }
        }, nameof(FileNewCommand), scheduler: RxSchedulers.MainThreadScheduler);

        // Enabled only while a project is loaded; canExecute is observed on the main thread
        // because it drives the bound menu state.
        FileSaveCommand = CreateObservableCommandWithResult(
            SaveAskingForAPathIfNeededAsync,
            nameof(FileSaveCommand),
            canExecute: ProjectManager.WhenAnyValue(x => x.IsProjectLoaded).ObserveOn(RxSchedulers.MainThreadScheduler));

        // Always prompts, even if the project already has a location. Returning false on a
        // cancelled prompt keeps the merged toast below from firing.
        FileSaveAsCommand = CreateObservableCommandWithResult(async () =>
        {
            string? location = await CommonInteractions.FileSaveAs.Handle(Unit.Default);
            if (!string.IsNullOrWhiteSpace(location))
            {
                ProjectManager.SaveProject(location);
                Telemetry.TrackFeatureUsage("Project.Saved");
                return true;
            }

            return false;
        }, nameof(FileSaveAsCommand));

        // Merge both save commands so toast appears regardless of which one was used
        Observable.Merge(
                FileSaveCommand.Where(x => x).Select(_ => Unit.Default),
                FileSaveAsCommand.Where(x => x).Select(_ => Unit.Default))
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => ShowInformationToast("File saved successfully."));

        // The parameter lets callers pass a path directly, for example from RecentFiles; a null or
        // blank path falls back to the interactive prompt.
        FileOpenCommand = CreateObservableCommand<string>(async fileName =>
        {
            if (string.IsNullOrWhiteSpace(fileName))
                fileName = await FileOpen.Handle(Unit.Default);


            if (!string.IsNullOrWhiteSpace(fileName))
            {
                try
                {
                    // Load failures are logged and reported, not rethrown, so a bad file leaves
                    // the command usable and the current project untouched as far as this code is
                    // concerned.
                    ProjectManager.LoadProject(fileName);
                    Telemetry.TrackFeatureUsage("Project.Opened");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to open project file: {FileName}", fileName);
                    await CommonInteractions.ShowFileNotOpened(fileName);
                }
            }
        }, nameof(FileOpenCommand), scheduler: RxSchedulers.MainThreadScheduler);
        FileExitCommand = CreateObservableCommand(() => { Application.Current.Shutdown(); }, nameof(FileExitCommand), scheduler: RxSchedulers.MainThreadScheduler);
        HelpLicenseTermsCommand = CreateObservableCommand(() =>
        {
            // The EULA is resolved next to the entry assembly. UseShellExecute lets the operating
            // system open the .txt with its default viewer instead of trying to run it as an
            // executable.
            Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"eula.txt")) { UseShellExecute = true });
        }, nameof(HelpLicenseTermsCommand));
        // Add error handling for the reactive command
        HelpLicenseTermsCommand.ThrownExceptions.Subscribe(ex =>
        {
            Log.Error(ex.Message);
            // Show error message to user
            CommonInteractions.HandleErrorAsync(ex);
        });

        // These commands create WPF windows, which must be built on the UI thread, hence the
        // main-thread scheduler.
        OpenSectionalForcesTableCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<SectionalForcesWindow>(), nameof(OpenSectionalForcesTableCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenRequiredReinforcementTableCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<ReinforcementWindow>(), nameof(OpenRequiredReinforcementTableCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenUtilizationRatiosTableCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<UtilizationWindow>(), nameof(OpenUtilizationRatiosTableCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenULSResultsTableCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<ULSResultsTableWindow>(), nameof(OpenULSResultsTableCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenSLSResultsTableCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<SLSResultsTableWindow>(), nameof(OpenSLSResultsTableCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenReportGeneratorCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<ReportGeneratorWindow>(), nameof(OpenReportGeneratorCommand), scheduler: RxSchedulers.MainThreadScheduler);
        OpenSectionManagerCommand = CreateObservableCommand(() => WindowManager.ShowSingleWindow<SectionManagerWindow>(), nameof(OpenSectionManagerCommand), scheduler: RxSchedulers.MainThreadScheduler);

        HelpReleaseNotesCommand = CreateObservableCommand(() => { WindowManager.ShowSingleWindow<ReleaseNotesWindow>(); }, nameof(HelpReleaseNotesCommand), scheduler: RxSchedulers.MainThreadScheduler);
        HelpAboutCommand = CreateObservableCommand(() => { WindowManager.ShowSingleWindow<AboutWindow>(); }, nameof(HelpAboutCommand), scheduler: RxSchedulers.MainThreadScheduler);
        HelpLicenseCommand = CreateObservableCommand(() => { WindowManager.ShowSingleWindow<LicenseWindow>(); }, nameof(HelpLicenseCommand), scheduler: RxSchedulers.MainThreadScheduler);
        ShowTipsCommand = CreateObservableCommand(async () => await _tipsService.EnableTips(), nameof(ShowTipsCommand));

        // Subscribe to project manager window title changes to update main window title
        ProjectManager.MainWindowTitle
            .StartWith(string.Empty)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(title =>
            {
                // For example, a title "Bridge" becomes "Beam EC2 - Bridge", and a blank title
                // gives just "Beam EC2". StartWith(string.Empty) sets the plain title before the
                // first real emission. SetCurrentValue changes the value without replacing any
                // binding on TitleProperty. MainWindow may still be null early on, hence the
                // null-conditional.
                var newTitle = string.IsNullOrWhiteSpace(title) ? "Beam EC2" : $"Beam EC2 - {title}";
                Application.Current.MainWindow?.SetCurrentValue(Window.TitleProperty, newTitle);
            })
            .Subscribe(_ => { }, ex => Log.Error(ex.Message));
        // Order matters. Index 0 is the fallback whenever no annex can be resolved. Preference
        // matching uses Country with FirstOrDefault, so when codes repeat, the earliest entry in
        // this list wins.
        NationalAnnexes =
        [
            new NationalAnnexViewModel("General", "EU", GeneralNationalAnnex.Instance),
            new NationalAnnexViewModel("Sweden, EKS 10", "SE", SwedishNationalAnnexEKS10.Instance),
            new NationalAnnexViewModel("Sweden, EKS 11", "SE", SwedishNationalAnnexEKS11.Instance),
            new NationalAnnexViewModel("Sweden, EKS 12", "SE", SwedishNationalAnnexEKS12.Instance),
            new NationalAnnexViewModel("Sweden, BFS 2024:6", "SE", SwedishNationalAnnexBFS2024_6.Instance),
            new NationalAnnexViewModel("Norway", "NO", NorwegianNationalAnnex2018.Instance),
        ];

        // The recent-files list refreshes only on ProjectLoaded, so a save to a new path alone
        // does not update it here.
        _recentFiles = ProjectManager.ProjectLoaded
            .Select(_ => MostRecentUsedFileService.GetMostRecentDocs("*.beam-ec2"))
            .ToProperty(this, nameof(RecentFiles), MostRecentUsedFileService.GetMostRecentDocs("*.beam-ec2"));

        // Keyed by the singleton annex instances. ToDictionary would throw if one instance were
        // listed twice, and lookups for an annex not in the list throw KeyNotFoundException, which
        // the catch below turns into index 0.
        var nationalAnnexDictionary = NationalAnnexes.ToDictionary(x => x.NationalAnnex, x => x);

        ProjectManager.ProjectLoaded
            .SelectMany(async proj =>
            {
                try
                {
                    // An empty project has nothing tied to an annex yet, so the user's stored
                    // preference applies. A project with content keeps the annex saved in its
                    // material.
                    if (proj.LoadCases.Count == 0 && proj.ManualLoadCombinations.Count == 0)
                    {
                        // Akavache's GetOrCreateObject stores "General" if the key is absent.
                        // "General" matches no Country value ("EU", "SE", "NO"), so that case
                        // resolves through the ?? to index 0.
                        var savedName = await CacheDatabase.UserAccount
                            .GetOrCreateObject("UserPreferences.DefaultNationalAnnex", () => "General");
                        return NationalAnnexes.FirstOrDefault(na => na.Country == savedName)
                               ?? NationalAnnexes[0];
                    }
                    // Throws if the project's annex instance is not one of the listed singletons;
                    // the catch handles that.
                    return nationalAnnexDictionary[proj.Material.NationalAnnex];
                }
                catch (Exception ex)
                {
                    // Covers both cache read failures and unknown annexes, so a load always ends
                    // with some annex selected.
                    this.Log().Warn(ex, "Failed to load national annex preference, defaulting to General");
                    return NationalAnnexes[0];
                }
            })
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Do(annexViewModel =>
            {
                // Sets the field and raises the notification by hand so the UI updates without
                // running the setter's regeneration and preference write on every load.
                _selectedNationalAnnexViewModel = annexViewModel;
                this.RaisePropertyChanged(nameof(SelectedNationalAnnex));

                // Reference comparison matches the singleton design. It skips a model refresh when
                // the model already uses this annex, which is the normal case for a project opened
                // with its own annex.
                if (!ReferenceEquals(_modelService.BeamModel.ConcreteMaterial.NationalAnnex, annexViewModel.NationalAnnex))
                {
                    var updatedConcreteMaterial = _modelService.BeamModel.ConcreteMaterial.UpdateWith(
                        nationalAnnex: new Optional<INationalAnnex>(annexViewModel.NationalAnnex));

                    _modelService.RefreshModel(
                        concrete: updatedConcreteMaterial);
                }
            })
            .Subscribe();
    }

    public ReactiveCommand<Unit, Unit> FileNewCommand { get; }
    public ReactiveCommand<string, Unit> FileOpenCommand { get; }
    public ReactiveCommand<Unit, bool> FileSaveCommand { get; }
    public ReactiveCommand<Unit, bool> FileSaveAsCommand { get; }
    public ReactiveCommand<Unit, Unit> FileExitCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenSectionalForcesTableCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenRequiredReinforcementTableCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenUtilizationRatiosTableCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenULSResultsTableCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenSLSResultsTableCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenReportGeneratorCommand { get; }
    public ReactiveCommand<Unit, Unit> OpenSectionManagerCommand { get; }
    public ReactiveCommand<Unit, Unit> HelpAboutCommand { get; }
    public ReactiveCommand<Unit, Unit> HelpLicenseCommand { get; }
    public ReactiveCommand<Unit, Unit> HelpLicenseTermsCommand { get; }
    public ReactiveCommand<Unit, Unit> HelpReleaseNotesCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowTipsCommand { get; }

    public List<string> RecentFiles => _recentFiles.Value;

    public NationalAnnexViewModel SelectedNationalAnnex
    {
        get => _selectedNationalAnnexViewModel;
        set
        {
            // RaiseAndSetIfChanged only suppresses the notification for an unchanged value;
            // everything below still runs. A null value throws at value.NationalAnnex, so bindings
            // must supply an entry from NationalAnnexes.
            this.RaiseAndSetIfChanged(ref _selectedNationalAnnexViewModel, value);

            var updatedConcreteMaterial = _modelService.BeamModel.ConcreteMaterial.UpdateWith(
                nationalAnnex: new Optional<INationalAnnex>(value.NationalAnnex));

            // Partial factors depend on the annex, so automatic load cases, combinations and
            // envelopes are rebuilt from the current load cases under the new annex.
            var updatedAutoLoadCombinations = _autoLoadCombineService.GetAutoGeneratedLoadCombinations(
                _modelService.BeamModel.LoadCases,
                value.NationalAnnex);

            // Material and all three load collections go in one RefreshModel call, so the model is
            // updated together rather than in separate steps with an old annex or old combinations
            // in between.
            _modelService.RefreshModel(
                concrete: updatedConcreteMaterial,
                loadCases: new Optional<IReadOnlyCollection<LoadCase>>(updatedAutoLoadCombinations.LoadCases),
                loadCombinations: new Optional<IReadOnlyCollection<LoadComb>>(updatedAutoLoadCombinations.LoadCombinations),
                envelopeCombinations: new Optional<IReadOnlyCollection<EnvelopeCombination>>(updatedAutoLoadCombinations.EnvelopeCombinations));

            // Track material change
            _ = Task.Run(() => Telemetry.TrackFeatureUsage("Material.NationalAnnexChanged", new Dictionary<string, string>
            {
                ["NationalAnnex"] = value.NationalAnnex.Name
            }));

            // Save preference in background without blocking the UI
            _ = Task.Run(async () =>
            {
                try
                {
                    // Stores Country, not the display name, because the load path matches the
                    // preference against Country.
                    await CacheDatabase.UserAccount.InsertObject("UserPreferences.DefaultNationalAnnex", value.Country);
                }
                catch (Exception ex)
                {
                    this.Log().Warn(ex, "Failed to save national annex preference");
                }
            });
        }
    }

    /// <summary>
    /// Builds a new Notifier on each call, anchored 10 px in from the bottom-left of the main
    /// window and 180 px wide. The message lasts two seconds unless a lifetime is given, and this
    /// notifier shows at most one message at a time.
    /// </summary>
    public static void ShowInformationToast(string message, TimeSpan? notificationLifetime = null)
    {
        var notifier = new Notifier(cfg =>
        {
            cfg.PositionProvider = new WindowPositionProvider(
                parentWindow: Application.Current.MainWindow,
                corner: Corner.BottomLeft,
                offsetX: 10,
                offsetY: 0);

            cfg.DisplayOptions.Width = 180;
            cfg.LifetimeSupervisor = new ToastNotifications.Lifetime.TimeAndCountBasedLifetimeSupervisor(notificationLifetime ?? TimeSpan.FromSeconds(2), ToastNotifications.Lifetime.MaximumNotificationCount.FromCount(1));
            // Toasts are WPF elements, so they are marshalled onto the application dispatcher even
            // when the caller is on another thread.
            cfg.Dispatcher = Application.Current.Dispatcher;
        });

        notifier.ShowInformation(message);
    }

    /// <summary>
    /// Shared by FileNewCommand and FileSaveCommand. It returns false only when the user cancels
    /// the path prompt. Exceptions from SaveProject are not caught here and reach the calling
    /// command.
    /// </summary>
    private async Task<bool> SaveAskingForAPathIfNeededAsync()
    {
        // With no stored location, the project has never been saved, so a path is requested.
        // Otherwise the project is saved in place.
        if (string.IsNullOrEmpty(ProjectManager.FileLocation))
        {
            var saveLocation = await CommonInteractions.FileSaveAs.Handle(Unit.Default);
            if (string.IsNullOrWhiteSpace(saveLocation))
                return false;

            ProjectManager.SaveProject(saveLocation);
        }
        else
        {
            ProjectManager.SaveProject();
        }

        // Reached only after a save call returned, so telemetry counts completed saves and never
        // cancelled prompts.
        Telemetry.TrackFeatureUsage("Project.Saved");
        return true;
    }
}
