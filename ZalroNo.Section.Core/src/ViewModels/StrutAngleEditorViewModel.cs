using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels;

/// <summary>
/// The rail's strut-angle field: one cell for <see cref="CotTheta"/>, of
/// <see cref="DesignCheckSettingsState"/>, and the read-only <c>Cot θ ≤ …</c> maximum beside it.
///
/// The proposal rides the run's inputs through <see cref="DemandGatedCompute{TSource,TAnswer}"/> fed
/// by <see cref="IDesignCheckRunProvider"/>, recomputed only where there is demand. A proposed
/// figure can be adopted into the setting through <see cref="Adopt"/>.
/// </summary>
public sealed partial class StrutAngleEditorViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Owns the proposal compute and both property helpers. The two binders are not in it and are
    /// disposed separately.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private readonly ScalarSliceBinder<DesignCheckSettingsState> _settingsBinder;
    private readonly ScalarField<double> _cotTheta;
    // The selected design code's flattest strut-angle bound.
    private readonly ScalarSliceBinder<(DesignCodeState Code, bool Checked)> _flattestStrutAngleBinder;
    private readonly ReadOnlyScalarField<double> _cotThetaMaximum;
    private readonly DemandGatedCompute<StrutAngleProposal>? _proposal;
    [ObservableAsProperty]
    private string? _proposalText;
    [ObservableAsProperty]
    private double? _adoptableCotTheta;

    /// <param name="proposer">The off-thread walk that proposes a strut angle for a run's inputs.</param>
    public StrutAngleEditorViewModel(
        IEditableState stateStore,
        IDesignCheckRunProvider runProvider,
        IStrutAngleProposer proposer)
        : this(stateStore, DemandGatedCompute.Create(
            "StrutAngleProposal",
            // A provider output view is born empty, so a host that only has a current run would
            // never answer without this seed.
            Observable.Defer(() => Observable.StartWith(runProvider.Results, runProvider.Current)),
            TimeSpan.FromMilliseconds(50),
            (run, ct) => run is null ? Task.FromResult<StrutAngleProposal?>(null) :
                Task.Run(
                    async () => await proposer.ProposeStrutAngleAsync(run.Inputs, ct),
                    ct),
            PerformanceLogger.LogInfo))
    {
    }

    /// <summary>
    /// Hydration-only mode: no proposer wired, so no proposal is ever computed and there is
    /// nothing to adopt.
    /// </summary>
    public StrutAngleEditorViewModel(IEditableState stateStore)
        : this(stateStore, proposal: null)
    {
    }

    /// <summary>
    /// Both public constructors end here. A null proposal is the hydration-only mode, where nothing
    /// is ever proposed.
    /// </summary>
    private StrutAngleEditorViewModel(
        IEditableState stateStore,
        DemandGatedCompute<StrutAngleProposal>? proposal)
    {
        _settingsBinder = ScalarSliceBinder.For(
            stateStore,
            s => s.DesignCheckSettings,
            (s, d) => s with { DesignCheckSettings = d },
            this);
        _cotTheta = _settingsBinder.Double(
            "CotTheta",
            EditDescriptors.EditShearCotTheta,
            DispatchMode.Immediate,
            d => d.CotTheta,
            (d, v) => d with { CotTheta = v },
            1e-09);
        // The maximum reads its own binder over the code and its flag, not the settings slice that
        // CotTheta edits.
        _flattestStrutAngleBinder = FlattestStrutAngle.Binder(stateStore, this);
        _cotThetaMaximum = _flattestStrutAngleBinder.ReadOnly(
            "CotThetaMaximum", FlattestStrutAngle.Of);
        _proposal = proposal;

        // Disposing the view model disposes the compute too. Without a proposer there is nothing
        // to add.
        if (proposal is not null) _subscriptions.Add(proposal);

        // ONE shared subscription reads the slice into BOTH computed values: two separate reads
        // of the recomputing proposal would walk twice.
        var read = Observable.CombineLatest(
            proposal?.Output.Select(c => c.Answer) ?? Observable.Return<StrutAngleProposal?>(null),
            _settingsBinder.Slice.Select(d => d.CotTheta).DistinctUntilChanged(),
            Read)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Publish()
            .RefCount();

        // Both helpers subscribe to the one published read. RefCount keeps a single upstream
        // subscription while either is live. ObserveOn moves answers from the Task.Run walk onto
        // the main thread before the properties change.
        _proposalTextHelper = read.Select(r => r.Text)
            .ToProperty(this, x => x.ProposalText).DisposeWith(_subscriptions);
        _adoptableCotThetaHelper = read.Select(r => r.Adoptable)
            .ToProperty(this, x => x.AdoptableCotTheta).DisposeWith(_subscriptions);

        // Adopting writes through the CotTheta setter, so it lands as an ordinary edit. Once the
        // stated value matches, Read returns no adoptable figure and the command disables itself.
        Adopt = ReactiveCommand.Create(
            () => { if (AdoptableCotTheta is { } v) CotTheta = v; },
            this.WhenAnyValue(x => x.AdoptableCotTheta).Select(v => v.HasValue));
    }

    /// <summary>
    /// Worked case: a proposal of 2.5 against a stated 2.497 differs by 0.003, so nothing is
    /// offered. Against a stated 2.4 it differs by 0.1, and 2.5 becomes adoptable.
    /// </summary>
    private static (string? Text, double? Adoptable) Read(StrutAngleProposal? proposal, double stated)
    {
        switch (proposal)
        {
            // Null covers both no answer yet and no proposer wired.
            case null or StrutAngleProposal.NothingToPropose:
                return (null, null);

            // A figure already in place is not news: a proposal within 0.005 of the stated
            // value offers nothing to adopt.
            case StrutAngleProposal.Passes { CotTheta: var cotTheta }
                when Math.Abs(cotTheta - stated) < 0.005:
                return (null, null);

            case StrutAngleProposal.Passes { CotTheta: var cotTheta }:
                return (StrutAngleProposalCopy.Passes(cotTheta), cotTheta);

            // No single angle exists: the rail says so in place, the field keeps the
            // engineer's last value, and there is nothing to adopt.
            case StrutAngleProposal.NoSingleAngle noSingleAngle:
                return (StrutAngleProposalCopy.NoSingleAngle(noSingleAngle), null);

            // A new proposal case that is not handled here throws instead of quietly showing
            // nothing.
            default:
                throw new SwitchExpressionException(proposal);
        }
    }

    /// <summary>
    /// θ as cot θ (dimensionless, shear only).
    /// </summary>
    public double CotTheta
    {
        get => _cotTheta.Value;
        // Writes go through the field's Edit and so reach the state store. The getter reads back
        // whatever the state holds.
        set => _cotTheta.Edit(value);
    }

    /// <summary>The <c>Cot θ ≤ …</c> maximum of the selected design code, read-only, beside the
    /// editable θ field.</summary>
    public double CotThetaMaximum => _cotThetaMaximum.Value;

    /// <summary>
    /// Adopts the proposed figure into <see cref="CotTheta"/>. It can execute only while there is
    /// an adoptable figure: none when no proposer is wired, when nothing is proposed, or when the
    /// proposal is already the stated value.
    /// </summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Adopt { get; }

    /// <summary>Demand-gates the strut-angle proposal recompute while the rail shows. The
    /// returned subscription belongs to the rail: a rail closed and reopened re-activates with a
    /// fresh call. No proposer wired (<see cref="StrutAngleEditorViewModel(IEditableState)"/>)
    /// = nothing to gate, empty subscription.</summary>
    public IDisposable ProposeWhile(IObservable<bool> shown)
        => _proposal?.RequestDemandWhile(shown, "strut angle rail") ?? Disposable.Empty;

    public void Dispose()
    {
        // The binders sit outside _subscriptions, so each needs its own Dispose call.
        _settingsBinder.Dispose();
        _flattestStrutAngleBinder.Dispose();
        _subscriptions.Dispose();
    }
}
