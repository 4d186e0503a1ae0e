/*
 * Turns the latest design-check run, the section state and the cover-adequacy result into the rows
 * and text of the detailing panel. The constructor wires three properties from observables: the
 * row list, the provided clear-spacing text and an in-flight flag. Each is delivered on the main
 * thread and held in one disposable group that Dispose tears down. The row list is rebuilt by
 * Compute, which reads the store's snapshot and the cover service's value at the moment it runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

/// <summary>
/// Detailing rows for the Design window's <b>Detailing</b> section: min. longitudinal
/// area, cover adequacy and min. clear spacing. Rendered via
/// <c>SectionCheckItemsTemplate</c> using <c>DetailingCheckDisplay</c> rows — narrative +
/// one-line summary + verdict dot.
///
/// <para>
/// Driven by <see cref="DesignCheckRun"/>: the min-area row comes from
/// <c>Rich.MinReinforcement</c>, the clear-spacing row from the bar-spacing check result,
/// and cover adequacy from <see cref="ICoverAdequacyService"/>.
/// </para>
/// </summary>
public sealed partial class ReinforcementDetailingViewModel : ReactiveObject, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly ICoverAdequacyService _coverAdequacyService;
    private readonly CompositeDisposable _subscriptions = [];

    [ObservableAsProperty] private IReadOnlyList<DetailingCheckDisplay> _detailingChecks = Array.Empty<DetailingCheckDisplay>();
    [ObservableAsProperty] private string _barClearSpacingText = "";
    [ObservableAsProperty]
    private bool _isInFlight;

    public ReinforcementDetailingViewModel(
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        IDesignCheckRunProvider designCheckRunProvider,
        IScheduler scheduler)
    {
        _stateStore = stateStore;
        _coverAdequacyService = coverAdequacyService;

        // Emits only when the geometry and reinforcement pair differs from the previous one, so
        // other state changes do not rebuild the rows.
        var stateTick = _stateStore.State
            .Select(s => (s.Geometry, s.Reinforcement))
            .DistinctUntilChanged()
            .Select(_ => Unit.Default);
        // Keeps the Ghost run of each result and drops repeats, so the rows and the spacing text
        // react only when that run changes.
        var runTick = designCheckRunProvider.Results
            .Select(c => c.Ghost)
            .DistinctUntilChanged();

        // State and cover changes are merged and throttled for 200 ms on the given scheduler, so a
        // burst gives one rebuild. CombineLatest then pairs that trigger with the latest run.
        // Nothing is produced until both streams have emitted once. After that, a new run rebuilds
        // the rows without waiting for the throttle.
        _detailingChecksHelper = Observable
            .Merge(
                stateTick.Select(_ => Unit.Default),
                _coverAdequacyService.Result.Select(_ => Unit.Default))
            .Throttle(TimeSpan.FromMilliseconds(200), scheduler)
            .CombineLatest(runTick, (_, run) => run)
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Select(run =>
            {
                // The trigger carries no data, so the snapshot is read here on the main thread,
                // after the throttle.
                var snap = _stateStore.CurrentState;
                return Compute(snap.Geometry, snap.Reinforcement, run);
            })
            .ToProperty(this, x => x.DetailingChecks);
        _subscriptions.Add(_detailingChecksHelper);

        // Shows the provided clear spacing in whole millimetres with invariant formatting, so 42.4
        // mm becomes "42". With no run or no spacing result the text is empty.
        _barClearSpacingTextHelper = runTick
            .Select(run => run?.Rich.BarClearSpacing is { } result
                ? FormattableString.Invariant($"{result.S_provided.Value.Millimeters:F0}")
                : "")
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.BarClearSpacingText);
        _subscriptions.Add(_barClearSpacingTextHelper);

        _isInFlightHelper = designCheckRunProvider.Results
            .Select(c => c.InFlight)
            .DistinctUntilChanged()
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .ToProperty(this, x => x.IsInFlight);
        _subscriptions.Add(_isInFlightHelper);
    }

    /// <summary>
    /// Builds the detailing display rows from a single coordinated
    /// <see cref="DesignCheckRun"/>. Returns an empty list while no bars are placed.
    /// </summary>
    private IReadOnlyList<DetailingCheckDisplay> Compute(
        GeometryState geometry,
        ReinforcementState reinforcement,
        DesignCheckRun run)
    {
        var rows = new List<DetailingCheckDisplay>();
        // With no bars the panel is empty, including the cover row.
        if (reinforcement.Bars.Count == 0)
            return rows;

        // Min. longitudinal area: rendered only when the min-area check has run.
        if (run?.Rich.MinReinforcement is { } minReinforcement)
            rows.Add(DetailingCheckRowProjection.MinimumReinforcement(minReinforcement));

        // Once any bar exists the cover row is always added, built from the service's current
        // value.
        rows.Add(CoverAdequacyDisplay.Compute(_coverAdequacyService.Current).Row);

        // Only the first bar-spacing result that has a verdict is used; later ones are ignored.
        var clearSpacingResult = run?.Results.FirstOrDefault(r =>
            r.CheckType is DesignCheckType.DetailingBarSpacing && DesignCheckNarrativeProjection.HasVerdict(r.Status));
        // A warning raised because the analysis stopped gets a could-not-be-checked row instead of
        // numbers.
        if (clearSpacingResult is { Status: DesignCheckStatus.Warning, Unanswered: Unanswered.AnalysisStopped })
        {
            rows.Add(DetailingCheckRowProjection.CouldNotBeChecked(
                "Min. clear spacing", "EC2 §8.2(2)", clearSpacingResult));
        }
        else if (clearSpacingResult?.Popup is MinimumBarSpacingResult result)
        {
            var sValue = result.S_provided.Value.Millimeters;
            var minValue = result.S_min.Value.Millimeters;
            var passing = result.IsPassing;
            // The operator follows the result's own pass flag, not a comparison of the rounded
            // values. A passing 42 mm against 25 mm reads "= 42 mm … ≥ s_min = 25 mm".
            var op = passing ? "≥" : "<";

            rows.Add(new DetailingCheckDisplay(
                "Min. clear spacing", "EC2 §8.2(2)",
                [
                    CheckDetailSegment.Latex(@"s_{\mathrm{clear}}"),
                    CheckDetailSegment.Text(FormattableString.Invariant(
                        $" = {sValue:F0} mm {DetailingCopy.ClearSpacingBetween(result.Population)} {op} ")),
                    CheckDetailSegment.Latex(@"s_{\mathrm{min}}"),
                    CheckDetailSegment.Text(FormattableString.Invariant($" = {minValue:F0} mm")),
                ],
                DetailingCheckVerdicts.Of(passing)));
        }

        return rows;
    }

    public void Dispose() => _subscriptions.Dispose();
}
