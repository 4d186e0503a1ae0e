using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Validation;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Prestress;

/// <summary>
/// The placement feedback a view renders — the placement dots and whether any
/// visible dot is an error — projected from the
/// <see cref="IReinforcementValidityProvider"/> for the surface rows the view supplies.
/// </summary>
public sealed partial class PrestressPlacementFeedbackViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Nothing is published until the first problem or convention change arrives. After that, a
    /// late subscriber gets the latest result.
    /// </summary>
    public IObservable<ReinforcementPlacementDotsProjection.Result> Dots => _dots.AsObservable();

    /// <summary>
    /// Whether any visible dot carries the Error treatment.
    /// </summary>
    [Reactive]
    private bool _anyVisibleErrorChip;

    internal CoordinateConvention Convention => _conventionSource.Current;

    private readonly IReinforcementValidityProvider _validityProvider;
    private readonly ICoordinateConventionSource _conventionSource;
    /// <summary>
    /// Both are read on every Publish, so each result uses the view's surface rows at that moment.
    /// </summary>
    private readonly Func<IReadOnlySet<Guid>> _surfaceIds;
    private readonly Func<ElementKind> _surfaceKind;
    private readonly PlacementDotVocabulary _vocabulary;
    private readonly CompositeDisposable _subscriptions = new();
    // ReplaySubject(1): a late subscriber receives the latest published result.
    private readonly ReplaySubject<ReinforcementPlacementDotsProjection.Result> _dots = new(1);

    public PrestressPlacementFeedbackViewModel(
        IReinforcementValidityProvider validityProvider,
        ICoordinateConventionSource conventionSource,
        Func<IReadOnlySet<Guid>> surfaceIds,
        Func<ElementKind> surfaceKind,
        IScheduler scheduler,
        PlacementDotVocabulary vocabulary)
    {
        _validityProvider = validityProvider;
        _conventionSource = conventionSource;
        _surfaceIds = surfaceIds;
        _surfaceKind = surfaceKind;
        _vocabulary = vocabulary;

        // The subject is disposed together with the subscription that feeds it.
        _subscriptions.Add(_dots);

        // Problem and convention changes, throttled, republish the dots on the main thread.
        Observable.Merge(
                _validityProvider.Problems.Select(_ => Unit.Default),
                _conventionSource.ConventionChanged.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(200), scheduler)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(_ => Publish())
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Delivers each result's tooltip onto the matching row's placement
    /// indicator; rows without a dot get an empty tooltip.
    /// </summary>
    public IDisposable DeliverTo<TRow>(
        IEnumerable<TRow> rows,
        Func<TRow, Guid> idOf,
        Action<TRow, string> apply) =>
        Dots.Subscribe(result =>
        {
            // Rows are enumerated afresh for every result. Results are published on the main
            // thread, so apply runs there. The caller owns the returned subscription.
            foreach (var row in rows)
            {
                apply(row, result.Pieces.GetValueOrDefault(idOf(row))?.Tooltip ?? string.Empty);
            }
        });

    /// <summary>
    /// Reads the provider's current state rather than the event payloads. A 200 ms burst of changes
    /// therefore publishes once, with the latest problems and convention.
    /// </summary>
    private void Publish()
    {
        var result = ReinforcementPlacementDotsProjection.Compute(
            _validityProvider.Current,
            _validityProvider.Disks,
            _conventionSource.Current,
            _surfaceIds(),
            _surfaceKind(),
            _vocabulary);
        _dots.OnNext(result);
        // Set after OnNext, so dot subscribers run before the flag changes.
        AnyVisibleErrorChip = result.AnyError;
    }

    public void Dispose() => _subscriptions.Dispose();
}
