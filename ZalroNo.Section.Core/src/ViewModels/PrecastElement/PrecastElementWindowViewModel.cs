using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Desktop;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.ViewModels.Geometry.Import;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Member;
using ZalroNo.Section.PrefabCatalog;
using ZalroNo.Telemetry;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZalroNo.Section.Core.Export;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>The precast element window: a project of members, their runs, and the file the project is kept in.</summary>
public sealed partial class PrecastElementWindowViewModel : ReactiveObject, IDisposable
{
    /// <summary>How long a batch may run before its progress bar is shown.</summary>
    public static readonly TimeSpan ProgressAfter = TimeSpan.FromSeconds(1);

    /// <summary>How long a batch may run before the elapsed time is shown.</summary>
    public static readonly TimeSpan ElapsedAfter = TimeSpan.FromSeconds(2);

    private static readonly TimeSpan ProgressTick = TimeSpan.FromMilliseconds(250);

    private readonly IPrecastMemberRunner _runner;
    private readonly ITelemetryService _telemetry;
    private readonly IResultsWorkbookWriter _resultsWorkbook = new ResultsWorkbookWriter();
    private readonly IFileDialogService _files;
    private readonly StrandPatternServices _strandPatterns;
    private readonly ConcreteGradeCatalog _grades;
    private readonly Func<MemberSectionPages>? _memberSectionPages;
    private readonly IErrorDialogService _dialogs;
    private readonly IAppSettingsService _settings;
    private readonly IPrecastSettingsService _precastSettings;

    /// <summary>
    /// The scheduler the picker's rung answers land on, injected so a test can drive them under a
    /// test scheduler.
    /// </summary>
    private readonly IScheduler _rungsLandOn;

    private readonly CompositeDisposable _subscriptions = new();
    private readonly Dictionary<Guid, MemberTabViewModel> _memberTabs = new();

    /// <summary>
    /// The member to select once its tab arrives - an added member, a copy, or the neighbour of a
    /// removed one.
    /// </summary>
    private Guid? _selectOnArrival;

    /// <summary>True when the arriving member opens on its length - a copy does, a new member does not.</summary>
    private bool _selectLengthOnArrival;

    /// <summary>The file the project was opened from or last saved to; null while it is untitled.</summary>
    private string? _filePath;

    private bool _shown;

    /// <summary>The board last shown.</summary>
    private PrecastRunBoard? _onScreen;

    /// <summary>The member a picked prefab is written onto, when the picker was opened from one of its tabs.</summary>
    private Guid? _profileTarget;

    /// <summary>The coordinate conventions the picker is built with.</summary>
    private readonly ICoordinateConventionSource _conventions;

    private SectionPickerViewModel? _picker;

    /// <summary>True while a project is being loaded, so the load is not read as an edit that raises the strand cover note.</summary>
    private bool _loading;

    /// <summary>When the batch on screen began, so the next reading can tell whether it belongs to the same batch.</summary>
    private long? _batchStartedAt;

    /// <summary>The clock the elapsed time of a batch is counted on.</summary>
    public TimeProvider Clock { get; init; } = TimeProvider.System;

    /// <summary>True while the strand cover note shows and strands raised it.</summary>
    public bool ShowsStrandCoverNoteAtStrands => _showsStrandCoverNoteAtStrandsHelper.Value;

    /// <summary>The same note for when the steel that raised it is a bar.</summary>
    public bool ShowsStrandCoverNoteAtBars => _showsStrandCoverNoteAtBarsHelper.Value;

    /// <summary>True while the project has its strand cover and spacing checks switched off.</summary>
    public bool StrandChecksAreOff => _strandChecksAreOffHelper.Value;

    /// <summary>True while the strand cover note shows.</summary>
    [Reactive] private bool _showsStrandCoverNote;

    /// <summary>What kind of steel raised the note last.</summary>
    [Reactive] private PlacedSteelKind _strandCoverNoteRaisedBy;

    private readonly ObservableAsPropertyHelper<bool> _showsStrandCoverNoteAtStrandsHelper;

    private readonly ObservableAsPropertyHelper<bool> _showsStrandCoverNoteAtBarsHelper;
    private readonly ObservableAsPropertyHelper<bool> _strandChecksAreOffHelper;

    /// <summary>True once the open batch has run long enough to show its progress.</summary>
    [Reactive] private bool _showsRunProgress;

    /// <summary>How far the open batch has got.</summary>
    /// <remarks>
    /// Within one batch the share is the largest reached rather than the latest, so the bar never
    /// steps back.
    /// </remarks>
    [Reactive] private double _runShare;

    /// <summary>The same facts as the bar, in words.</summary>
    [Reactive] private string _runProgressText = "";

    /// <summary>How long the open batch has been running — present only once it has been long enough to read.</summary>
    [Reactive] private string? _runElapsed;

    /// <summary>True when the board shows a member whose run was cancelled.</summary>
    [Reactive] private bool _showsRunsCancelled;

    /// <summary>True while the project on screen is the example one shipped with the program.</summary>
    [Reactive] private bool _isExample;

    /// <summary>Where the example was read from, so Save As can refuse to overwrite it.</summary>
    private string? _examplePath;

    /// <summary>True when the window is opening on the example rather than an empty project.</summary>
    /// <remarks>Read once, by the first <see cref="Show(PrecastRunBoard)"/>, which then opens on the overview.</remarks>
    private bool _opensOnTheOverview;

    /// <summary>
    /// True once the consultant has closed the note over the example.
    /// </summary>
    [Reactive] private bool _exampleNoticeClosed;

    /// <summary>True while the example-project line shows, until the consultant closes the note.</summary>
    [ObservableAsProperty] private bool _showsExampleNotice;

    /// <summary>The tabs shown, overview first and members in project order.</summary>
    [Reactive] private ImmutableArray<PrecastTabViewModel> _tabs = ImmutableArray<PrecastTabViewModel>.Empty;

    /// <summary>What is shown now.</summary>
    [Reactive] private PrecastTabViewModel _selectedTab;

    /// <summary>
    /// The member the materials grid summarises - the one last opened rather than the current
    /// selection, so stepping to the project leaves it in place to come back to.
    /// </summary>
    [Reactive] private MemberTabViewModel _gridTab;

    /// <summary>The standing of the project, rolled up from its members.</summary>
    [Reactive] private string _runSummary = "";

    /// <summary>True while any member's status fails.</summary>
    [Reactive] private bool _projectFails;

    /// <summary>The project's members and basis, in one line.</summary>
    [Reactive] private string _projectSummary = "";

    /// <summary>The design code the project is checked against.</summary>
    [Reactive] private string _designBasis = "";

