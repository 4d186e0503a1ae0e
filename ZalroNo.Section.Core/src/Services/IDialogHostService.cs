/*
 * Shows each app dialog as an awaitable task; only autosave recovery and cover fix consent return
 * the engineer's answer.
 */
using ZalroNo.Update;
using System.Threading.Tasks;

namespace ZalroNo.Section.Core.Services;

public interface IDialogHostService {
    Task ShowAboutAsync();
    Task ShowLicenseAsync();
    Task ShowTrialEndedAsync();
    Task ShowTrialStartedAsync(string opening, string afterTheTrial);
    Task ShowWhatsNewAsync(bool markAsSeen = true);
    Task ShowReleaseNotesOfAsync(string version);
    Task ShowFeedbackAsync(string stateJson, string attachmentFileName, FeedbackPrefill prefill);
    Task ShowForceUpdateAsync(VersionPolicyEvaluation evaluation);
    /// <summary>
    /// Takes the elapsed time as a ready-made string rather than as a duration.
    /// </summary>
    Task<AutosaveRecoveryAnswer> ShowAutosaveRecoveryAsync(string fileName, string timeAgo);
    Task<CoverFixConsent> ShowCoverFixConsentAsync(CoverFixConsentRequest request);
}
