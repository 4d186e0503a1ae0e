using System;

using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Machine wide presentation preferences: things that belong to the computer
/// rather than to any one project, so they are kept per user instead of being
/// saved with each design.
/// </summary>
public interface IAppSettingsService {
    AppThemePreference Theme { get; }

    /// <summary>Whether scrolling the wheel over focused input fields edits their spinners.</summary>
    bool ScrollToChangeEnabled { get; }

    /// <summary>Whether the shell shows its own confirmation after each applied edit.</summary>
    bool UndoRedoMessagesEnabled { get; }

    /// <summary>
    /// How the strand detailing design check treats its checks. This is not a
    /// project choice, so it lives here rather than in the project state.
    /// </summary>
    StrandDetailing StrandDetailing { get; }

    /// <summary>
    /// Version the welcome notice last appeared for, so it shows once per
    /// release rather than once per launch.
    /// </summary>
    string LastSeenVersion { get; }

    /// <summary>The key the help chat signs in with, saved once here like every other setting.</summary>
    string GeminiApiKey { get; }

    /// <summary>Whether the first run has been completed.</summary>
    bool HasCompletedFirstRun { get; }

    /// <summary>Custom rebar quick pattern rows.</summary>
    QuickPatternSettings QuickPatterns { get; }

    /// <summary>The reinforcement card's toggle states.</summary>
    ReinforcementViewSettings ReinforcementView { get; }

    /// <summary>The design forces card's view settings.</summary>
    DesignForcesViewSettings DesignForcesView { get; }

    /// <summary>The Results card's view settings.</summary>
    ResultsViewSettings ResultsView { get; }

    /// <summary>The mesh field's display-only toggles.</summary>
    MeshFieldViewSettings MeshFieldView { get; }

    /// <summary>The section window's position and size, so it reopens as the engineer left it.</summary>
    WindowStateSettings WindowState { get; }

    /// <summary>The Precast Element window's position and size, kept apart from <see cref="WindowState"/>.</summary>
    WindowStateSettings PrecastWindowState { get; }

    /// <summary>Whether the precast example notice has been closed.</summary>
    bool PrecastExampleNoticeClosed { get; }

    /// <summary>Which starter's chip is on the left, so the engineer's pick persists once chosen.</summary>
    bool PrecastStarterLeft { get; }

    /// <summary>Whether the precast stage inputs are folded.</summary>
    bool PrecastStageInputsFolded { get; }

    /// <summary>Whether the trial-started notice has been shown on this machine.</summary>
    bool TrialStartedShown { get; }

    /// <summary>Fires once per applied save after the file was written.</summary>
    IObservable<System.Reactive.Unit> Changed { get; }

    /// <summary>
    /// Each setter replaces one setting and saves it. Changed fires after the file is written, so
    /// subscribers read the new value.
    /// </summary>
    void SetTheme(AppThemePreference value);

    void SetScrollToChangeEnabled(bool value);

    void SetUndoRedoMessagesEnabled(bool value);

    /// <summary>
    /// This applies to the whole machine; a Precast Element project uses its own choice instead.
    /// </summary>
    void SetStrandDetailing(StrandDetailing value);

    /// <summary>
    /// Record the running version once the welcome notice has shown, so the notice stays hidden
    /// until the next release.
    /// </summary>
    void SetLastSeenVersion(string value);

    /// <summary>
    /// The key is kept with the other per-user settings on this machine, never in a project file.
    /// </summary>
    void SetGeminiApiKey(string value);

    void SetHasCompletedFirstRun(bool value);

    void SetQuickPatterns(QuickPatternSettings value);

    void SetReinforcementView(ReinforcementViewSettings value);

    void SetDesignForcesView(DesignForcesViewSettings value);

    void SetResultsView(ResultsViewSettings value);

    void SetMeshFieldView(MeshFieldViewSettings value);

    /// <summary>
    /// Kept in a separate slot from PrecastWindowState, so saving one window's bounds never moves
    /// the other window.
    /// </summary>
    void SetWindowState(WindowStateSettings value);

    void SetPrecastWindowState(WindowStateSettings value);

    void SetPrecastExampleNoticeClosed(bool value);

    void SetPrecastStarterLeft(bool value);

    void SetPrecastStageInputsFolded(bool value);

    /// <summary>
    /// Set once the notice has appeared, so it shows at most once on this machine.
    /// </summary>
    void SetTrialStartedShown(bool value);
}
