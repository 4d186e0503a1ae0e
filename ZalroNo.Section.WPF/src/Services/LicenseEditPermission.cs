/*
 * Decides whether editing is refused, and why, from the license state, but only while enforcement
 * is on. A null reason means editing is allowed. RefusalReason reads the current values once.
 * RefusalReasonChanges combines the state and enforcement streams and delivers changed reasons on
 * the main thread.
 */
using System;
using System.Diagnostics;
using System.Reactive.Linq;
using ZalroNo.Licensing;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.WPF.Licensing;

namespace ZalroNo.Section.WPF.Services;

/// <summary>
/// Edit permission driven by the license state. Edits are only refused while licensing
/// is enforced.
/// </summary>
public sealed class LicenseEditPermission : IEditPermission
{
    private readonly ILicenseService _licenseService;
    private readonly LicensingEnforcement _enforcement;

    public LicenseEditPermission(ILicenseService licenseService, LicensingEnforcement enforcement)
    {
        _licenseService = licenseService;
        _enforcement = enforcement;
    }

    /// <summary>
    /// With enforcement off, every license state yields null, ReadOnly included.
    /// </summary>
    public string? RefusalReason => _enforcement.Enforced
        ? RefusalFor(_licenseService.CurrentState)
        : null;

    /// <summary>
    /// CombineLatest emits nothing until both streams have emitted. DistinctUntilChanged drops
    /// repeats, so a move from Trial to Licensed, both null, is not delivered again.
    /// </summary>
    public IObservable<string?> RefusalReasonChanges =>
        _licenseService.State
            .CombineLatest(_enforcement.Changes, (state, enforced) => enforced ? RefusalFor(state) : null)
            .DistinctUntilChanged()
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler);

    /// <summary>The reason editing is refused in a state, or null when the state permits
    /// editing.</summary>
    public static string? RefusalFor(LicenseState state) => state switch
    {
        LicenseState.Unlicensed or LicenseState.Trial or LicenseState.Licensed or LicenseState.Grace or LicenseState.WarnReconnect => null,
        LicenseState.ReadOnly => "A license is needed to edit.",
        LicenseState.SeatsFull s => ReadOnlyCopy.AllSeatsAreInUse(s.SeatCount),
        _ => throw new UnreachableException(
            $"LicenseState gained the case {state.GetType().Name}; nothing says whether it may edit."),
    };
}