    /// <summary>True while the project has changes that are not saved.</summary>
    [ObservableAsProperty] private bool _hasUnsavedChanges;

    /// <summary>The window's title.</summary>
    [ObservableAsProperty] private string _windowTitle = "";

    /// <summary>The project's title as the window shows it.</summary>
    [ObservableAsProperty] private string _projectTitle = "";

    /// <summary>The selected member's name and status; empty on the overview.</summary>
    [ObservableAsProperty] private string _selectedStatus = "";

    /// <summary>True while a member rather than the overview is selected.</summary>
    [ObservableAsProperty] private bool _isMemberOpen;

    /// <summary>The name a copy of the selected member would get; null on the overview.</summary>
    [ObservableAsProperty] private string? _copyOfSelected;

    public PrecastElementWindowViewModel(
        IPrecastMemberRunner runner,
        ITelemetryService telemetry,
        IFileDialogService files,
        IErrorDialogService dialogs,
        ICoordinateConventionSource conventions,
        ISectionDrawingReader drawings,
        IScheduler rungsLandOn,
        IAppSettingsService settings,
        IPrecastSettingsService precastSettings,
        PrecastWindowOpening opening,
        EditGate gate,
        StrandPatternServices strandPatterns,
        ConcreteGradeCatalog grades,
        Func<MemberSectionPages>? memberSectionPages = null)
    {
        _grades = grades ?? throw new ArgumentNullException(nameof(grades));
        _memberSectionPages = memberSectionPages;
        _strandPatterns = strandPatterns ?? throw new ArgumentNullException(nameof(strandPatterns));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        _precastSettings = precastSettings ?? throw new ArgumentNullException(nameof(precastSettings));
        _exampleNoticeClosed = settings.PrecastExampleNoticeClosed;
        _runner = runner ?? throw new ArgumentNullException(nameof(runner));
        _telemetry = telemetry ?? throw new ArgumentNullException(nameof(telemetry));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _dialogs = dialogs ?? throw new ArgumentNullException(nameof(dialogs));
        _rungsLandOn = rungsLandOn ?? throw new ArgumentNullException(nameof(rungsLandOn));
        ArgumentNullException.ThrowIfNull(opening);

        // The switch has no default arm, so an opening of any other kind throws
        // SwitchExpressionException.
        Store = opening switch
        {
            PrecastWindowOpening.NewProject =>
                new PrecastProjectStore(PrecastProject.New(), new SessionOrigin.NewProject(), gate),
            PrecastWindowOpening.Example example =>
                new PrecastProjectStore(example.Project, new SessionOrigin.OpenedFile(Path.GetFileName(example.Path)), gate),
        };

        if (opening is PrecastWindowOpening.Example shipped)
        {
            // The full path is kept so that Save As can compare it with the full path of a chosen
            // file.
            _examplePath = Path.GetFullPath(shipped.Path);
            _isExample = true;
            _opensOnTheOverview = true;
        }

        Runs = new PrecastRunHost(Store, runner, telemetry);
        Overview = new OverviewTabViewModel(Store);
        _conventions = conventions ?? throw new ArgumentNullException(nameof(conventions));

        Import = new SectionImportViewModel(files, drawings ?? throw new ArgumentNullException(nameof(drawings)), null)
        {
            // Null accepts the declaration. Text refuses it and is what the import shows.
            RefusalOf = declaration => declaration is SectionDeclaration.CustomOutline
                ? "A custom outline cannot be checked as a member yet. Precast Element checks a hollow core slab, a rectangular beam or an inverted T beam: choose Hollow core slab (EN 1168) for a hollow core drawing, or pick a beam from the catalog."
                : null,
        };
        Import.Imported.Subscribe(ImportProfile).DisposeWith(_subscriptions);

        // The first board is shown before any derived property is built, so Tabs and SelectedTab
        // already hold it when their seeds are read, as IsMemberOpen's is.
        Show(Runs.Current);

        // An edit the store refused leaves the board as it was; the tabs are shown it again.
        Store.Refused.Subscribe(_ => Show(_onScreen ?? Runs.Current, again: true)).DisposeWith(_subscriptions);

        Runs.Boards.ObserveOn(RxSchedulers.MainThreadScheduler).Subscribe(Show).DisposeWith(_subscriptions);

        // A running batch is read again every tick, so the elapsed time moves while nothing new arrives.
        Runs.Progress
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(progress => progress is RunProgress.Running
                ? Observable.Interval(ProgressTick, RxSchedulers.MainThreadScheduler)
                    .Select(_ => progress)
                    .StartWith(progress)
                : Observable.Return(progress))
            .Switch()
            .Subscribe(ShowProgress)
            .DisposeWith(_subscriptions);

        // The property is seeded from the store, so it is correct before the first change arrives.
        _hasUnsavedChangesHelper = Store.UnsavedChanges
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.HasUnsavedChanges, initialValue: Store.HasUnsavedChanges)
            .DisposeWith(_subscriptions);

        // The example's own title takes the place of the file name.
        _windowTitleHelper = this.WhenAnyValue(x => x.FilePath, x => x.HasUnsavedChanges, x => x.IsExample,
                (path, unsaved, example) => PrecastElementCopy.WindowTitle(
                    example ? "Example project" : PrecastElementCopy.ProjectName(path), unsaved))
            .ToProperty(this, x => x.WindowTitle, PrecastElementCopy.WindowTitle("Untitled", false))
            .DisposeWith(_subscriptions);

        _projectTitleHelper = this.WhenAnyValue(x => x.FilePath, x => x.HasUnsavedChanges, x => x.IsExample,
                (path, unsaved, example) => PrecastElementCopy.ProjectTitle(
                    example ? "Example project" : PrecastElementCopy.ProjectName(path), unsaved))
            .ToProperty(this, x => x.ProjectTitle, "Untitled")
            .DisposeWith(_subscriptions);

        // Each edit is compared with the project before it, to raise the strand cover note.
        Store.Project
            .Buffer(2, 1)
            .Where(pair => pair.Count == 2)
            .Subscribe(pair =>
            {
                // _loading is true only during Store.Load. A project change delivered outside that
                // call is treated as an edit.
                PlacedSteelKind? raisedBy = _loading ? null : StrandCoverNote.RaisedBy(pair[0], pair[1]);
                if (raisedBy is { } by)
                    StrandCoverNoteRaisedBy = by;

                // Once raised, the note stays up across later edits, but only while
                // StrandCoverNote.IsStillDue holds. Any change seen during a load hides it.
                ShowsStrandCoverNote = !_loading
                    && (ShowsStrandCoverNote || raisedBy.HasValue)
                    && StrandCoverNote.IsStillDue(pair[1]);
            })
            .DisposeWith(_subscriptions);

