using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ZalroNo.Licensing;
using ZalroNo.Licensing.Floating;
using ZalroNo.Licensing.Wire;
using ZalroNo.Section.WPF.Licensing;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.WPF.ViewModels;

/// <summary>
/// The license dialog: key entry, the license's status and the key's seats.
/// </summary>
public partial class LicenseDialogViewModel : ReactiveObject, IDisposable
{
    private readonly ILicenseActivation _activation;
    private readonly ISeatBackend _seatBackend;
    private readonly LicensedProduct _product;
    private readonly TimeProvider _clock;
    private readonly CompositeDisposable _subscriptions = new();

    public LicenseDialogViewModel(
        ILicenseActivation activation,
        ILicenseService licenseService,
        LicensingEnforcement enforcement,
        LicenseRequestViewModel request,
        ISeatBackend seatBackend,
        LicensedProduct product,
        TimeProvider? timeProvider = null)
    {
        _activation = activation;
        _seatBackend = seatBackend;
        _product = product;
        Request = request;
        TimeProvider clock = timeProvider ?? TimeProvider.System;
        _clock = clock;
        // Helpers built on this stream update on the UI thread. The two above instead apply
        // DistinctUntilChanged before switching threads, so unchanged text never crosses to it.
        IObservable<LicenseState> observedState = licenseService.State.ObserveOn(RxSchedulers.MainThreadScheduler);

        // CombineLatest emits only after both the state and the enforcement stream have emitted
        // once; until then StatusText keeps its empty initial value.
        _statusTextHelper = licenseService.State
            .CombineLatest(enforcement.Changes, StatusTextFor)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(StatusText))
            .DisposeWith(_subscriptions);

