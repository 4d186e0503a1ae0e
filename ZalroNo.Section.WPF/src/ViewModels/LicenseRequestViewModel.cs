using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Licensing;
using ZalroNo.Telemetry;
using ZalroNo.Section.WPF.Licensing;

namespace ZalroNo.Section.WPF.ViewModels;

// The two buttons for standing down from a limit: more time on the clock, or a
// seat bought. Each sends its event once per run - a second click could only try
// to repeat the first.
//
// The request goes out as a telemetry event. The reply address is one the user
// types in, because a trial holder has not signed into anything to lend us one.

public partial class LicenseRequestViewModel : ReactiveObject, IDisposable
{
    private readonly ILicenseService _license;
    private readonly ITelemetryService _telemetry;
    private readonly CompositeDisposable _subscriptions = new();

    public LicenseRequestViewModel(
        ILicenseService license,
        LicensingEnforcement enforcement,
        ITelemetryService telemetry)
    {
        _license = license;
        _telemetry = telemetry;

        // Offered only while enforcement is on and the state is read-only. CombineLatest waits for
        // both sources, so IsOffered stays false until each has emitted once. It is moved to the
        // UI thread because the bound buttons read it.
        _isOfferedHelper = license.State
            .CombineLatest(enforcement.Changes, (state, enforced) =>
                enforced && state is LicenseState.ReadOnly)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, vm => vm.IsOffered)
            .DisposeWith(_subscriptions);
    }

    [ReactiveCommand(CanExecute = nameof(CanRequestExtension))]
    private void RequestExtension()
    {
        // The flag is set only after Send reports that the event went out, so a refused send
        // leaves the button usable for a later try.
        if (ExtensionSent || !Send("License.ExtensionRequested")) return;
        ExtensionSent = true;
    }

    [ReactiveCommand(CanExecute = nameof(CanRequestPurchase))]
    private void RequestPurchase()
    {
        if (PurchaseSent || !Send("License.PurchaseRequested")) return;
        PurchaseSent = true;
    }

    /// <summary>
    /// What goes on the event: the machine, how long the trial ran, and the reply
    /// address when one was given. Public, and free of the service, so the tests
    /// can hold to it.
    /// </summary>
    public static Dictionary<string, string> Dimensions(LicenseState.ReadOnly spent, string replyAddress)
    {
        var dimensions = new Dictionary<string, string>
        {
            ["MachineFingerprint"] = spent.MachineFingerprint,
            ["TrialStartedUtc"] = spent.StartedUtc.UtcDateTime.ToString("o", CultureInfo.InvariantCulture),
            ["TrialLastSeenUtc"] = spent.LastSeenUtc.UtcDateTime.ToString("o", CultureInfo.InvariantCulture),
            ["ActiveUsageMinutes"] = ((int)spent.ActiveUsage.TotalMinutes).ToString(CultureInfo.InvariantCulture),
        };

        // A blank or whitespace-only address leaves the key out rather than sending an empty
        // value. A given address is trimmed.
        if (!string.IsNullOrWhiteSpace(replyAddress))
            dimensions["ReplyTo"] = replyAddress.Trim();

        return dimensions;
    }

    /// <summary>
    /// The request goes by telemetry: the event, the machine, how long the trial
    /// ran and the reply address.
    /// </summary>
    /// <returns>False when the license is not read-only - which the caller has
    /// already refused by never enabling the button.</returns>
    private bool Send(string eventName)
    {
        // The state is read when the request is sent, and it may have moved on since the button
        // was enabled.
        if (_license.CurrentState is not LicenseState.ReadOnly readOnly)
            return false;

        _telemetry.TrackEvent(eventName, Dimensions(readOnly, ReplyAddress));
        return true;
    }

    [Reactive] private bool _extensionSent;
    [Reactive] private bool _purchaseSent;
    [Reactive] private string _replyAddress = string.Empty;

    [ObservableAsProperty] private bool _isOffered;
    private readonly ObservableAsPropertyHelper<bool> _isOfferedHelper;

    /// <summary>
    /// A request may go while it is offered and has not been sent already.
    /// </summary>
    private IObservable<bool> CanRequestExtension =>
        this.WhenAnyValue(x => x.IsOffered, x => x.ExtensionSent, (offered, sent) => offered && !sent);

    /// <summary>
    /// Each request keeps its own flag, so sending one leaves the other still available.
    /// </summary>
    private IObservable<bool> CanRequestPurchase =>
        this.WhenAnyValue(x => x.IsOffered, x => x.PurchaseSent, (offered, sent) => offered && !sent);

    public void Dispose()
    {
        _subscriptions.Dispose();
        GC.SuppressFinalize(this);
    }
}
