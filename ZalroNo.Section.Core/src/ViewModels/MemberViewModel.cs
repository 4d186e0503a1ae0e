/*
 * Exposes the open member's support condition, fire buckling length, bracing and wall fire
 * exposure as editable properties, plus two flags that say whether the column and wall fire facts
 * apply to the current geometry. One binder projects the Member slice of the state store. It turns
 * each property set into an edit descriptor for the store. The flags are computed once from the
 * current state, then refreshed from the state stream on the chosen scheduler.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks.Engine;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Fire;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>The buckling, bracing and wall-fire facts of the open member.</summary>
public sealed partial class MemberViewModel : ReactiveObject, IDisposable
{
    private readonly CompositeDisposable _subscriptions = new();

    private readonly ScalarField<SupportCondition?> _supportCondition;
    private readonly ScalarField<double?> _bucklingLengthInFire;
    private readonly ScalarField<Bracing?> _bracing;
    private readonly ScalarField<WallFireExposure?> _wallExposure;

    /// <summary>
    /// Without a scheduler the main-thread scheduler is used, so callers such as tests can pass
    /// their own to control when updates arrive.
    /// </summary>
    public MemberViewModel(StateStore stateStore, IScheduler? scheduler = null)
    {
        var s = scheduler ?? RxSchedulers.MainThreadScheduler;
        var binder = ScalarSliceBinder.For(
            stateStore, x => x.Member, (x, m) => x with { Member = m }, this, s);
        _subscriptions.Add(binder);

        // The setter below passes only non-null values to Edit, and the `!` in this factory
        // depends on that.
        _supportCondition = binder.Value<SupportCondition?>(
            nameof(SupportCondition),
            (_, to) => EditDescriptors.SetSupportCondition(to!.Value),
            DispatchMode.Immediate,
            m => m.SupportCondition,
            (m, v) => m with { SupportCondition = v });

        // Unlike the three enum choices, this field is registered with DispatchMode.Throttled.
        _bucklingLengthInFire = binder.Value<double?>(
            nameof(BucklingLengthInFire),
            (_, to) => EditDescriptors.EditBucklingLengthInFire(to),
            DispatchMode.Throttled,
            m => m.BucklingLengthInFire_m,
            (m, v) => m with { BucklingLengthInFire_m = v });

        _bracing = binder.Value<Bracing?>(
            nameof(Bracing),
            (_, to) => EditDescriptors.SetBracing(to!.Value),
            DispatchMode.Immediate,
            m => m.Bracing,
            (m, v) => m with { Bracing = v });

        _wallExposure = binder.Value<WallFireExposure?>(
            nameof(WallExposure),
            (_, to) => EditDescriptors.SetWallFireExposure(to!.Value),
            DispatchMode.Immediate,
            m => m.WallExposure,
            (m, v) => m with { WallExposure = v });

        // Seeding the backing fields directly gives correct flags before the first emission, which
        // lands asynchronously via ObserveOn, and raises no change notifications during
        // construction.
        var (columnFacts, wall) = Shows(stateStore.CurrentState);
        _showsColumnFacts = columnFacts;
        _showsWallExposure = wall;
        // DistinctUntilChanged compares the tuple by value, so a state change that flips neither
        // flag does not reassign the properties.
        stateStore.State
            .Select(Shows)
            .DistinctUntilChanged()
            .ObserveOn(s)
            .Subscribe(shows =>
            {
                ShowsColumnFacts = shows.Column;
                ShowsWallExposure = shows.Wall;
            })
            .DisposeWith(_subscriptions);
    }

    public SupportCondition? SupportCondition
    {
        get => _supportCondition.Value;
        // Assigning null is ignored, so a choice cannot be cleared through this property.
        set { if (value is { } v) _supportCondition.Edit(v); }
    }

    /// <summary>The buckling length in fire, in metres; clearing is accepted, non-positive values are ignored.</summary>
    public double? BucklingLengthInFire
    {
        get => _bucklingLengthInFire.Value;
        // For example, null clears the length and 3.2 is edited. Values of 0 or -1.5 are dropped,
        // and so is NaN, because NaN > 0 is false.
        set { if (value is null or > 0) _bucklingLengthInFire.Edit(value); }
    }

    public Bracing? Bracing
    {
        get => _bracing.Value;
        set { if (value is { } v) _bracing.Edit(v); }
    }

    public WallFireExposure? WallExposure
    {
        get => _wallExposure.Value;
        set { if (value is { } v) _wallExposure.Edit(v); }
    }

    [Reactive] private bool _showsColumnFacts;
    [Reactive] private bool _showsWallExposure;

    /// <summary>
    /// Column facts depend only on the section shape, while wall exposure is judged on the whole
    /// geometry.
    /// </summary>
    private static (bool Column, bool Wall) Shows(ApplicationState state) =>
        (
            SectionCheckEngine.ReadsColumnFireFacts(state.Geometry.Shape),
            DesignCheckService.ReadsWallFireExposure(state.Geometry));

    /// <summary>
    /// Disposes the binder and the flag subscription together.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
