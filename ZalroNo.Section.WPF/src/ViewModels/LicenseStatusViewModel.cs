using System;
using System.Diagnostics;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Licensing;
using ZalroNo.Section.WPF.Licensing;

namespace ZalroNo.Section.WPF.ViewModels;

// The running state, put in words for the status bar: how much time is left, or
// why nothing may be edited, with the colour that says how bad it is.
// DescribeState is the part that can be judged on its own.

public partial class LicenseStatusViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// The neutral colour, used until something asks for more.
    /// </summary>
    private const string NeutralBrushKey = "TextFillColorSecondaryBrush";

    /// <summary>
    /// Shown before the first emission: no text and the neutral colour.
    /// </summary>
    [ObservableAsProperty] private string _statusText = string.Empty;
    [ObservableAsProperty] private string _statusBrushKey = NeutralBrushKey;
    private readonly ObservableAsPropertyHelper<string> _statusTextHelper;
    private readonly ObservableAsPropertyHelper<string> _statusBrushKeyHelper;
    private readonly CompositeDisposable _subscriptions = new();

    /// <param name="timeProvider">Defaults to the system clock; the test injects a moment the trial has run out at.</param>
    public LicenseStatusViewModel(
        ILicenseService licenseService,
        LicensingEnforcement enforcement,
        TimeProvider? timeProvider = null)
    {
        var clock = timeProvider ?? TimeProvider.System;

        // The elapsed time only moves forward when something recomputes it, so
        // the state is revisited every minute as well as when it changes.
        var now = Observable.Interval(TimeSpan.FromMinutes(1))
            .Select(_ => clock.GetUtcNow())
            .StartWith(clock.GetUtcNow());

        // CombineLatest needs all three inputs. The time stream emits at once, so text appears as
        // soon as the state and enforcement have each emitted. Without enforcement the text is
        // empty. Most minute ticks give the same text again, and DistinctUntilChanged drops those.
        _statusTextHelper = licenseService.State
            .CombineLatest(enforcement.Changes, now,
                (state, enforced, at) => enforced ? StatusBarText(state, at) : string.Empty)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.StatusText)
            .DisposeWith(_subscriptions);

        // The colour follows the state alone. Neither enforcement nor the clock changes it, so it
        // can differ from an empty text.
        _statusBrushKeyHelper = licenseService.State
            .Select(BrushKeyFor)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.StatusBrushKey)
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// The test is inclusive: a trial ending exactly seven days from now already shows its
    /// countdown, and a later end reads just "Trial". A trial past its calendar end also passes the
    /// test and reports the usage it has left.
    /// </summary>
    private static readonly TimeSpan TrialsLastWeek = TimeSpan.FromDays(7);

    /// <summary>
    /// In a trial's last week, what is left of it; otherwise the state as it reads
    /// when enforced.
    /// </summary>
    public static string StatusBarText(LicenseState state, DateTimeOffset now) =>
        state is LicenseState.Trial trial && trial.CalendarEndsUtc - now <= TrialsLastWeek
            ? TrialLeft(trial, now)
            : DescribeState(state, enforced: true);

    /// <summary>
    /// The days left while the calendar still runs, the usage left once it has
    /// ended.
    /// </summary>
    public static string TrialLeft(LicenseState.Trial trial, DateTimeOffset now)
    {
        // At the exact end moment the calendar counts as ended, so the usage left is reported
        // instead of days.
        if (trial.CalendarEndsUtc <= now)
            return UseLeft(trial);

        return DaysLeft(trial, now);
    }

    /// <summary>
    /// Whole days left, rounded down.
    /// </summary>
    private static string DaysLeft(LicenseState.Trial trial, DateTimeOffset now)
    {
        // Rounded down: 2.9 days gives "2 days left", 1.5 gives "1 day left", and 0.4 gives "less
        // than a day left".
        var days = Math.Floor((trial.CalendarEndsUtc - now).TotalDays);
        return days >= 2
            ? $"Trial - {days:0} days left"
            : days == 1
                ? "Trial - 1 day left"
                : "Trial - less than a day left";
    }

    /// <summary>
    /// Whole minutes of use left, rounded down; under a minute it says so.
    /// </summary>
    private static string UseLeft(LicenseState.Trial trial)
    {
        // 45.7 minutes gives "45 min of use left". Anything under one, zero or negative included,
        // gives the under-a-minute text.
        var minutes = Math.Floor(trial.UsageLeft.TotalMinutes);
        return minutes >= 1
            ? $"Trial - {minutes:0} min of use left"
            : "Trial - less than a minute of use left";
    }

    /// <summary>
    /// What the state is, whether or not anything is allowed to act on it - for a
    /// build that never enforces too, where a spent trial reads as spent. A state
    /// with no words throws rather than leaving a blank bar.
    /// </summary>
    public static string DescribeState(LicenseState state, bool enforced) => state switch
    {
        LicenseState.Unlicensed => "Unlicensed",
        LicenseState.Trial => "Trial",
        LicenseState.ReadOnly => enforced ? "Read-only - a license is needed to edit" : "Trial spent",
        LicenseState.Licensed licensed => $"Licensed - {licensed.SeatsUsed} of {licensed.SeatCount} seats in use",
        // Offline, with the entitlement already confirmed.
        LicenseState.Grace { EntitlementConfirmed: true } => "Licensed - working offline",
        LicenseState.Grace => "Checking - the license server has not answered yet",
        LicenseState.WarnReconnect => "Licensed - connect to renew",
        LicenseState.SeatsFull seatsFull => $"All {seatsFull.SeatCount} seats in use",
        _ => throw new UnreachableException(
            $"{nameof(LicenseState)} gained the case {state.GetType().Name}; the status bar has no words for it."),
    };

    /// <summary>
    /// The neutral colour for every state that is not calling for attention, a
    /// warning for those that are, and success for a license. Like DescribeState,
    /// an unknown state throws.
    /// </summary>
    public static string BrushKeyFor(LicenseState state) => state switch
    {
        LicenseState.Unlicensed => NeutralBrushKey,
        LicenseState.Trial => NeutralBrushKey,
        LicenseState.ReadOnly => "WarningBrush",
        LicenseState.Licensed => "SuccessBrush",
        LicenseState.Grace => NeutralBrushKey,
        LicenseState.WarnReconnect => "WarningBrush",
        LicenseState.SeatsFull => "WarningBrush",
        _ => throw new UnreachableException(
            $"{nameof(LicenseState)} gained the case {state.GetType().Name}; the status bar has no colour for it."),
    };

    /// <summary>
    /// Disposing the subscriptions also stops the per-minute timer.
    /// </summary>
    public void Dispose()
    {
        _subscriptions.Dispose();
        GC.SuppressFinalize(this);
    }
}
