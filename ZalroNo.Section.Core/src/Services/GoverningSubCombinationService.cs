/*
 * Keeps the UI's selected load combination in step with the selected load grouping of the latest
 * design-check run. Each UI state is paired with the latest run answer and handled on the
 * main-thread scheduler unless one is injected, and each tick rebuilds the grouping picker from
 * the run's inputs. With no grouping chosen it writes a default grouping. Otherwise it rewrites
 * the selection only when it is stale, using two fields that remember what it last wrote to tell
 * its own writes from user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Services;

public sealed class GoverningSubCombinationService : IGoverningSubCombinationService, IDisposable
{
    private readonly StateStore _stateStore;
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// Grouping and member last written here; ClearOwnership forgets both.
    /// </summary>
    private LoadGroupingSelection? _resolvedForGrouping;
    private Guid? _lastWrittenMemberId;

    public GoverningSubCombinationService(StateStore stateStore, IDesignCheckRunProvider runProvider, IScheduler? scheduler = null)
    {
        _stateStore = stateStore;
        var main = scheduler ?? RxSchedulers.MainThreadScheduler;

        _subscriptions.Add(
            _stateStore.UiState
                .CombineLatest(runProvider.Results.Select(c => c.Answer), (ui, run) => (ui, run))
                .ObserveOn(main)
                .Subscribe(t => OnTick(t.ui, t.run)));
    }

    private void OnTick(UiState ui, DesignCheckRun? run)
    {
        // Without a run answer there is nothing to resolve against, so the UI is left as it is.
        if (run is null) return;

        var envelopeSets = CombinationEquationSets.For(run.Inputs.State.DesignCode);
        var picker = LoadGroupingProjection.Compute(run.Inputs.LoadCases, run.Inputs.Envelopes, run.Rich.PerCaseRankingUtilization, envelopeSets);

        if (ui.SelectedLoadGrouping is LoadGroupingSelection.None)
        {
            var defaulted = DefaultGrouping(picker);
            if (defaulted is not null)
            {
                var resolved = defaulted.ResolvedMemberId;
                // The default grouping's resolved member replaces the selection when there is one,
                // otherwise the current selection stays; any manual pick is dropped.
                _stateStore.UpdateUi(s => s with
                {
                    SelectedLoadGrouping = defaulted.SelectionArm,
                    SelectedLoadCombinationId = resolved ?? s.SelectedLoadCombinationId,
                    ManuallyPickedCaseId = null,
                });
            }
            else
            {
                ClearOwnership();
            }
            return;
        }

        var resolvedGrouping = LoadGroupingProjection.ResolveSelected(picker.Groupings, ui.SelectedLoadGrouping);
        if (resolvedGrouping is null)
        {
            ClearOwnership();
            // The grouping no longer exists in this run, so resetting to None sends a later tick
            // through the defaulting branch above.
            _stateStore.UpdateUi(s => s with { SelectedLoadGrouping = LoadGroupingSelection.None.Instance });
            return;
        }

        if (resolvedGrouping.ResolvedMemberId is not { } resolvedId) return;

        // Nulls compare equal here, so with ownership cleared and nothing selected this counts as
        // an echo and the resolved member gets written.
        var ownWriteEcho = ui.SelectedLoadCombinationId == _lastWrittenMemberId;
        var groupingChanged = !Equals(ui.SelectedLoadGrouping, _resolvedForGrouping);
        var selectedInGrouping = ui.SelectedLoadCombinationId is { } selectedId
            && resolvedGrouping.Members.Any(m => m.Id == selectedId);
        var manualPickDrifted = ui.SelectedLoadCombinationId is { } manualId
            && manualId == resolvedId;

        // A manual pick that is still the selected combination wins over the grouping.
        if (ui.ManuallyPickedCaseId is { } pickedId && pickedId == ui.SelectedLoadCombinationId)
        {
            return;
        }

        // Example: switching to grouping B while the selected combination is not a member of B
        // writes B's resolved member; a selection still in B stays.
        if (!((groupingChanged && !selectedInGrouping) || ownWriteEcho || manualPickDrifted))
        {
            return;
        }

        _resolvedForGrouping = ui.SelectedLoadGrouping;
        _lastWrittenMemberId = resolvedId;

        if (ui.SelectedLoadCombinationId != resolvedId)
        {
            _stateStore.UpdateUi(s => s with
            {
                SelectedLoadCombinationId = resolvedId,
                ManuallyPickedCaseId = null,
            });
        }
    }

    /// <summary>
    /// Prefers the ULS envelope when its row is shown, then the single all-combinations grouping
    /// when its row is shown, then the combination holding the envelope's governing member, then
    /// the envelope itself; null when there is no ULS envelope.
    /// </summary>
    private static LoadGrouping? DefaultGrouping(LoadGroupingPicker picker)
    {
        var ulsEnvelope = picker.Groupings.OfType<LoadGrouping.UlsDesignEnvelope>().FirstOrDefault();
        if (ulsEnvelope is null)
        {
            return null;
        }

        if (picker.ShowsUlsDesignEnvelopeRow)
        {
            return ulsEnvelope;
        }

        if (picker.ShowsAllCombinationsRow)
        {
            return picker.Groupings.OfType<LoadGrouping.AllCombinations>().Single();
        }

        return ulsEnvelope.GoverningMemberId is { } governingId
            ? OwnGroupingOf(governingId, picker.Groupings) ?? ulsEnvelope
            : ulsEnvelope;
    }

    private static LoadGrouping? OwnGroupingOf(Guid caseId, IReadOnlyList<LoadGrouping> groupings) =>
        groupings.FirstOrDefault(g => g is (LoadGrouping.BareCombination or LoadGrouping.EnvelopeCombination)
            && g.Members.Any(m => m.Id == caseId));

    private void ClearOwnership()
    {
        _resolvedForGrouping = null;
        _lastWrittenMemberId = null;
    }

    public void Dispose() => _subscriptions.Dispose();
}