        // The clock is read only when state or enforcement emits, so the trial's remaining time
        // does not count down between emissions.
        _trialLeftHelper = licenseService.State
            .CombineLatest(enforcement.Changes, (state, enforced) => TrialLeftFor(state, enforced, clock.GetUtcNow()))
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, nameof(TrialLeft))
            .DisposeWith(_subscriptions);

        // The key is not part of the state; it is read from the activation each time a state
        // arrives, and only then.
        _activatedKeyHelper = observedState
            .Select(_ => activation.ActivatedKey)
            .DistinctUntilChanged()
            .ToProperty(this, nameof(ActivatedKey))
            .DisposeWith(_subscriptions);

        _entitlementHelper = observedState
            .Select(EntitlementOf)
            .DistinctUntilChanged()
            .ToProperty(this, nameof(Entitlement))
            .DisposeWith(_subscriptions);

        // Days to run are computed against the local time of the state's arrival and stay as they
        // are until the next state.
        _validUntilHelper = observedState
            .Select(state => EntitlementOf(state) is { } entitlement ? ValidUntilFor(entitlement, clock.GetLocalNow()) : null)
            .DistinctUntilChanged()
            .ToProperty(this, nameof(ValidUntil))
            .DisposeWith(_subscriptions);

        // "Today" is judged when the state arrives, so a dialog left open past midnight still says
        // today until the next state.
        _lastConfirmedHelper = observedState
            .Select(state => LastConfirmedOf(state) is { } at ? LastConfirmedFor(at, clock.GetLocalNow()) : null)
            .DistinctUntilChanged()
            .ToProperty(this, nameof(LastConfirmed))
            .DisposeWith(_subscriptions);
    }

    [Reactive] private string _licenseKey = string.Empty;
    [ObservableAsProperty] private string _statusText = string.Empty;
    [ObservableAsProperty] private string? _activatedKey;
    [ObservableAsProperty] private Entitlement? _entitlement;
    [ObservableAsProperty] private string? _validUntil;
    [ObservableAsProperty] private string? _lastConfirmed;
    [Reactive] private string? _message;
    [Reactive] private bool _isActivating;

    // The deployment surface: what the coordinator has answered and where this install
    // stands. `Seats` is the holder lines; the SeatsTitle carries the count.
    [ObservableAsProperty] private string? _trialLeft;
    [Reactive] private IReadOnlyList<string>? _seats;
    [Reactive] private string _seatsTitle = string.Empty;
    [Reactive] private string? _usageLine;
    [Reactive] private Uri? _moreSeatsMail;

    public LicenseRequestViewModel Request { get; }

    /// <summary>
    /// One activation at a time, whose outcome is the dialog's outcome words.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanActivate))]
    private async Task Activate()
    {
        IsActivating = true;
        Message = null;
        try
        {
            LicenseState outcome = await _activation.ActivateAsync(LicenseKey);
            Message = MessageFor(outcome);
            // The typed key is cleared only once a key is activated, so a rejected key stays in
            // the box to be corrected.
            if (_activation.ActivatedKey is not null)
            {
                LicenseKey = string.Empty;
            }
        }
        finally
        {
            // Runs even when ActivateAsync throws, so CanActivate turns true again and the command
            // does not stay disabled.
            IsActivating = false;
        }
    }

    /// <summary>
    /// False while an activation is in flight, which keeps activations to one at a time; a blank or
    /// whitespace key never activates.
    /// </summary>
    private IObservable<bool> CanActivate => this.WhenAnyValue(x => x.LicenseKey, x => x.IsActivating,
        (key, activating) => !string.IsNullOrWhiteSpace(key) && !activating);

    [ReactiveCommand]
    private void RemoveKey()
    {
        _activation.RemoveKey();
        Message = null;
        Seats = null;
        UsageLine = null;
        MoreSeatsMail = null;
    }

    /// <summary>
    /// Reads this key's seats and usage from the coordinator and renders them. A cosmetic
    /// read: the dialog stays usable on the status words alone when the call is denied or
    /// the coordinator is out of reach.
    /// </summary>
    [ReactiveCommand]
    private async Task RefreshSeats()
    {
        // Read once, so the seat list and the usage figures both belong to the same key.
        string? key = _activation.ActivatedKey;
        if (key is null)
        {
            Seats = null;
            return;
        }

        // The two reads fail independently: a failed seat list leaves the previous Seats and
        // SeatsTitle in place and still tries the usage.
        try
        {
            SeatListResponse seatList = await _seatBackend.ListSeatsAsync(new SeatListRequest(key, _product.Id), CancellationToken.None);
            var holders = new List<string>();
            // Each holder line is rendered against the local time of this refresh.
            holders.AddRange(Enumerable.Select(seatList.Seats, seat => LicenseCopy.SeatLineFor(seat, _clock.GetLocalNow())));
            Seats = holders;
            SeatsTitle = LicenseCopy.SeatsTitleFor(seatList);
        }
        catch (Exception)
        {
            // Cosmetic read: the status banner and the usage line carry what the human needs.
        }

        try
        {
            SeatUsageResponse usage = await _seatBackend.GetUsageAsync(new SeatUsageRequest(key, _product.Id), CancellationToken.None);
            UsageLine = LicenseCopy.UsageLineFor(usage);

            // A mail draft only where the seats run short.
            MoreSeatsMail = SeatsAreShort(usage) ? LicenseCopy.MoreSeatsMailFor(_product, Entitlement, key, usage) : null;
        }
        catch (Exception)
        {
            UsageLine = null;
            // No mail button without a line it could be the consequence of.
            MoreSeatsMail = null;
        }
    }

    /// <summary>
    /// "more seats needed": this window's parallel demand met or outgrew the pool, or a
    /// launch was denied a seat.
    /// </summary>
    public static bool SeatsAreShort(SeatUsageResponse usage) =>
        usage.DenialCount > 0 || (usage.SeatCount > 0 && usage.PeakConcurrency >= usage.SeatCount);

    /// <summary>
    /// The license banner's own words: none for a trial under enforcement, and none under
    /// enforcement off for a state that holds no license.
    /// </summary>
    public static string StatusTextFor(LicenseState state, bool enforced) =>
        (enforced && state is not LicenseState.Trial)
            || state is not (LicenseState.Unlicensed or LicenseState.Trial or LicenseState.ReadOnly)
            ? LicenseStatusViewModel.DescribeState(state, enforced) : string.Empty;

    /// <summary>
    /// The trial's own row, shown only under enforcement. Null for every other state.
    /// </summary>
    public static string? TrialLeftFor(LicenseState state, bool enforced, DateTimeOffset now)
    {
        // The pattern also binds the trial state that TrialLeft needs.
        if (!enforced || state is not LicenseState.Trial trial)
        {
            return null;
        }

        return LicenseStatusViewModel.TrialLeft(trial, now);
    }

    /// <summary>Null with no entitlement to show: a trial never holds one.</summary>
    public static Entitlement? EntitlementOf(LicenseState state) => state switch
    {
        LicenseState.Licensed licensed => licensed.Entitlement,
        LicenseState.SeatsFull seatsFull => seatsFull.Entitlement,
        LicenseState.Grace grace => grace.Cached?.Entitlement, // the key it is authorised by
        LicenseState.WarnReconnect warn => warn.Cached.Entitlement,
        LicenseState.Unlicensed or LicenseState.Trial or LicenseState.ReadOnly => null,
        _ => throw new UnreachableException($"LicenseState gained the case {state.GetType().Name}; the License dialog reads no entitlement off it."),
    };

    /// <summary>The confirmation time a cached license carries; null with none to show.</summary>
    public static DateTimeOffset? LastConfirmedOf(LicenseState state) => state switch
    {
        LicenseState.Grace grace => grace.Cached?.LastValidatedUtc,
        LicenseState.WarnReconnect warn => warn.Cached.LastValidatedUtc,
        LicenseState.Licensed or LicenseState.SeatsFull or LicenseState.Unlicensed or LicenseState.Trial or LicenseState.ReadOnly => null,
        _ => throw new UnreachableException($"LicenseState gained the case {state.GetType().Name}; the License dialog has no confirmation time for it."),
    };

    /// <summary>
    /// The signed expiry: a calendar date and the days still to run. Whole days counted up,
    /// and the day it ends counts as still running, so an expiry late this afternoon reads "1 days".
    /// </summary>
    public static string ValidUntilFor(Entitlement entitlement, DateTimeOffset now)
    {
        // Ceiling rounds partial days up. For example, an expiry at 17:00 with now at 09:00 gives
        // 0.33 days, which rounds to 1. An expiry two hours past gives -0.08, which rounds to 0
        // and reads "0 days". Only after more than a full day past does the count go below 0 and
        // read "expired".
        int days = (int)Math.Ceiling((entitlement.Expiry - now).TotalDays);
        string left = days < 0 ? "expired" : $"{days} days";
        // The date is shown in the machine's local time zone, even though the count above is taken
        // from the raw offsets.
        return $"{entitlement.Expiry.ToLocalTime():d MMMM yyyy} ({left})";
    }

    /// <summary>
    /// "Last confirmed": a confirmation taken today says the clock, any other day says the
    /// date too, because a "last confirmed" from last week must not sit there looking current.
    /// </summary>
    public static string LastConfirmedFor(DateTimeOffset at, DateTimeOffset now)
    {
        // Both dates are compared as local dates, so now must be local time, as the caller passes
        // GetLocalNow(), or "today" can be off by a day near midnight.
        DateTimeOffset local = at.ToLocalTime();
        return local.Date == now.Date ? $"Last confirmed today {local:HH:mm}" : $"Last confirmed {local:yyyy-MM-dd HH:mm}";
    }

    /// <summary>
    /// Only the outcomes a human acts on get words; a server-granted licence needs none.
    /// </summary>
    public static string? MessageFor(LicenseState outcome) => outcome switch
    {
        LicenseState.Licensed => null,
        LicenseState.SeatsFull => "Try again when a colleague closes ZalroNo.",
        LicenseState.Grace { Cached: null } => "The license server could not be reached, so this key has not been checked yet.",
        LicenseState.Grace or LicenseState.WarnReconnect => "The license server could not be reached; running on the license it last confirmed.",
        LicenseState.Unlicensed or LicenseState.Trial or LicenseState.ReadOnly => "This key is not valid for ZalroNo Section: it is unknown, expired, suspended or for another product.",
        _ => throw new UnreachableException($"LicenseState gained the case {outcome.GetType().Name}; key entry has no words for it."),
    };

    public void Dispose()
    {
        // Ends every ToProperty subscription, after which the derived properties stop updating.
        _subscriptions.Dispose();
        GC.SuppressFinalize(this);
    }
}
