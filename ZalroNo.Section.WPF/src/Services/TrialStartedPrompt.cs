/*
 * Shows the trial-started dialog once. It waits first for the trial length known at launch to
 * settle, and then for the license to be in a trial state while enforcement is on. The shown
 * marker in settings stops the dialog from being scheduled once it has been set. The _watch check
 * stops a second subscription within the same instance.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Licensing;

using ZalroNo.Licensing;
using ZalroNo.Licensing.Trial;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Says once that the trial has started, after the trial length known at launch has settled.
/// </summary>
public sealed class TrialStartedPrompt : IDisposable
{
    private readonly ILicenseService license;
    private readonly LicensingEnforcement enforcement;
    private readonly IDialogHostService dialogs;
    private readonly IAppSettingsService settings;
    private readonly LicensedProduct product;
    private readonly TrialLengthAtLaunch trialLength;
    /// <summary>
    /// Holds the single subscription. It is non-null once WatchOnce has subscribed, and Dispose
    /// ends it.
    /// </summary>
    private IDisposable? _watch;

    public TrialStartedPrompt(ILicenseService license, LicensingEnforcement enforcement,
        IDialogHostService dialogs, IAppSettingsService settings, LicensedProduct product,
        TrialLengthAtLaunch length)
    {
        this.license = license;
        this.enforcement = enforcement;
        this.dialogs = dialogs;
        this.settings = settings;
        this.product = product;
        this.trialLength = length;
    }

    /// <summary>
    /// Subscribed once, and the shown marker is set before the dialog opens, so the prompt
    /// does not come up again.
    /// </summary>
    public void WatchOnce()
    {
        if (_watch != null || settings.TrialStartedShown) {
            return;
        }
        // license.State is subscribed only after Settled completes. CombineLatest turns each pair
        // into the Trial state or null, so a non-trial state or enforcement being off yields null
        // and is filtered out. For example, Trial with enforced false gives null, while Trial with
        // enforced true passes, and Take(1) stops any later values.
        _watch = Observable.FromAsync(() => trialLength.Settled)
            .SelectMany(_ => license.State)
            .CombineLatest(enforcement.Changes, (state, enforced) => enforced ? state as LicenseState.Trial : null)
            .Where(trial => trial is not null)
            .Take(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SelectMany(trial => Observable.FromAsync(() => ShowAsync(trial!)))
            .Subscribe();
    }

    private Task ShowAsync(LicenseState.Trial trial)
    {
        // The marker is written before the dialog task is returned, so it stays set even if
        // showing the dialog fails.
        settings.SetTrialStartedShown(true);
        return dialogs.ShowTrialStartedAsync(
            LicenseCopy.TrialStarted(product, trial),
            "After the trial your projects still open and export; a license is needed to edit.");
    }

    public void Dispose() => _watch?.Dispose();
}
