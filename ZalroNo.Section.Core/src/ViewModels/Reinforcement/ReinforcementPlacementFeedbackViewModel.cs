using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.DesignCodes.Common;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
///     The dots and the strip that show what the engineer just did.
///
///     <para>
///         Built on the <see cref="IReinforcementValidityProvider"/>'s verdicts rather than on
///         <see cref="StateStore.State"/> directly: the dots and the message project what the
///         validator last computed.
///     </para>
/// </summary>
public partial class ReinforcementPlacementFeedbackViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly IReinforcementValidityProvider _validityProvider;
    private readonly ICoordinateConventionSource _conventionSource;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Replays the last result, so a view that subscribes to Dots after a Publish still draws the
    /// current dots. It is added to _subscriptions below so it completes on Dispose.
    /// </summary>
    private readonly ReplaySubject<ReinforcementPlacementDotsProjection.Result> _dots = new(1);

    public IObservable<ReinforcementPlacementDotsProjection.Result> Dots => _dots.AsObservable();

    /// <summary>
    ///     The convention-aware disc lens, exposed for the projection's apply edges.
    /// </summary>
    internal CoordinateConvention Convention => _conventionSource.Current;

    /// <summary>
    ///     The validator's message for the bars, or one shown in its place. A separate
    ///     property, so nothing else writes this call's message.
    /// </summary>
    [Reactive] private string _barsValidationMessage = string.Empty;

    /// <summary>Whether any visible chip carries an error.</summary>
    [Reactive] private bool _anyVisibleErrorChip;

    /// <summary>
    ///     The outside-pieces warning, else the bars' validation message -- one message, never
    ///     both of them stacked.
    /// </summary>
    [ObservableAsProperty] private string _gridLine = string.Empty;

    /// <summary>
    /// Publish is throttled to 200 ms on the given scheduler, so a burst of verdicts yields one
    /// Publish after the last of them. It is then moved to the main thread, since it sets bound
    /// properties.
    /// </summary>
    public ReinforcementPlacementFeedbackViewModel(
        StateStore stateStore,
        IReinforcementValidityProvider validityProvider,
        ICoordinateConventionSource conventionSource,
        IScheduler scheduler,
        IObservable<string> outsidePiecesLine)
    {
        _stateStore = stateStore;
        _validityProvider = validityProvider;
        _conventionSource = conventionSource;
        _subscriptions.Add(_dots);

        // CombineLatest stays silent until outsidePiecesLine has emitted once, so GridLine stays
        // empty until then. Any non-empty outside warning hides the bars' message.
        _gridLineHelper = outsidePiecesLine
            .CombineLatest(this.WhenAnyValue(x => x.BarsValidationMessage),
                (outside, placement) => outside.Length > 0 ? outside : placement)
            .DistinctUntilChanged()
            .ToProperty(this, nameof(GridLine))
            .DisposeWith(_subscriptions);

        // Restate on each verdict and each convention change, throttled and on the main thread.
        _validityProvider.Problems
            .Select(_ => Unit.Default)
            .Merge(_conventionSource.ConventionChanged.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(200), scheduler)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Publish())
            .DisposeWith(_subscriptions);
    }

    /// <summary>Restate the message and the chip markers from the validator's last verdict.</summary>
    private void Publish()
    {
        var state = _stateStore.CurrentState;

        using var timing = PerformanceLogger.Time("Reinf.ApplyPlacementDots",
            $"bars={state.Reinforcement.Bars.Count}");

        // Only this page's own bars get chips, matched by id together with ElementKind.Rebar.
        var ownIds = state.Reinforcement.Bars.Select(b => b.Id).ToHashSet();

        var result = ReinforcementPlacementDotsProjection.Compute(
            _validityProvider.Current, _validityProvider.Disks, _conventionSource.Current,
            ownIds, ElementKind.Rebar, PlacementDotVocabulary.DiscretePieces);

        // Pushed before the properties are set, so views reading Dots get the result no later than
        // the message.
        _dots.OnNext(result);
        // This overwrites anything ShowMessage put here. A message shown that way lasts only until
        // the next verdict or convention change.
        BarsValidationMessage = result.GlobalMessage;
        AnyVisibleErrorChip = result.AnyError;
    }

    internal void ShowMessage(string message) => BarsValidationMessage = message;

    public void Dispose() => _subscriptions.Dispose();
}
