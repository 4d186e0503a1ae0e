/*
 * Shows the trial-ended dialog at most once per instance: straight away when enforcement is on and
 * the license is already read-only, or else later, when the license state and the enforcement flag
 * first combine into that condition. A call to Dispose stops the later watch.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

using ZalroNo.Section.Core.Services;
using ZalroNo.Section.WPF.Licensing;

using ZalroNo.Licensing;

using ReactiveUI;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Tells a run once that the trial is already spent, so the edit that then fails does not read
/// as the product suddenly going read-only.
/// </summary>
public sealed class SpentTrialPrompt : IDisposable
{
    private readonly ILicenseService license;
    private readonly LicensingEnforcement enforcement;
    private readonly IDialogHostService dialogs;
    private IDisposable? _watch;
    /// <summary>
    /// Set before any await, so a second call returns at once, even one made while the first dialog
    /// is still open.
    /// </summary>
    private bool _asked;

    public SpentTrialPrompt(ILicenseService license, LicensingEnforcement enforcement,
        IDialogHostService dialogs)
    {
        this.license = license;
        this.enforcement = enforcement;
        this.dialogs = dialogs;
    }

    public async Task ShowOnceAsync()
    {
        if (_asked) {
            return;
        }
        _asked = true;

        if (enforcement.Enforced && license.CurrentState is LicenseState.ReadOnly) {
            await dialogs.ShowTrialEndedAsync();
            return;
        }

        // CombineLatest waits until both streams have produced a value. Take(1) ends the watch
        // after the first refusal, so the dialog opens once, on the main thread.
        _watch = license.State
            .CombineLatest(enforcement.Changes, (state, enforced) => enforced && state is LicenseState.ReadOnly)
            .Where(refused => refused)
            .Take(1)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .SelectMany(_ => Observable.FromAsync(dialogs.ShowTrialEndedAsync))
            .Subscribe();
    }

    public void Dispose() => _watch?.Dispose();
}
