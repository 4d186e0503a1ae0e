/*
 * Binds the fire design settings (whether fire design is on, the fire class and the beam's fire
 * exposure) to the Fire slice of the application state through one ScalarSliceBinder. Each
 * property reads its binder field and writes through Edit, and each field pairs a state lens with
 * an edit descriptor dispatched immediately. A separate subscription to the state stream decides
 * whether the exposure input is shown, from whether the checks for the current shape read it.
 * Dispose releases the member view model and every subscription.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Base;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Fire;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels;

public partial class FireViewModel : RoutableViewModelBase, IDisposable
{
    private readonly ScalarField<bool> _isFireOn;
    private readonly ScalarField<FireClass> _selectedClass;

    /// <summary>
    /// The beam's exposure to fire.
    /// </summary>
    private readonly ScalarField<BeamFireExposure?> _exposure;

    [Reactive] private bool _showsExposure;

    /// <summary>
    /// Whether fire design is on. Setting always commits an edit.
    /// </summary>
    public bool IsFireOn
    {
        get => _isFireOn.Value;
        set => _isFireOn.Edit(value);
    }

    public FireClass SelectedClass
    {
        get => _selectedClass.Value;
        // A null assignment is dropped, leaving the current class unchanged.
        set { if (value != null) _selectedClass.Edit(value); }
    }

    public MemberViewModel Member { get; }

    public IReadOnlyList<FireClass> Classes => FireClass.All;

    public BeamFireExposure? Exposure
    {
        get => _exposure.Value;
        // A null exposure is dropped, so the only Edit call on this field carries a value and the
        // descriptor's to!.Value at construction has something to unwrap.
        set { if (value.HasValue) _exposure.Edit(value); }
    }

    private readonly CompositeDisposable _subscriptions = new();

    public FireViewModel(IScreen hostScreen, StateStore stateStore, IScheduler? scheduler = null)
        : base(hostScreen, "fire")
    {
        // Without a scheduler, state changes are observed on the main thread scheduler; Member
        // still gets the caller's scheduler as passed, possibly null.
        var sched = scheduler ?? RxSchedulers.MainThreadScheduler;

        Member = new MemberViewModel(stateStore, scheduler);

        var fireBinder = ScalarSliceBinder.For(
            stateStore,
            s => s.Fire,
            (s, f) => s with { Fire = f },
            this, sched);
        // The binder joins the subscriptions so Dispose tears it down with the rest.
        _subscriptions.Add(fireBinder);

        _isFireOn = fireBinder.Value(
            "IsFireOn",
            (_, to) => EditDescriptors.SetFireDesign(to),
            DispatchMode.Immediate,
            s => s.IsOn,
            (f, v) => f with { IsOn = v });

        _selectedClass = fireBinder.Value(
            "SelectedClass",
            (_, to) => EditDescriptors.SetFireClass(to),
            DispatchMode.Immediate,
            s => s.Class,
            (f, v) => f with { Class = v });

        _exposure = fireBinder.Value(
            "Exposure",
            (_, to) => EditDescriptors.SetBeamFireExposure(to!.Value),
            DispatchMode.Immediate,
            s => s.Exposure,
            (f, v) => f with { Exposure = v });

        // Seeded from the current state so the flag is right before the first notification arrives
        // on the scheduler.
        _showsExposure = ShowsExposureFor(stateStore.CurrentState);
        // DistinctUntilChanged sets ShowsExposure only when a state change flips the answer, not
        // on every edit.
        stateStore.State
            .Select(ShowsExposureFor)
            .DistinctUntilChanged()
            .ObserveOn(sched)
            .Subscribe(shows => ShowsExposure = shows)
            .DisposeWith(_subscriptions);
    }

    /// <summary>True when the checks for the current shape read the beam fire exposure.</summary>
    private static bool ShowsExposureFor(ApplicationState state) =>
        SectionCheckEngine.ReadsBeamFireExposure(state.Geometry.Shape);

    public void Dispose()
    {
        Member.Dispose();
        _subscriptions.Dispose();
    }
}