        _strandChecksAreOffHelper = Store.Project
            .Select(project => !project.ChecksStrandCoverAndSpacing)
            .ToProperty(this, x => x.StrandChecksAreOff)
            .DisposeWith(_subscriptions);

        _showsStrandCoverNoteAtStrandsHelper = this.WhenAnyValue(x => x.ShowsStrandCoverNote, x => x.StrandCoverNoteRaisedBy,
                (shows, by) => shows && by == PlacedSteelKind.Strands)
            .ToProperty(this, x => x.ShowsStrandCoverNoteAtStrands)
            .DisposeWith(_subscriptions);

        _showsStrandCoverNoteAtBarsHelper = this.WhenAnyValue(x => x.ShowsStrandCoverNote, x => x.StrandCoverNoteRaisedBy,
                (shows, by) => shows && by == PlacedSteelKind.Bars)
            .ToProperty(this, x => x.ShowsStrandCoverNoteAtBars)
            .DisposeWith(_subscriptions);

        _showsExampleNoticeHelper = this.WhenAnyValue(x => x.IsExample, x => x.ExampleNoticeClosed,
                (example, closed) => example && !closed)
            .ToProperty(this, x => x.ShowsExampleNotice, initialValue: _isExample && !_exampleNoticeClosed)
            .DisposeWith(_subscriptions);

        // The selected member tab is marked, and the grid follows the member last opened.
        this.WhenAnyValue(x => x.SelectedTab)
            .Subscribe(tab =>
            {
                // Every tab is updated on each selection, so exactly one member tab is marked at a
                // time, or none on the overview.
                foreach (var memberTab in _memberTabs.Values)
                    memberTab.IsSelected = ReferenceEquals(memberTab, tab);

                if (tab is MemberTabViewModel member)
                    GridTab = member;
            })
            .DisposeWith(_subscriptions);

        _selectedStatusHelper = this.WhenAnyValue(x => x.SelectedTab, x => x.SelectedTab.Header, x => x.SelectedTab.Status,
                (tab, header, status) => tab is MemberTabViewModel ? header + " " + status : "")
            .ToProperty(this, x => x.SelectedStatus, "")
            .DisposeWith(_subscriptions);

        _copyOfSelectedHelper = this.WhenAnyValue(x => x.SelectedTab, x => x.SelectedTab.Header,
                (tab, header) => tab is MemberTabViewModel ? PrecastElementCopy.CopyOf(header) : null)
            .ToProperty(this, x => x.CopyOfSelected)
            .DisposeWith(_subscriptions);

        // The property is seeded from the selection the first board already made.
        _isMemberOpenHelper = WhenAMemberIsOpen
            .ToProperty(this, x => x.IsMemberOpen, initialValue: SelectedTab is MemberTabViewModel)
            .DisposeWith(_subscriptions);

