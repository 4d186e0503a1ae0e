/*
 * Answers every request to the program's dialog host at once: each call completes without showing
 * a window, so code that awaits a dialog runs straight through in tests. Only the two dialogs that
 * return a value give an answer, and it is always the same one.
 */
using ZalroNo.Section.Core.Services;
using ZalroNo.Update;

namespace ZalroNo.Section.WPF.Tests;

/// <summary>The dialogs, WPF windows in the program: none is shown, each is answered as a closed dialog.</summary>
public sealed class ScriptedShell : IDialogHostService
{
    public Task ShowAboutAsync() => Task.CompletedTask;
    public Task ShowLicenseAsync() => Task.CompletedTask;
    public Task ShowTrialEndedAsync() => Task.CompletedTask;
    public Task ShowTrialStartedAsync(string opening, string afterTheTrial) => Task.CompletedTask;
    public Task ShowWhatsNewAsync(bool markAsSeen = true) => Task.CompletedTask;
    public Task ShowReleaseNotesOfAsync(string version) => Task.CompletedTask;
    public Task ShowFeedbackAsync(string stateJson, string attachmentFileName, FeedbackPrefill prefill) => Task.CompletedTask;
    public Task ShowForceUpdateAsync(VersionPolicyEvaluation evaluation) => Task.CompletedTask;
    /// <summary>
    /// Always answers Discard, whatever file name and age are passed in.
    /// </summary>
    public Task<AutosaveRecoveryAnswer> ShowAutosaveRecoveryAsync(string fileName, string timeAgo) => Task.FromResult(AutosaveRecoveryAnswer.Discard);
    /// <summary>
    /// Always answers Skip, whatever request is passed in.
    /// </summary>
    public Task<CoverFixConsent> ShowCoverFixConsentAsync(CoverFixConsentRequest request) => Task.FromResult(CoverFixConsent.Skip);
}
