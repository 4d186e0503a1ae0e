/*
 * Holds user preferences in memory and signals when any of them changes. Each setter compares the
 * incoming value with the stored one. Only when they differ does it store the value and push one
 * Unit through a shared subject, so Changed fires once per real mutation and never for a repeated
 * write. The signal carries no payload, so subscribers read whichever properties they need after
 * it fires.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// App settings service. Changed fires after each mutation so persistence is a single
/// subscription.
/// </summary>
public sealed class AppSettingsService : IAppSettingsService
{
    /// <summary>
    /// A plain Subject replays nothing, so a subscriber attached late sees only later changes and
    /// must read the current property values itself.
    /// </summary>
    private readonly Subject<Unit> _changed = new();

    private AppThemePreference _theme;
    private bool _scrollToChangeEnabled;
    /// <summary>
    /// Starts true, unlike the other flags, which start false.
    /// </summary>
    private bool _undoRedoMessagesEnabled = true;
    /// <summary>
    /// A fresh instance per service; SetStrandDetailing compares against it with ==, so a
    /// value-equal instance suppresses the signal only if that operator compares by value.
    /// </summary>
    private StrandDetailing _strandDetailing = new StrandDetailing.Checked();
    private string? _lastSeenVersion;
    private string? _geminiApiKey;
    private bool _hasCompletedFirstRun;
    private QuickPatternSettings _quickPatterns = new();
    private ReinforcementViewSettings _reinforcementView = new();
    private DesignForcesViewSettings _designForcesView = new();
    private ResultsViewSettings _resultsView = new();
    private MeshFieldViewSettings _meshFieldView = new();
    private WindowStateSettings _windowState = new();
    /// <summary>
    /// The precast window gets its own default of 1440 by 900, maximized, while the main window
    /// state starts from the type's own defaults.
    /// </summary>
    private WindowStateSettings _precastWindowState = new()
    {
        Width = 1_440, Height = 900, IsMaximized = true,
    };
    private bool _precastExampleNoticeClosed;
    private bool _precastStarterLeft;
    private bool _precastStageInputsFolded;
    private bool _trialStartedShown;

    public AppThemePreference Theme => _theme;
    public bool ScrollToChangeEnabled => _scrollToChangeEnabled;
    public bool UndoRedoMessagesEnabled => _undoRedoMessagesEnabled;
    public StrandDetailing StrandDetailing => _strandDetailing;
    public string? LastSeenVersion => _lastSeenVersion;
    public string? GeminiApiKey => _geminiApiKey;
    public bool HasCompletedFirstRun => _hasCompletedFirstRun;
    public bool PrecastExampleNoticeClosed => _precastExampleNoticeClosed;
    public bool PrecastStarterLeft => _precastStarterLeft;
    public bool PrecastStageInputsFolded => _precastStageInputsFolded;
    public bool TrialStartedShown => _trialStartedShown;
    public QuickPatternSettings QuickPatterns => _quickPatterns;
    public ReinforcementViewSettings ReinforcementView => _reinforcementView;
    public DesignForcesViewSettings DesignForcesView => _designForcesView;
    public ResultsViewSettings ResultsView => _resultsView;
    public MeshFieldViewSettings MeshFieldView => _meshFieldView;
    public WindowStateSettings WindowState => _windowState;
    public WindowStateSettings PrecastWindowState => _precastWindowState;

    /// <summary>
    /// AsObservable hides the subject, so callers can subscribe but cannot push notifications
    /// themselves.
    /// </summary>
    public IObservable<Unit> Changed => _changed.AsObservable();

    public void SetTheme(AppThemePreference value)
    {
        // Every setter follows this guard: returning before assignment means setting the current
        // value twice emits nothing the second time.
        if (_theme == value) return;
        _theme = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetScrollToChangeEnabled(bool value)
    {
        if (_scrollToChangeEnabled == value) return;
        _scrollToChangeEnabled = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetUndoRedoMessagesEnabled(bool value)
    {
        if (_undoRedoMessagesEnabled == value) return;
        _undoRedoMessagesEnabled = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetStrandDetailing(StrandDetailing value)
    {
        if (_strandDetailing == value) return;
        _strandDetailing = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetLastSeenVersion(string? value)
    {
        // String == compares by value, and null equals null, so clearing an already-null version
        // raises no change.
        if (_lastSeenVersion == value) return;
        _lastSeenVersion = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetGeminiApiKey(string? value)
    {
        // Null, empty and whitespace-only input all collapse to null, and anything else is trimmed
        // before comparing. For example, " abc " is stored as "abc", and a later " abc" with
        // different padding is seen as equal and emits nothing.
        var normalized = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        if (_geminiApiKey == normalized) return;
        _geminiApiKey = normalized;
        _changed.OnNext(Unit.Default);
    }

    public void SetHasCompletedFirstRun(bool value)
    {
        if (_hasCompletedFirstRun == value) return;
        _hasCompletedFirstRun = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetQuickPatterns(QuickPatternSettings value)
    {
        // Equals is called on the incoming value, so the argument must not be null. Whether two
        // instances count as the same depends on that type's Equals.
        if (value.Equals(_quickPatterns)) return;
        _quickPatterns = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetReinforcementView(ReinforcementViewSettings value)
    {
        if (value.Equals(_reinforcementView)) return;
        _reinforcementView = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetDesignForcesView(DesignForcesViewSettings value)
    {
        if (value.Equals(_designForcesView)) return;
        _designForcesView = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetResultsView(ResultsViewSettings value)
    {
        if (value.Equals(_resultsView)) return;
        _resultsView = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetMeshFieldView(MeshFieldViewSettings value)
    {
        if (value.Equals(_meshFieldView)) return;
        _meshFieldView = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetWindowState(WindowStateSettings value)
    {
        if (value.Equals(_windowState)) return;
        _windowState = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetPrecastWindowState(WindowStateSettings value)
    {
        // Compared against the precast default, so passing an equal 1440 by 900 maximized state on
        // first use emits nothing.
        if (value.Equals(_precastWindowState)) return;
        _precastWindowState = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetPrecastExampleNoticeClosed(bool value)
    {
        if (_precastExampleNoticeClosed == value) return;
        _precastExampleNoticeClosed = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetPrecastStarterLeft(bool value)
    {
        if (_precastStarterLeft == value) return;
        _precastStarterLeft = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetPrecastStageInputsFolded(bool value)
    {
        if (_precastStageInputsFolded == value) return;
        _precastStageInputsFolded = value;
        _changed.OnNext(Unit.Default);
    }

    public void SetTrialStartedShown(bool value)
    {
        if (_trialStartedShown == value) return;
        _trialStartedShown = value;
        _changed.OnNext(Unit.Default);
    }
}