        // Failures of the commands are reported and shown, one at a time.
        Observable.Merge(
                NewProjectCommand.ThrownExceptions,
                OpenCommand.ThrownExceptions,
                SaveCommand.ThrownExceptions,
                SaveAsCommand.ThrownExceptions,
                AddMemberCommand.ThrownExceptions,
                DuplicateMemberCommand.ThrownExceptions,
                RemoveMemberCommand.ThrownExceptions,
                RemoveListedMemberCommand.ThrownExceptions,
                MoveMemberUpCommand.ThrownExceptions,
                MoveMemberDownCommand.ThrownExceptions,
                UndoCommand.ThrownExceptions,
                RedoCommand.ThrownExceptions,
                PickProfileCommand.ThrownExceptions,
                ImportDrawingCommand.ThrownExceptions)
            .Select(failure => Observable.FromAsync(() => Report(failure)))
            .Concat()
            .Subscribe()
            .DisposeWith(_subscriptions);
    }

    /// <summary>The runs of the project's members.</summary>
    public PrecastRunHost Runs { get; }

    /// <summary>
    /// The project on screen and the edit history behind it.
    /// </summary>
    public PrecastProjectStore Store { get; }

    /// <summary>The overview the project opens on.</summary>
    public OverviewTabViewModel Overview { get; }

    /// <summary>
    /// True while the board on screen is not the current one, or any of its members is still running.
    /// </summary>
    public bool IsInFlight
    {
        get
        {
            var running = _onScreen;
            // Boards reach the window through ObserveOn, so Runs.Current can be newer than the
            // board on screen. Until it lands, the project counts as in flight. No board shown
            // counts the same way.
            if (running is not { } onScreen || !ReferenceEquals(onScreen, Runs.Current))
                return true;

            return onScreen.States.Values.Any(state => state is MemberRunState.Running);
        }
    }

    /// <summary>The picker the profile page owns, built on first use.</summary>
    public SectionPickerViewModel Picker => _picker ?? BuildPicker();

    /// <summary>The picker as it stands, without building it - for anything that reads rather than writes.</summary>
    public SectionPickerViewModel? BuiltPicker => _picker;

    /// <summary>
    /// Builds the picker and wires its choices to the member it is opened for.
    /// </summary>
    private SectionPickerViewModel BuildPicker()
    {
        // The field is set before wiring, so a read of Picker from here on returns this instance
        // instead of building another.
        var picker = _picker = new(_conventions);

        Observable.FromEvent<SectionPick>(
                h => picker.SectionChosen += h,
                h => picker.SectionChosen -= h)
            .Subscribe(ChooseProfile)
            .DisposeWith(_subscriptions);

        // A drawing asked for from the picker goes to the section import.
        Observable.FromEvent<SectionDeclaration>(
                h => picker.DrawingImportRequested += h,
                h => picker.DrawingImportRequested -= h)
            .Subscribe(Import.Open)
            .DisposeWith(_subscriptions);

        // BuiltPicker is read straight from the field, so its change has to be announced here.
        this.RaisePropertyChanged(nameof(BuiltPicker));
        return picker;
    }

    /// <summary>The section drawing to read for a member's section.</summary>
    public SectionImportViewModel Import { get; }

    /// <summary>The file the project was opened from or last saved to; null while it is untitled.</summary>
    public string? FilePath
    {
        get => _filePath;
        private set => this.RaiseAndSetIfChanged(ref _filePath, value);
    }

    /// <summary>Counts the window's first presentation; later calls do nothing.</summary>
    public void Shown()
    {
        // Later calls return here, so only the first presentation is counted.
        if (_shown) return;
        _shown = true;
        // One per presentation, never per Activated: the project travels unchanged on a raise.
        _telemetry.TrackEvent("PrecastElement.WindowOpened", PrecastTelemetry.WindowOpened(Store.Current));
    }

    /// <summary>Asks about unsaved changes before the window goes away.</summary>
    public Task<bool> ConfirmCloseAsync() => ConfirmDiscardAsync();

    /// <summary>Loads a project from disk, asking first if there are unsaved changes.</summary>
    public async Task OpenFileAsync(string path)
    {
        if (!await ConfirmDiscardAsync())
            return;

        await LeaveForAsync(path);
    }

    /// <summary>
    /// Opens a project from disk, remembering that an example that was the project on screen has been left.
    /// </summary>
    /// <remarks>
    /// Only a project that actually opened counts: a file that would not read does not forget an
    /// example the consultant has been using.
    /// </remarks>
    private async Task LeaveForAsync(string path)
    {
        // IsExample is read before the load, because a successful load sets it to false.
        bool wasExample = IsExample;

        bool opened = await LoadAsync(path);

        // Only a load that succeeded counts as leaving the example.
        if (opened && wasExample)
            _settings.SetPrecastStarterLeft(true);
    }

    /// <summary>
    /// Opens the example project: the same load as opening a file having passed the same
    /// unsaved-changes prompt, plus the example framing - the overview tab, the note, and no
    /// file path.
    /// </summary>
    /// <remarks>
    /// A prompt the consultant declines loads nothing, so nothing of the framing is written.
    /// </remarks>
    public async Task OpenExampleAsync(string path)
    {
        if (!await ConfirmDiscardAsync())
            return;

        if (!await LoadAsync(path))
            return;

        // Save asks where to write it, and Save As refuses the shipped file itself.
        FilePath = null;
        _examplePath = Path.GetFullPath(path);
        IsExample = true;
        // This comes after the load's own board has picked the first member, so the overview
        // replaces that choice.
        SelectedTab = Overview;
    }

    /// <summary>Releases the subscriptions, the member tabs, the picker, the import, the runs and the store.</summary>
    public void Dispose()
    {
        // Subscriptions go first, so no board can reach Show while the tabs are being disposed.
        _subscriptions.Dispose();
        foreach (var tab in _memberTabs.Values)
            tab.Dispose();
        _picker?.Dispose();
        Import.Dispose();
        Runs.Dispose();
        Store.Dispose();
    }

    /// <summary>
    /// What a feedback report about this project should carry along.
    /// </summary>
    /// <remarks>
    /// Serialised afresh rather than read off the file: the project may be edited since it was last
    /// saved, and what a consultant says went wrong was run against what is on screen. A project with
    /// no path yet travels under a default name.
    /// </remarks>
    public (string Json, string FileName) FeedbackAttachment() =>
        (PrecastProjectFile.Write(Store.Current), FilePath is null ? "Precast project.aspe" : Path.GetFileName(FilePath));

    /// <summary>Swaps the window's colours, remembering the choice.</summary>
    [ReactiveCommand]
    private void ToggleTheme() => AppThemePreferences.Flip(_settings);

    /// <summary>The consultant's mark over the example-project note.</summary>
    [ReactiveCommand]
    private void CloseExampleNotice()
    {
        // Closing the note also counts as leaving the starter project.
        _settings.SetPrecastExampleNoticeClosed(true);
        _settings.SetPrecastStarterLeft(true);
        ExampleNoticeClosed = true;
    }

    /// <summary>
    /// Turns strand cover and neighbour spacing back on.
    /// </summary>
    /// <remarks>
    /// An edit rather than an assignment, so the change is one undo step.
    /// </remarks>
    [ReactiveCommand]
    private void TurnOnStrandChecks() =>
        Store.Edit(EditDescriptors.SetPrecastStrandCoverAndSpacing(true), project => project.WithStrandCoverAndSpacing(true));

    /// <summary>Records in the project that the strand cover note is dismissed - the same edit shape as the strand-cover switch.</summary>
    [ReactiveCommand]
    private void DismissStrandCoverNote() =>
        Store.Edit(EditDescriptors.DismissPrecastStrandCoverNote(), project => project.WithStrandCoverNoteDismissed());

    /// <summary>Adopts a project as the window's, fresh: nothing selected yet, nothing unsaved.</summary>
    private void Load(PrecastProject project, SessionOrigin origin)
    {
        // try/finally clears _loading even if Store.Load throws, so later edits are not taken for
        // a load.
        _loading = true;
        try
        {
            Store.Load(project, origin);
        }
        finally
        {
            _loading = false;
        }

        // A note about the previous project has nothing to be about now.
        ShowsStrandCoverNote = false;
    }

    /// <summary>Opens the profile page on a tab's member, with its references and its preview.</summary>
    [ReactiveCommand]
    private void PickProfile(MemberTabViewModel tab)
    {
        if (Store.Current.Find(tab.MemberId) is not { } member)
            return;

        PrepareProfilePicker(member);
        Picker.OpenWindowCommand.Execute().Subscribe();
    }

    /// <summary>
    /// Brings the picker up to date with one member's section before it is shown.
    /// </summary>
    /// <remarks>
    /// Called by <see cref="PickProfile"/> - the picker's Host is per member.
    /// </remarks>
    private void PrepareProfilePicker(PrecastMember member)
    {
        // One target is shared by the picker and the drawing import, so whichever was opened last
        // decides where a choice lands.
        _profileTarget = member.Id;
        var basis = Store.Current.Basis;

        var state = member.Profile(basis);
        Picker.Host(new SectionPickerScope.Member(member.Name,
            new PrecastRungAppraiser(_runner, member, basis, basis.StrandDetailing, _rungsLandOn))
            {
                IsBeam = member.Section.IsParametricBeam,
                LedgeSetbacks = member.Section.LedgeBearingSetbacks,
            });
        // What a choice would remove from this member's steel.
        Picker.PreviewRemovals = geometry => RemovedPieces(member,
            member.PreviewParametricOutline(geometry, basis).Removed);
        Picker.PreviewProfileRemovals = (profile, pattern) => RemovedPieces(member,
            member.PreviewProfile(profile, pattern, basis).Removed);
        Picker.ShowSelected(state.Geometry, state.DesignCode,
            state.ExposureClassParameters, state.Prestressing);
    }

    /// <summary>
    /// Opens the drawing import for the member on screen, as a hollow core slab.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(WhenAMemberIsOpen))]
    private void ImportDrawing()
    {
        if (SelectedTab is not MemberTabViewModel { } tab)
            return;

        // The import reports back through ImportProfile, which writes onto this member.
        _profileTarget = tab.MemberId;
        Import.Open(new SectionDeclaration.HollowCoreSlab());
    }

    /// <summary>Writes the picker's choice onto the member it was opened from.</summary>
    private void ChooseProfile(SectionPick pick)
    {
        // The member may have left the project since the picker opened. A choice for a missing
        // member is dropped.
        if (_profileTarget is not { } id || Store.Current.Find(id) is not { } member)
            return;

        // The declaration is read when the choice is made, so it names what the picker held at
        // that moment.
        var declaration = Picker.OutlineDeclaration;
        void Parametric(ParametricSectionChoice parametric)
        {
            if (pick.ParametricGeometry is { } geometry)
            {
                Store.Edit(EditDescriptors.SetPrecastMemberProfile(member.Name, parametric.Name),
                    project =>
                    {
                        // The member is found again inside the edit, because the project the edit
                        // applies to may no longer hold it.
                        if (project.Find(id) is not { } existing)
                            return project;

                        // The picker's setbacks travel onto the member with the outline.
                        var previewed = existing.PreviewParametricOutline(geometry, project.Basis).Member;
                        // The previewed member keeps everything except its ledge setbacks, which
                        // come from the pick.
                        return project.With(previewed with
                        {
                            Section = previewed.Section with { LedgeBearingSetbacks = pick.LedgeSetbacks },
                        });
                    });
                return;
            }

            // A pick with neither a parametric geometry nor a stated outline changes nothing.
            if (pick.StatedOutline is not { } outline)
                return;

            Store.Edit(EditDescriptors.SetPrecastMemberProfile(member.Name, declaration.DisplayName),
                project => project.Find(id) is { } existing
                    ? project.With(existing.PreviewStatedOutline(outline.Geometry, declaration, project.Basis).Member)
                    : project);
        }

        void Prefab(PrefabSectionChoice prefab) =>
            Store.Edit(EditDescriptors.SetPrecastMemberProfile(member.Name, prefab.Profile.Designation),
                project => project.PickingProfile(id, prefab.Profile, pick.StrandPattern, pick.Premises));

        pick.Choice.Switch(Parametric, Prefab);
    }

    /// <summary>
    /// Names the bars and strands a suggested profile would remove.
    /// </summary>
    private static IReadOnlyList<string> RemovedPieces(
        PrecastMember member, ImmutableArray<Validation.OccupancyDisk> removed)
    {
        var bars = member.Section.Reinforcement.Bars;
        var strands = member.Section.Prestressing.Layout is DiscreteStrands dl ? dl.Strands : null;
        var named = new List<string>();
        // FindIndex is zero-based, so +1 gives the number the consultant sees. A piece not found
        // reads as 0, and so does a strand when the layout is not discrete strands (-1 + 1).
        named.AddRange(removed.Select(piece => SectionPickerCopy.RemovedPiece(
            piece.Kind == Validation.ElementKind.Rebar
                ? SectionPickerCopy.RemovedBar(bars.FindIndex(bar => bar.Id == piece.Id) + 1)
                : SectionPickerCopy.RemovedStrand((strands?.FindIndex(strand => strand.Id == piece.Id) ?? -1) + 1),
            piece.X_mm, piece.Y_mm)));
        return named;
    }

    /// <summary>Applies an imported drawing to the member the import was opened for.</summary>
    private void ImportProfile(ImportedSection imported)
    {
        // Same rule as the picker: an import for a member that has gone is dropped.
        if (_profileTarget is not { } id || Store.Current.Find(id) is not { } member)
            return;

        Store.Edit(EditDescriptors.ImportPrecastMemberDrawing(member.Name, imported.FileName),
            project => project.Find(id) is { } existing
                ? project.With(existing.PreviewImported(imported.Section, project.Basis).Member)
                : project);
    }

    /// <summary>Adds a member and selects it once its tab arrives.</summary>
    /// <remarks>
    /// The identity is made here, because the window has to be told which member a brand-new tab
    /// is for.
    /// </remarks>
    [ReactiveCommand]
    private void AddMember()
    {
        // The id exists before the edit because the tab may arrive while Store.Edit is still
        // running. _selectOnArrival must already name it by then.
        var id = Guid.NewGuid();
        var name = Store.Current.NextMemberName();
        // A new member opens on its default page, not its length.
        _selectOnArrival = id;
        _selectLengthOnArrival = false;
        Store.Edit(EditDescriptors.AddPrecastMember(name),
            project => project.Adding(GenericMember.Create(id, name)));
    }

    /// <summary>True while the consultant is looking at a member rather than the project.</summary>
    private IObservable<bool> WhenAMemberIsOpen =>
        this.WhenAnyValue(x => x.SelectedTab).Select(tab => tab is MemberTabViewModel);

    /// <summary>Adds a copy of the member the consultant is looking at, ready for what it is likely to become.</summary>
    /// <remarks>
    /// The selection moves to the copy rather than staying put: the step is taken to ask something
    /// of it, and leaving the consultant standing on the member that was copied would make them
    /// ask it of the wrong one.
    /// </remarks>
    [ReactiveCommand(CanExecute = nameof(WhenAMemberIsOpen))]
    private void DuplicateMember()
    {
        if (SelectedTab is not MemberTabViewModel tab)
            return;

        var original = tab.MemberId;
        var copy = Guid.NewGuid();
        // The copy's id is chosen here, so the tab that arrives for it can be recognised and
        // opened on its length.
        _selectOnArrival = copy;
        _selectLengthOnArrival = true;

        // An empty name is used only if the original is no longer in the project.
        Store.Edit(EditDescriptors.DuplicatePrecastMember(Store.Current.Find(original)?.Name ?? ""),
            project => project.Duplicating(original, copy));
    }

    /// <summary>
    /// True while the window is looking at a member and the project would still hold one if it left.
    /// </summary>
    private IObservable<bool> WhenAMemberCanGo =>
        this.WhenAnyValue(x => x.SelectedTab, x => x.Tabs,
            (tab, tabs) => tab is MemberTabViewModel && tabs.OfType<MemberTabViewModel>().Count() > 1);

    /// <summary>Takes the member the consultant is looking at out of the project.</summary>
    [ReactiveCommand(CanExecute = nameof(WhenAMemberCanGo))]
    private void RemoveMember()
    {
        if (SelectedTab is MemberTabViewModel { } tab)
            Remove(tab.MemberId);
    }

    /// <summary>
    /// True while there would still be a member left to look at once one of them went.
    /// </summary>
    private IObservable<bool> WhenAListedMemberCanGo =>
        this.WhenAnyValue(x => x.Tabs, tabs => tabs.OfType<MemberTabViewModel>().Count() > 1);

    /// <summary>Takes a member listed on the overview out of the project.</summary>
    [ReactiveCommand(CanExecute = nameof(WhenAListedMemberCanGo))]
    private void RemoveListedMember(MemberTabViewModel member) => Remove(member.MemberId);

    /// <summary>Moves a member one place up the project.</summary>
    [ReactiveCommand]
    private void MoveMemberUp(MemberTabViewModel member) => Move(member.MemberId, -1);

    /// <summary>Moves a member one place down the project.</summary>
    [ReactiveCommand]
    private void MoveMemberDown(MemberTabViewModel member) => Move(member.MemberId, 1);

    private void Remove(Guid id)
    {
        // Fewer than two members means this is the last one, and it never goes.
        if (Store.Current.Find(id) is not { } member || Store.Current.Members.Count < 2)
            return;

        // The member being looked at goes, so its neighbour is selected once the tabs arrive.
        if (SelectedTab is MemberTabViewModel { } tab && tab.MemberId == id)
        {
            var position = Store.Current.Members.FindIndex(existing => existing.Id == id);
            // The last member hands the selection back to the one before it; any other member
            // hands it forward. Example: of three, removing index 2 selects index 1, and removing
            // index 0 also selects index 1.
            var beside = Store.Current.Members[position == Store.Current.Members.Count - 1
                ? position - 1 : position + 1];
            _selectOnArrival = beside.Id;
            _selectLengthOnArrival = false;
        }

        Store.Edit(EditDescriptors.RemovePrecastMember(member.Name), project => project.Removing(id));
    }

    private void Move(Guid id, int by)
    {
        var members = Store.Current.Members;
        var from = members.FindIndex(existing => existing.Id == id);
        // A move past either end is dropped. Example: from 0 by -1, or from Count-1 by +1.
        if (from < 0 || from + by < 0 || from + by >= members.Count)
            return;

        Store.Edit(EditDescriptors.MovePrecastMember(members[from].Name), project => project.Moving(id, by));
    }

    /// <summary>Brings the given member's tab forward.</summary>
    [ReactiveCommand]
    private void OpenMember(MemberTabViewModel member) => SelectedTab = member;

    /// <summary>Brings the overview page forward, without starting or disturbing anything.</summary>
    [ReactiveCommand]
    private void ShowOverview() => SelectedTab = Overview;

    /// <summary>Stops whatever the engine is doing for this project.</summary>
    [ReactiveCommand]
    private void CancelRuns() => Runs.Cancel();

    /// <summary>Runs every member.</summary>
    [ReactiveCommand]
    private void Calculate() => Runs.Calculate();

    /// <summary>
    /// Turns the runner's progress feed into what the title block reads — a bar once the batch has
    /// run long enough, and nothing at all the moment it stops.
    /// </summary>
    private void ShowProgress(RunProgress progress)
    {
        switch (progress)
        {
            case RunProgress.Idle:
                _batchStartedAt = null;
                ShowsRunProgress = false;
                RunElapsed = null;
                return;

            case RunProgress.Running running:
                // StartedAt identifies the batch. A reading with a different start resets the
                // share instead of keeping the larger one. Example: 0.40 then 0.35 in one batch
                // keeps 0.40, while 0.35 from a new batch shows 0.35.
                var sameBatch = _batchStartedAt == running.StartedAt;
                _batchStartedAt = running.StartedAt;

                var elapsed = Clock.GetElapsedTime(running.StartedAt);

                // Within one batch the bar never steps back; a new batch starts from its own share.
                RunShare = sameBatch ? Math.Max(RunShare, running.Share) : running.Share;

                RunProgressText = PrecastElementCopy.RunProgress(
                    running.MembersDone, running.MembersQueued, running.SectionsDone, running.SectionsTotal);

                // The two thresholds are separate. At 1.5 s the bar shows with no elapsed text; at
                // 2.5 s both show.
                RunElapsed = elapsed >= ElapsedAfter ? PrecastElementCopy.Elapsed(elapsed) : null;
                ShowsRunProgress = elapsed >= ProgressAfter;
                return;

            // Any other kind of progress leaves the display as it stands.
            default:
                return;
        }
    }

    /// <summary>
    /// The undo and redo flags are moved to the main thread so the commands' CanExecute changes
    /// land there.
    /// </summary>
    private IObservable<bool> WhenCanUndo => Store.CanUndo.ObserveOn(RxSchedulers.MainThreadScheduler);
    private IObservable<bool> WhenCanRedo => Store.CanRedo.ObserveOn(RxSchedulers.MainThreadScheduler);

    [ReactiveCommand(CanExecute = nameof(WhenCanUndo))]
    private void Undo() => Store.Undo();

    [ReactiveCommand(CanExecute = nameof(WhenCanRedo))]
    private void Redo() => Store.Redo();

    /// <summary>Replaces the window's project with a fresh one.</summary>
    [ReactiveCommand]
    private async Task NewProject()
    {
        if (!await ConfirmDiscardAsync())
            return;

        var fresh = PrecastProject.New();

        // Its first member is selected once its tab arrives, which happens inside Load.
        _selectOnArrival = fresh.Members[0].Id;
        // Load runs before FilePath and IsExample are reset, and IsExample is still read below to
        // record that the example was left.
        Load(fresh, new SessionOrigin.NewProject());
        // Not an overwrite of the example: the next save asks where to put it.
        FilePath = null;

        // New leaves the shipped project behind like any other.
        if (IsExample)
            _settings.SetPrecastStarterLeft(true);

        IsExample = false;
    }

    /// <summary>Opens a project from disk, replacing the window's project.</summary>
    [ReactiveCommand]
    private async Task Open()
    {
        if (!await ConfirmDiscardAsync())
            return;

        var path = _files.ShowOpenDialog(
            "ZalroNo Precast Element Project (*.aspe)|*.aspe|All files (*.*)|*.*", "Open Project");
        if (path is null)
            return;

        await LeaveForAsync(path);
    }

    /// <summary>Writes the project to the file it was opened from or last saved to, asking where if there is not one yet.</summary>
    [ReactiveCommand]
    private async Task Save()
    {
        // An untitled project goes through the save dialog; whether it is written then depends on
        // SaveAs.
        if (FilePath is null)
        {
            await SaveAs();
            return;
        }

        await WriteAsync(FilePath);
    }

    /// <summary>Writes the project to a file chosen through the save dialog.</summary>
    [ReactiveCommand]
    private async Task SaveAs()
    {
        // The file's own name and folder where there is one, a default name for an untitled project.
        var path = _files.ShowSaveDialog(
            "ZalroNo Precast Element Project (*.aspe)|*.aspe|All files (*.*)|*.*", "Save Project As",
            FilePath is null ? "Precast project" : Path.GetFileName(FilePath),
            FilePath is null ? null : Path.GetDirectoryName(FilePath));
        if (path is null)
            return;

        // The shipped example is never overwritten.
        if (_examplePath is not null && string.Equals(
                Path.GetFullPath(path), _examplePath, StringComparison.OrdinalIgnoreCase))
        {
            await _dialogs.ShowErrorAsync("Save Failed",
                "The example project cannot be overwritten. Save it under another name.");
            return;
        }

        // A failed write leaves FilePath and IsExample unchanged.
        if (!await WriteAsync(path))
            return;

        // The destination is the project now, and File > Save writes back to it from here on.
        FilePath = path;
        IsExample = false;
    }

    /// <summary>
    /// Writes a member's results grid to an Excel workbook the consultant chose a place for, named
    /// after the member and the stage being reported.
    /// </summary>
    /// <remarks>
    /// A grid with no rows exports nothing and returns <c>false</c>. A failed write says so through
    /// the same dialog as opening and saving, then returns <c>false</c>.
    /// </remarks>
    public async Task<bool> ExportResultsAsync(MemberTabViewModel tab)
    {
        ArgumentNullException.ThrowIfNull(tab);

        var grid = tab.Drawing.ResultsTable;
        if (grid.Rows.IsEmpty)
            return false;

        var stage = ResultText.Stage(tab.Drawing.Drawn);

        // One underscore per invalid character in the member's name.
        var member = string.Join("_", tab.Header.Split(Path.GetInvalidFileNameChars()));
        var path = _files.ShowSaveDialog(
            "Excel workbook (*.xlsx)|*.xlsx", "Export to Excel",
            $"{member} - {stage}.xlsx");
        if (path is null)
            return false;

        try
        {
            // The workbook is built in memory and written to disk in a single call, so the file is
            // only touched once the workbook is complete.
            using var workbook = new MemoryStream();
            _resultsWorkbook.Write(workbook, stage, grid);
            await File.WriteAllBytesAsync(path, workbook.ToArray());
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            await _dialogs.ShowErrorAsync("Could not export results", exception.Message);
            return false;
        }
    }

    /// <summary>Serialises <see cref="PrecastProjectStore.Current"/> to the given path; returns false (and leaves <see cref="FilePath"/> alone) when the write fails.</summary>
    /// <remarks>
    /// The project is captured once, up front, and that capture is what gets written and what the
    /// unsaved marker is cleared against once the write succeeds - so an edit made while the write
    /// is under way still marks the project dirty.
    /// </remarks>
    private async Task<bool> WriteAsync(string path)
    {
        var written = Store.Current;
        try
        {
            await File.WriteAllTextAsync(path, PrecastProjectFile.Write(written));
        }
        catch (Exception exception)
            when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // JsonException is caught as well, so a project that fails to serialise is reported
            // like a failed write.
            await _dialogs.ShowErrorAsync("Save Failed", SaveFailure.Of(path, exception).Message(path), exception.Message);
            return false;
        }

        Store.MarkSaved(written);

        // One event per save.
        _telemetry.TrackEvent("PrecastElement.ProjectSaved", PrecastTelemetry.Saved(path, written));
        return true;
    }

    /// <summary>
    /// Reads an example project from disk without making it anyone's document.
    /// </summary>
    /// <remarks>
    /// Null when the file cannot be read at all. A file that reads but is refused comes back null too.
    /// </remarks>
    public static async Task<PrecastProject?> ReadExampleAsync(string path)
    {
        try
        {
            return PrecastProjectFile.Read(await File.ReadAllTextAsync(path)) is
                PrecastProjectRead.Opened opened ? opened.Project : null;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Reads, checks and adopts a project file; returns false if it could not be opened.</summary>
    /// <remarks>
    /// A file that cannot be read, or that is refused, is announced and refused - the window keeps
    /// whatever it had before.
    /// </remarks>
    private async Task<bool> LoadAsync(string path)
    {
        string json;
        try
        {
            json = await File.ReadAllTextAsync(path);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            await _dialogs.ShowErrorAsync("Open Failed", "Could not open the project file.", exception.Message);
            return false;
        }

        // The strand detailing is read from the settings as they stand when the file is read.
        return PrecastProjectFile.Read(json, _precastSettings.Current.StrandDetailing) switch
        {
            PrecastProjectRead.Opened opened => Opened(opened.Project, path),
            PrecastProjectRead.Refused refused => await Refused(refused.Reason),
        };
    }

    private bool Opened(PrecastProject project, string path)
    {
        Load(project, new SessionOrigin.OpenedFile(Path.GetFileName(path)));
        FilePath = path;
        IsExample = false;
        return true;
    }

    private async Task<bool> Refused(string reason)
    {
        await _dialogs.ShowErrorAsync("Open Failed", "Could not open the project file.", reason);
        return false;
    }

    /// <summary>Asks about unsaved changes; returns false if the consultant cancels.</summary>
    private async Task<bool> ConfirmDiscardAsync()
    {
        // Nothing unsaved means nothing to ask about.
        if (!Store.HasUnsavedChanges)
            return true;

        var result = await _dialogs.ShowUnsavedChangesDialogAsync(
            FilePath is null ? null : Path.GetFileName(FilePath));
        if (result == ConfirmationResult.Cancel)
            return false;
        if (result == ConfirmationResult.DontSave)
            return true;

        // Save may end in the save dialog. A dialog that is cancelled leaves the changes unsaved,
        // and the check below catches that.
        await Save();

        // Save may itself have been cancelled or failed; don't discard in that case.
        return !Store.HasUnsavedChanges;
    }

    private async Task<Unit> Report(Exception failure)
    {
        // A command's failure is tracked and shown rather than left to take the shell down.
        _telemetry.TrackException(failure, null);
        await _dialogs.ShowExceptionAsync("Precast Element", failure);
        return Unit.Default;
    }

    /// <summary>
    /// Designs a beam member's link zones from its last result, and writes them back while the
    /// member, its basis and the request still stand.
    /// </summary>
    /// <remarks>
    /// A design that is refused is said and changes nothing; a design that gives the same zones adds
    /// no undo step.
    /// </remarks>
    private async Task DesignLinksAsync(PrecastMember member, CancellationToken ct)
    {
        // The board is read once, so the result, the basis and the detailing all come from the
        // same snapshot.
        var board = Runs.Current;
        var basis = board.Project.Basis;
        var detailing = basis.StrandDetailing;

        // Whether the member and the basis the design was asked about are still the project's.
        bool StillStands(PrecastProject project) =>
            !ct.IsCancellationRequested
            && ReferenceEquals(project.Find(member.Id), member)
            && project.Basis == basis;

        // Three things must hold: the project still holds this exact member instance with the same
        // basis, the board on screen was run for that same instance, and that run finished. A
        // member edited since the run is a different instance and is refused here.
        if (!StillStands(Store.Current) ||
            !ReferenceEquals(board.Project.Find(member.Id), member) ||
            board.Of(member) is not MemberRunState.Ran ran)
        {
            return;
        }

        var current = ran.Result;

        BeamLinkProposal proposal;
        try
        {
            proposal = await Task.Run(
                () => BeamLinkDesign.Propose(member, current, basis, detailing, _runner, ct), ct);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            return;
        }
        catch (Exception exception)
        {
            _telemetry.TrackException(exception, null);
            // A failure for a member or basis that has since changed is tracked but not shown,
            // since it would describe a request nobody is looking at any more.
            if (StillStands(Store.Current))
            {
                await _dialogs.ShowErrorAsync(
                    "Link design stopped", LinkZonesCopy.DesignRunFailed(member.Name), exception.Message);
            }
            return;
        }

        if (!StillStands(Store.Current))
            return;

        if (proposal is BeamLinkProposal.Refused refusal)
        {
            await _dialogs.ShowErrorAsync("Link design stopped",
                LinkZonesCopy.DesignRefusal(member.Name, refusal.Failure), refusal.Failure.Reason);
            return;
        }

        // Past the refusal check, the proposal is read as Verified. Any other kind of proposal
        // would throw here.
        var verified = (BeamLinkProposal.Verified)proposal;

        // The same layout is not an edit: no project change, no undo step.
        if (member.LinkZones.SequenceEqual(verified.Zones))
            return;

        // The edit runs against whatever project the store holds when it applies, which may differ
        // from the one checked above, so the same test is made again inside it.
        Store.Edit(EditDescriptors.DesignPrecastMemberLinkZones(member.Name), project =>
            StillStands(project)
                ? project.With(member.WithLinkZones(verified.Zones))
                : project);
    }

    private void Show(PrecastRunBoard board) => Show(board, again: false);

    /// <summary>Rebuilds the tab strip from a snapshot, reusing the tabs whose members are still there.</summary>
    /// <remarks>
    /// <paramref name="again"/> shows the board again after the store refused an edit.
    /// </remarks>
    private void Show(PrecastRunBoard board, bool again)
    {
        _onScreen = board;
        var project = board.Project;
        // ToImmutableArray runs the Select eagerly, so every member's tab exists and is updated
        // before stale tabs are dropped below.
        var members = ImmutableArray.ToImmutableArray(project.Members.Select((member, index) =>
        {
            // First sight of a member brings its tab with it.
            if (!_memberTabs.TryGetValue(member.Id, out var tab))
            {
                tab = new MemberTabViewModel(member.Id, Store, _strandPatterns, _grades, _memberSectionPages)
                {
                    ShowsStageInputs = !_settings.PrecastStageInputsFolded,
                };

                // Remembers the consultant's choice to fold the stage inputs; Skip(1) drops the seed
                // every tab is constructed with.
                tab.WhenAnyValue(x => x.ShowsStageInputs).Skip(1)
                    .Subscribe(shows => _settings.SetPrecastStageInputsFolded(!shows));
                _memberTabs[member.Id] = tab;
            }

            // The run state comes from the board, so a tab always shows the result that belongs to
            // this snapshot.
            var state = board.Of(member);
            if (again)
                tab.ShowAgain(member, state, project.Basis);
            else
                tab.Show(member, state, project.Basis);

            // Link design is offered on a parametric beam that has a result.
            tab.Drawing.LinkZones.OfferDesign(state is MemberRunState.Ran && member.Section.IsParametricBeam
                ? (m, ct) => DesignLinksAsync(m, ct)
                : null);

            // Where the member stands in the project.
            tab.Place(index, project.Members.Count);
            return tab;
        }));

        // Drop tabs whose members left the project.
        foreach (var id in _memberTabs.Keys.Where(id => project.Find(id) is null).ToList())
        {
            // The tab is disposed before it leaves the dictionary, since the dictionary is the
            // only place it is kept.
            _memberTabs[id].Dispose();
            _memberTabs.Remove(id);
        }

        Overview.Show(project, members);

        // Overview first and the order the consultant gave for the members after it.
        var tabs = ImmutableArray.ToImmutableArray(new PrecastTabViewModel[] { Overview }.Concat(members));
        // Tabs is reassigned only when the sequence changes, so a board that keeps the same
        // members does not rebuild the strip.
        if (!Tabs.SequenceEqual(tabs))
            Tabs = tabs;

        // A member waiting to be selected is selected once its tab is there; a copy opens on its length.
        if (_selectOnArrival is { } arrivingId && _memberTabs.TryGetValue(arrivingId, out var arriving))
        {
            if (_selectLengthOnArrival)
                arriving.OpenLength();
            SelectedTab = arriving;
            _selectOnArrival = null;
            _selectLengthOnArrival = false;
        }
        else if (SelectedTab is null
                 || SelectedTab is MemberTabViewModel open && project.Find(open.MemberId) is null)
        {
            // Nothing usable is selected: the example opens on the overview, anything else on its first member.
            SelectedTab = _opensOnTheOverview ? Overview : members[0];
        }

        // Only the first board honours the example's opening on the overview. Later boards fall
        // back to the first member.
        _opensOnTheOverview = false;

        // The grid keeps its last member until the consultant opens another or the one it names goes
        // away - stepping to the project and back must not reset it.
        if (GridTab is { } summarised && project.Find(summarised.MemberId) is null)
            GridTab = SelectedTab as MemberTabViewModel ?? members[0];

        // Rolls the per-member standings into the project's own.
        RunSummary = PrecastElementCopy.ProjectStanding(members.Select(tab => tab.Standing.Verdict));

        ProjectFails = members.Any(tab => tab.Standing.StatusFails);
        ProjectSummary = PrecastElementCopy.ProjectSummary(
            project.Members.Count, project.Basis);
        DesignBasis = PrecastElementCopy.DesignBasis(project.DesignCode);

        // One statement for the whole board, not one per member.
        ShowsRunsCancelled = board.States.Values.Any(state => state is MemberRunState.Cancelled);
        // IsInFlight is computed rather than stored, so its change is raised here by hand after
        // every board.
        this.RaisePropertyChanged(nameof(IsInFlight));
    }
}
