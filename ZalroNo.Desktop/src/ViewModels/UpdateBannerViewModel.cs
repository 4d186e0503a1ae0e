using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using ZalroNo.Telemetry;
using ZalroNo.UI.Controls;
using ZalroNo.Update;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Desktop.ViewModels
{
	/// <summary>
	/// What the banner's primary button does.
	/// </summary>
	public enum UpdateBannerAction
	{
		None = 0,
		/// <summary>Open the manual download page (the link).</summary>
		OpenDownload = 1,
		/// <summary>Apply the staged update and restart (primary).</summary>
		Restart = 2,
		/// <summary>Start a user-initiated update download (silent retry - no view navigation).</summary>
		Download = 3,
		/// <summary>An update is underway - the user can't interact.</summary>
		Busy = 4
	}

	/// <summary>
	/// The single way the user hears about updates. One banner, a handful of states: a staged update
	/// waiting for a restart, a download in progress, a version policy warning (recommended or required)
	/// and a failed download. Put-off banners come back: see the reminder and nag timers below.
	/// </summary>
	public partial class UpdateBannerViewModel : ReactiveObject, IDisposable
	{
		private const string DefaultLinkText = "Download manually";

		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		private readonly IUpdateService _updateService;
		private readonly ITelemetryService _telemetry;
		private readonly string _manualDownloadUrl;
		private readonly bool _isInstalled;
		private readonly bool _restartReopensWork;
		private readonly Func<string, Task>? _showReleaseNotes;
		private readonly IScheduler _timerScheduler;
		private static readonly TimeSpan NagInterval = TimeSpan.FromMinutes(15);
		internal static readonly TimeSpan ReminderInterval = TimeSpan.FromHours(4);

		/// <summary>
		/// How long a put-off lasts while a soft block stands. Shorter than <see cref="ReminderInterval"/> so
		/// the offer comes back sooner.
		/// </summary>
		internal static readonly TimeSpan SoftBlockReminderInterval = TimeSpan.FromHours(1);

		/// <summary>
		/// How long the user must be away before a put-off staged update is offered again on their return.
		/// </summary>
		internal static readonly TimeSpan ReturnAfterIdle = TimeSpan.FromMinutes(30);

		/// <summary>
		/// Applying this also resets the bound texts to these values while hidden.
		/// </summary>
		private static readonly BannerState Hidden = new BannerState(false, BannerMode.UpdateReady, "", "", UpdateBannerAction.None, "Later", null, DefaultLinkText, null);

		private IDisposable? _nagTimerSubscription;
		private IDisposable? _reminderSubscription;

		// What the current banner was, for telemetry: a banner re-emits on every status change, but the user
		// saw one banner of this mode. Reset whenever it hides, so coming back is a fresh Shown.
		private ShownBanner? _shown;

		// The last evaluated state, kept as fields - the triggers that bring a put-off update back have to
		// check what it was.
		private bool _staged;
		/// <summary>
		/// Matches the Allowed seed the policy stream starts with.
		/// </summary>
		private VersionPolicyEvaluation _policy = VersionPolicyEvaluation.CreateAllowed();
		private AppUpdateInfo? _offered;

		// Inputs the reducer (ComputeBanner) can't get from the update service ride on their own subjects,
		// combined in below: a latched failure that stays on screen through Downloading, a put-off banner,
		// a put-off download and a user-initiated download in flight.
		private readonly BehaviorSubject<bool> _failureLatched = new BehaviorSubject<bool>(false);
		private readonly BehaviorSubject<bool> _dismissed = new BehaviorSubject<bool>(false);

		// Set when the banner was put off during a download - tracked apart from the other dismissal so
		// putting one off doesn't hide the other banners.
		private readonly BehaviorSubject<bool> _downloadDismissed = new BehaviorSubject<bool>(false);
		private readonly BehaviorSubject<bool> _userUpdateInFlight = new BehaviorSubject<bool>(false);

		// The action the primary button performs for the current banner.
		private readonly BehaviorSubject<UpdateBannerAction> _action = new BehaviorSubject<UpdateBannerAction>(UpdateBannerAction.None);

		// Versions whose banner was dismissed, so the next Shown is reported as a reminder.
		private readonly HashSet<string> _dismissedOffers = new HashSet<string>();

		// Versions already brought back by a save - a save brings each offer back only once.
		private readonly HashSet<string> _offersBroughtBackBySave = new HashSet<string>();

		[Reactive]
		private bool _isVisible;

		[Reactive]
		private BannerMode _bannerMode;

		[Reactive]
		private string? _linkUrl;

		[Reactive]
		private int? _downloadProgress;

		[Reactive]
		private string? _waitingUpdateText;

		[Reactive]
		private string? _releaseNotesText;

		[Reactive]
		private string _message = "A new version is ready.";

		[Reactive]
		private string _actionButtonText = "Restart Now";

		[Reactive]
		private string _dismissButtonText = "Later";

		[Reactive]
		private string _linkText = DefaultLinkText;

		public System.IObservable<UpdateBannerAction> Action => _action.AsObservable();

		public IObservable<VersionPolicyEvaluation> HardBlockDetected { get; }

		public ReactiveCommand<Unit, Unit> PrimaryActionCommand { get; }
		public ReactiveCommand<Unit, Unit> DismissCommand { get; }
		public ReactiveCommand<Unit, Unit> RestartCommand { get; }
		public ReactiveCommand<Unit, Unit> ShowReleaseNotesCommand { get; }

		/// <summary>
		/// OpenDownload is not actionable here; the link handles it.
		/// </summary>
		internal static bool IsActionable(UpdateBannerAction action) => action switch
		{
			UpdateBannerAction.Restart => true,
			UpdateBannerAction.Download => true,
			_ => false,
		};

		public UpdateBannerViewModel(
			IUpdateService updateService,
			UpdateOptions updateOptions,
			ITelemetryService telemetry,
			IObservable<Unit> engineerActivity,
			IObservable<VersionPolicyEvaluation>? policyEvaluation = null,
			bool restartReopensWork = false,
			IScheduler? timerScheduler = null,
			Func<string, Task>? showReleaseNotes = null,
			IObservable<Unit>? workSaved = null)
		{
			_updateService = updateService;
			_telemetry = telemetry;
			_manualDownloadUrl = updateOptions.ManualDownloadUrl;
			_isInstalled = updateService.IsInstalled;
			_restartReopensWork = restartReopensWork;
			_showReleaseNotes = showReleaseNotes;
			// Timers run on this scheduler, but their effects are observed on the main thread.
			_timerScheduler = timerScheduler ?? RxSchedulers.TaskpoolScheduler;

			// The primary button is enabled only for actions it can carry out.
			var canExecute = _action.Select(IsActionable);
			PrimaryActionCommand = ReactiveCommand.CreateFromTask(RunPrimaryActionAsync, canExecute);
			DismissCommand = ReactiveCommand.Create(() =>
			{
				// What's visible right now - and only what's visible. A dismissal that showed nothing
				// starts no countdown.
				BannerMode? dismissed = IsVisible ? BannerMode : null;
				// Runs before the dismissal subjects fire, because hiding clears _shown and there
				// would be nothing left to report.
				TrackDismissed();
				// A trigger that brought the banner back is used up here, so a later re-show after
				// this dismissal is reported as Reminder instead.
				_pendingTrigger = null;
				if (dismissed == BannerMode.UpdateDownloading)
				{
					// A download being put off has its own subject, so it doesn't hide the other banners.
					_downloadDismissed.OnNext(true);
					StartReminder();
					return;
				}

				// Failed and Warning dismissals start no timer. They stay hidden until a failure
				// notification, a Ready after a failure, or a bring-back trigger clears
				// _dismissed.
				_dismissed.OnNext(true);
				if (dismissed == BannerMode.UpdateRequired)
				{
					// Required comes back every 15 minutes until it is dealt with.
					StartNagTimer();
				}
				else if (dismissed == BannerMode.UpdateReady)
				{
					StartReminder();
				}
			});
			// Enabled whenever the service is ReadyToInstall, even while the banner is hidden or put
			// off. It reports the TitleBar surface, where its button sits; the banner's own button reports Banner.
			RestartCommand = ReactiveCommand.CreateFromTask(async () => { await _updateService.ApplyUpdateAndRestartAsync(UpdateSurface.TitleBar); }, _updateService.Status.Select(s => s == UpdateStatus.ReadyToInstall).ObserveOn(RxSchedulers.MainThreadScheduler));
			ShowReleaseNotesCommand = ReactiveCommand.CreateFromTask(ShowReleaseNotesAsync, this.WhenAnyValue(x => x.ReleaseNotesText).Select(text => text != null));

			// The seed lets CombineLatest emit before any policy arrives. With no policy source,
			// the policy stays Allowed for the object's lifetime.
			var policyEvents = (policyEvaluation ?? Observable.Empty<VersionPolicyEvaluation>())
				.StartWith(VersionPolicyEvaluation.CreateAllowed());

			// Built from the raw source without the Allowed seed, so it only fires for real
			// evaluations.
			HardBlockDetected = policyEvaluation
				?.Where(e => e.EnforcementLevel == EnforcementLevel.HardMinimum && !e.IsAllowed)
					?? Observable.Empty<VersionPolicyEvaluation>();

			_updateService.UpdateFailureNotification
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(_ =>
				{
					// Latch the failure; Downloading can intervene soon after, and the banner would
					// otherwise fall through to Hidden. The latch clears on Ready.
					_dismissed.OnNext(false);
					_failureLatched.OnNext(true);
				})
				.DisposeWith(_disposables);

			_updateService.Status
				.Where(s => s == UpdateStatus.ReadyToInstall)
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(_ =>
				{
					// Ready is the end of a failed-download episode; the next one should be heard once.
					if (_failureLatched.Value)
					{
						_dismissed.OnNext(false);
					}
					_failureLatched.OnNext(false);
				})
				.DisposeWith(_disposables);

			// A policy warning on an installed app that hasn't started updating yet: start the silent
			// download once.
			policyEvents
				.CombineLatest(_updateService.Status, (policy, status) => (policy, status))
				.Where(t => t.policy.ShowWarning && _isInstalled && t.status == UpdateStatus.Idle)
				.Take(1)
				.ObserveOn(RxSchedulers.TaskpoolScheduler)
				.Subscribe(_ => TriggerSilentDownload())
				.DisposeWith(_disposables);

			_updateService.Status
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(s => _staged = s == UpdateStatus.ReadyToInstall)
				.DisposeWith(_disposables);
			policyEvents
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(p => _policy = p)
				.DisposeWith(_disposables);

			// When an engineer returns after being away for the idle threshold, bring back a staged update
			// that was put off. Fires on the activity that ends the idle stretch.
			DateTimeOffset lastActivity = _timerScheduler.Now;
			engineerActivity
				.Select(_ =>
				{
					DateTimeOffset now = _timerScheduler.Now;
					// Reads the timer scheduler's clock, so a test scheduler controls idle time as
					// well as the timers.
					TimeSpan away = now - lastActivity;
					lastActivity = now;
					return away;
				})
				.Where(away => away >= ReturnAfterIdle)
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(_ => BringTheStagedUpdateBack("Return"))
				.DisposeWith(_disposables);

			// Saved work brings a put-off staged update back too - once per offered version.
			(workSaved ?? Observable.Empty<Unit>())
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Where(_ => StagedUpdateIsPutOff && _offersBroughtBackBySave.Add(OfferKey(_offered?.Version)))
				.Subscribe(_ => BringTheStagedUpdateBack("Save"))
				.DisposeWith(_disposables);

			// Every input to "what does the banner show?" is combined into one pipeline - status,
			// availability, progress, policy, failure latch, the two dismissals, the user-update flag.
			// DistinctUntilChanged on the state is the cheap part - status flips can be chatty.
			Observable.CombineLatest(
					_updateService.Status.CombineLatest(_updateService.AvailableUpdate, _updateService.DownloadProgress, (status, updateInfo, progress) => (status, updateInfo, progress)),
					policyEvents,
					_failureLatched,
					_dismissed.CombineLatest(_downloadDismissed, (dismissed, downloadDismissed) => (dismissed, downloadDismissed)),
					_userUpdateInFlight,
					(service, policy, failureLatched, dismiss, inFlight) => new BannerInputs(service.status, service.updateInfo, service.progress, policy, failureLatched, dismiss.dismissed, dismiss.downloadDismissed, inFlight))
				.Select(ComputeBannerState)
				.DistinctUntilChanged()
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(ApplyBannerState)
				.DisposeWith(_disposables);
		}

		internal BannerState ComputeBannerState(BannerInputs inputs)
		{
			// Checked first: a hard block hides the banner whatever else is going on.
			if (inputs.Policy.EnforcementLevel == EnforcementLevel.HardMinimum && !inputs.Policy.IsAllowed)
			{
				// A hard block has its own blocking screen (HardBlockDetected); the banner stays out of the way.
				return Hidden;
			}

			// Offered is stamped on every branch, including Hidden, so _offered and telemetry see
			// the current offer even when nothing shows.
			var banner = ComputeBanner(inputs) with { Offered = inputs.UpdateInfo };

			// The staged update gets its waiting text whenever it isn't what the banner asks for right now.
			var readyToApply = inputs.Status == UpdateStatus.ReadyToInstall && (banner is not { IsVisible: true, Action: UpdateBannerAction.Restart });
			return readyToApply
				? banner with { WaitingUpdateText = inputs.UpdateInfo == null ? "Restart to update" : $"Restart to update to {inputs.UpdateInfo.Version}" }
				: banner;
		}

		private BannerState ComputeBanner(BannerInputs inputs)
		{
			// A staged update that hasn't been put off: offer the restart.
			if (inputs.Status == UpdateStatus.ReadyToInstall && !inputs.Dismissed && !inputs.DownloadDismissed)
			{
				var mode = BannerMode.UpdateReady;
				// A policy message replaces the version text; the reopen note is added to
				// whichever is used.
				var message = inputs.Policy is { ShowWarning: true, Message: { } warningMessage }
					? warningMessage
					: inputs.UpdateInfo == null ? "A new version is ready." : $"{(inputs.UpdateInfo.Channel.IsPreRelease ? "Pre-release" : "Version")} {inputs.UpdateInfo.Version} is ready.";
				if (_restartReopensWork)
				{
					message += " Your open work comes back as you left it.";
				}

				var actionText = "Restart Now";
				var action = UpdateBannerAction.Restart;
				var dismissText = "Later";
				var linkUrl = default(string);
				var linkText = DefaultLinkText;
				var downloadProgress = default(int?);
				var waitingText = default(string);
				var releaseNotesFor = default(AppUpdateInfo);
				// Release notes are offered only when a handler was supplied and the channel isn't
				// pre-release.
				if (_showReleaseNotes != null && inputs.UpdateInfo?.Channel is { IsPreRelease: false })
				{
					releaseNotesFor = inputs.UpdateInfo;
				}

				return new BannerState(true, mode, message, actionText, action, dismissText, linkUrl, linkText, downloadProgress, waitingText, null, releaseNotesFor);
			}

			// Failure - shows only until dismissed. The failure latch keeps it visible through a
			// transient Downloading instead of flickering Hidden.
			if (inputs.FailureLatched && !inputs.Dismissed)
			{
				var (retryLabel, retryAction) = ResolveRetryAction(inputs, "Try Again");

				return new BannerState(true, BannerMode.UpdateFailed,
					"Automatic update failed. Please download the latest version manually.",
					retryLabel, retryAction,
					"Dismiss", _manualDownloadUrl, DeriveLinkText(_manualDownloadUrl), null);
			}

			// A version policy warning with nothing on its way: offer the update.
			if (inputs.Policy.ShowWarning && !inputs.Dismissed && (!_isInstalled || inputs.Status == UpdateStatus.Idle || inputs.UserUpdateInFlight))
			{
				// SoftMinimum becomes Required, which nags again after dismissal. Every other
				// level is a Warning, which stays dismissed.
				var mode = inputs.Policy.EnforcementLevel == EnforcementLevel.SoftMinimum
					? BannerMode.UpdateRequired
					: BannerMode.UpdateWarning;

				var (retryLabel, retryAction) = ResolveRetryAction(inputs, "Update Now");

				return new BannerState(true, mode, inputs.Policy.Message ?? DefaultPolicyMessage(inputs.Policy),
					retryLabel, retryAction,
					mode == BannerMode.UpdateRequired ? "Dismiss" : "Remind Me Later",
					_manualDownloadUrl, DeriveLinkText(_manualDownloadUrl), null);
			}

			// A download in progress that wasn't put off: a quiet "an update is getting ready" the user
			// can put off.
			if (inputs.Status == UpdateStatus.Downloading && !inputs.Dismissed && !inputs.DownloadDismissed)
			{
				return new BannerState(true, BannerMode.UpdateDownloading,
					inputs.UpdateInfo == null ? "A new version is downloading." : $"Version {inputs.UpdateInfo.Version} is downloading.",
					"", UpdateBannerAction.None,
					"Later", null, DefaultLinkText, inputs.DownloadProgress);
			}

			return Hidden;
		}

		private (string Label, UpdateBannerAction Action) ResolveRetryAction(BannerInputs inputs, string label)
		{
			if (_isInstalled)
			{
				// Busy is not actionable, so the primary button is disabled while the user's
				// download runs.
				return inputs.UserUpdateInFlight ? ("Updating...", UpdateBannerAction.Busy) : (label, UpdateBannerAction.Download);
			}
			// Without an install there is no in-app update, only the manual link.
			return ("", UpdateBannerAction.None);
		}

		private string? _pendingTrigger;
		private AppUpdateInfo? _releaseNotesFor;

		private void ApplyBannerState(BannerState state)
		{
			Message = state.Message;
			BannerMode = state.Mode;
			ActionButtonText = state.ActionButtonText;
			DismissButtonText = state.DismissButtonText;
			LinkUrl = state.LinkUrl;
			LinkText = state.LinkText;
			DownloadProgress = state.DownloadProgress;
			WaitingUpdateText = state.WaitingUpdateText;
			_releaseNotesFor = state.ReleaseNotesFor;
			_offered = state.Offered;
			// Null hides the release-notes link and, through the command's canExecute, disables
			// it.
			ReleaseNotesText = state.ReleaseNotesFor != null ? "What's new in " + state.ReleaseNotesFor.Version : null;
			IsVisible = state.IsVisible;
			// Drives PrimaryActionCommand's canExecute.
			_action.OnNext(state.Action);
			TrackShown(state);
		}

		/// <summary>True while a staged update has been put off.</summary>
		private bool StagedUpdateIsPutOff => _staged && (_dismissed.Value || _downloadDismissed.Value);

		private void BringTheStagedUpdateBack(string trigger)
		{
			if (!StagedUpdateIsPutOff)
			{
				return;
			}
			_pendingTrigger = trigger;

			// A put-off shows no banner, so there's nothing to dismiss - this is a countdown simply ending,
			// which is what makes the pipeline run again and the banner return.
			_reminderSubscription?.Dispose();
			_downloadDismissed.OnNext(false);
			_dismissed.OnNext(false);
		}

		private void TrackShown(BannerState state)
		{
			if (!state.IsVisible)
			{
				_shown = null;
				return;
			}

			var current = _shown;
			// A re-emit in the same mode is not a new Shown; a mode change is. For example,
			// Downloading followed by Ready reports two Shown events.
			if (current != null && current.Mode == state.Mode)
			{
				return;
			}

			var toVersion = state.Offered?.Version;

			// A staged update brought back by a trigger reports that trigger; a re-offer after a dismissal
			// is a Reminder; anything else is First.
			string trigger = _pendingTrigger is { } pending && state.Mode == BannerMode.UpdateReady
				? pending
				: _dismissedOffers.Contains(OfferKey(toVersion)) ? "Reminder" : "First";
			_pendingTrigger = null;
			var banner = new ShownBanner(state.Mode, state.Offered?.Channel ?? _updateService.Channel, toVersion, trigger);
			_shown = banner;
			TrackBanner("Update.BannerShown", banner);
		}

		private void TrackDismissed()
		{
			var banner = _shown;
			if (banner == null)
			{
				return;
			}

			_dismissedOffers.Add(OfferKey(banner.ToVersion));
			TrackBanner("Update.BannerDismissed", banner);
		}

		/// <summary>
		/// Every offer without a version shares the one key.
		/// </summary>
		private static string OfferKey(string? toVersion) => toVersion ?? "";

		private void TrackBanner(string eventName, ShownBanner banner)
		{
			var properties = UpdateTelemetry.VersionProperties(banner.Channel, _updateService.CurrentVersion, banner.ToVersion);
			properties["Mode"] = ModeName(banner.Mode);
			properties["Trigger"] = banner.Trigger;
			_telemetry.TrackEvent(eventName, properties);
		}

		private static string ModeName(BannerMode mode) => mode switch
		{
			BannerMode.UpdateReady => "Ready",
			BannerMode.UpdateDownloading => "Downloading",
			BannerMode.UpdateFailed => "Failed",
			BannerMode.UpdateRequired => "Required",
			BannerMode.UpdateWarning => "Warning",
			_ => throw new System.Runtime.CompilerServices.SwitchExpressionException(mode),
		};

		#region Actions

		private async Task ShowReleaseNotesAsync()
		{
			var offer = _releaseNotesFor;
			if (offer == null || _showReleaseNotes == null)
			{
				return;
			}

			_telemetry.TrackEvent("Update.ReleaseNotesOpened", UpdateTelemetry.VersionProperties(offer.Channel, _updateService.CurrentVersion, offer.Version));
			await _showReleaseNotes(offer.Version);
		}

		private async Task RunPrimaryActionAsync()
		{
			switch (_action.Value)
			{
				case UpdateBannerAction.Restart:
					// Reported as the Banner surface, unlike RestartCommand's TitleBar.
					await _updateService.ApplyUpdateAndRestartAsync(UpdateSurface.Banner);
					break;
				case UpdateBannerAction.Download:
					// No view navigation, no separate code path: a user-initiated update download.
					StartUserInitiatedUpdate();
					break;
			}
		}

		#endregion

		#region Helpers

		private static string DefaultPolicyMessage(VersionPolicyEvaluation evaluation)
		{
			return evaluation.EnforcementLevel == EnforcementLevel.SoftMinimum
				? $"Version {evaluation.RequiredVersion} is required. Please update."
				: $"Version {evaluation.RequiredVersion} is recommended. Please update soon.";
		}

		private void TriggerSilentDownload()
		{
			// Fire and forget - the banner watches Status for Downloading/Ready/Failed.
			_ = _updateService.CheckForUpdatesAsync();
		}

		private static string DeriveLinkText(string url)
		{
			if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
			{
				return url;
			}

			// The scheme, query and trailing slash are dropped; a string that isn't an absolute
			// URI is shown as given.
			return uri.Host + uri.AbsolutePath.TrimEnd('/');
		}

		private void StartNagTimer()
		{
			// A new dismissal replaces any pending nag rather than stacking a second one.
			StopNagTimer();

			_nagTimerSubscription = Observable.Timer(NagInterval, _timerScheduler)
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(_ => _dismissed.OnNext(false));
		}

		private void StartReminder()
		{
			// Each put-off restarts the countdown from now.
			_reminderSubscription?.Dispose();

			// While a soft block stands the put-off comes back in an hour, not four.
			var delay = _policy is { ShowWarning: true, EnforcementLevel: EnforcementLevel.SoftMinimum }
				? SoftBlockReminderInterval
				: ReminderInterval;
			_reminderSubscription = Observable.Timer(delay, _timerScheduler)
				.ObserveOn(RxSchedulers.MainThreadScheduler)
				.Subscribe(_ =>
				{
					// What was put off comes back.
					_downloadDismissed.OnNext(false);
					_dismissed.OnNext(false);
				});
		}

		private void StopNagTimer()
		{
			_nagTimerSubscription?.Dispose();
			_nagTimerSubscription = null;
		}

		private void StartUserInitiatedUpdate()
		{
			// The primary button shows Busy until the check, and any download it starts, has run.
			_userUpdateInFlight.OnNext(true);
			_ = RunAsync();

			async Task RunAsync()
			{
				try
				{
					await _updateService.CheckForUpdatesAsync();
				}
				finally
				{
					EndUserInitiatedUpdate();
				}
			}
		}

		private void EndUserInitiatedUpdate()
		{
			_userUpdateInFlight.OnNext(false);
		}

		public void Dispose()
		{
			StopNagTimer();
			_reminderSubscription?.Dispose();
			// Subscriptions go before the subjects complete, so completion pushes no final state
			// to the view.
			_disposables.Dispose();
			_failureLatched.OnCompleted();
			_dismissed.OnCompleted();
			_downloadDismissed.OnCompleted();
			_userUpdateInFlight.OnCompleted();
			_action.OnCompleted();
		}

		#endregion

		internal sealed record BannerInputs(
			UpdateStatus Status,
			AppUpdateInfo? UpdateInfo,
			int DownloadProgress,
			VersionPolicyEvaluation Policy,
			bool FailureLatched,
			bool Dismissed,
			bool DownloadDismissed,
			bool UserUpdateInFlight);

		internal sealed record BannerState(
			bool IsVisible,
			BannerMode Mode,
			string Message,
			string ActionButtonText,
			UpdateBannerAction Action,
			string DismissButtonText,
			string? LinkUrl,
			string LinkText,
			int? DownloadProgress,
			string? WaitingUpdateText = null,
			AppUpdateInfo? Offered = null,
			AppUpdateInfo? ReleaseNotesFor = null);

		private sealed record ShownBanner(BannerMode Mode, UpdateChannel Channel, string? ToVersion, string Trigger);
	}
}
