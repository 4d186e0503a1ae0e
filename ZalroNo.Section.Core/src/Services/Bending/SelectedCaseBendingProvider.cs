/*
 * Computes the bending design result for the selected load case on a background thread, but only
 * while some consumer holds demand. The constructor narrows four sources into deduplicated
 * streams: the selected case, two ULS settings, the cracked-at-the-anchorage map and the
 * once-cracked section. It combines them into one BendingInputs value and pairs that with the ULS
 * section inside a DemandGatedCompute throttled to 50 ms. ComputeAsync resolves the load case
 * against current state and picks either the cracked section and action or the ULS section and
 * design action. It then runs the EC2 calculator on that pair.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Desktop.Reactive;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Bending;

public class SelectedCaseBendingProvider : ISelectedCaseBendingProvider, IDemandGated, IDisposable
{
    private readonly StateStore _stateStore;
    /// <summary>
    /// Handles throttling and demand gating; Bending, Current, both demand methods and Dispose all
    /// forward to it.
    /// </summary>
    private readonly DemandGatedCompute<SelectedCaseBending> _core;

    public IObservable<Computed<SelectedCaseBending>> Bending => _core.Output;

    public Computed<SelectedCaseBending> Current => _core.Current;
    private readonly EC2BendingStrengthCalculator _bendingCalculator = new();

    public SelectedCaseBendingProvider(
        IConcreteSectionProvider sectionProvider,
        StateStore stateStore,
        ILoadCaseSelectionService selectionService,
        IDesignCheckRunProvider runProvider)
    {
        _stateStore = stateStore;

        var selectedStream = selectionService.SelectedLoadCase
            .DistinctUntilChanged(LoadCaseForceComparer.Instance);

        // Value-tuple equality means only a change to the load path or the minimum eccentricity
        // mode re-emits; other state changes stop here.
        var settingsStream = stateStore.State
            .Select(s => (s.DesignCheckSettings.UlsFailureLoadPath, s.DesignCheckSettings.MinimumEccentricityMode))
            .DistinctUntilChanged();

        // Project the cracked-at-the-anchorage map out of Ghost so the DistinctUntilChanged
        // filters repeated emissions of the same map instead of rerunning the bending compute
        // for every new DesignCheckRun. Null results (no run yet) collapse to an empty map;
        // ComputeAsync handles the lookup-miss case by falling back to the UlsSection.
        var crackedStream = runProvider.Results
            .Select(r => r.Ghost?.Rich.CrackedAtTheAnchorage
                        ?? System.Collections.Immutable.ImmutableDictionary<Guid, UlsDesignActions>.Empty)
            .DistinctUntilChanged();

        // Project OnceCracked out of PrestressArtifacts so unrelated artifact updates don't
        // re-emit and re-run the bending compute. The pre-crack reference geometry is derived
        // in ComputeAsync via OnceCrackedSection.Capping.
        var onceCrackedStream = sectionProvider.Prestress
            .Select(c => OnceCrackedSection.From(c.Ghost))
            .DistinctUntilChanged();

        // CombineLatest yields nothing until each of the four streams has emitted once, then
        // re-emits whenever any one of them changes, carrying the latest values of the others.
        var bendingInputs = Computed.Lift(Observable
            .CombineLatest(selectedStream, settingsStream, crackedStream, onceCrackedStream,
                (selected, settings, cracked, onceCracked) => new BendingInputs(
                    selected,
                    LoadPath: settings.Item1,
                    MinimumEccentricityMode: settings.Item2,
                    CrackedAtTheAnchorage: cracked,
                    OnceCracked: onceCracked)));


        // The ULS section is the gating input and bendingInputs the second input; they arrive in
        // ComputeAsync as its first two arguments.
        _core = DemandGatedCompute.Create<ConcreteSection, BendingInputs, SelectedCaseBending>(
            "SelectedCaseBending",
            gatingInput: sectionProvider.UlsSection,
            in2: bendingInputs,
            throttle: TimeSpan.FromMilliseconds(50),
            computeAsync: (section, bendingInputs, ct) => ComputeAsync(section, bendingInputs, ct),
            log: PerformanceLogger.LogInfo);
    }

    public IDisposable RequestDemand(string reason) => _core.RequestDemand(reason);

    public IDisposable RequestDemandWhile(IObservable<bool> condition, string reason)
        => _core.RequestDemandWhile(condition, reason);

    private async Task<SelectedCaseBending?> ComputeAsync(
        ConcreteSection section,
        BendingInputs inputs,
        CancellationToken ct)
    {
        // inputs may be null, so Selected is read null-safely; a missing section or selection
        // yields no result.
        var selected = inputs?.Selected;
        if (section is null || selected is null) return null;

        try
        {
            return await Task.Run(() =>
            {
                using var _ = PerformanceLogger.Time("SelectedCaseBending.CheckBendingDesign");

                var applicationState = _stateStore.CurrentState;
                // Prefers the state's current combination with the same Id, which may carry
                // results, and falls back to the selected instance when none matches.
                var loadCase = applicationState.GetAllLoadCombinationsWithResults()
                                    .FirstOrDefault(lc => lc.Id == selected.Id) ?? selected;
                // Stops before the design action and bending calculation if the run was cancelled
                // while state was being read.
                ct.ThrowIfCancellationRequested();

                // Pre-crack reference: if the controlling design action coincides with the cracked
                // anchorage one (ignoring tensile shift), bend the cracked section with the cracked
                // anchorage action instead of the ULS one. Otherwise fall back to the ULS section.
                var designAction = UlsDesignActions.For(loadCase, section, applicationState.MemberType, inputs!.MinimumEccentricityMode);
                // The cracked path needs three things: a map entry for this Id, that entry equal
                // to the design action once tensile shift is removed, and a non-null section from
                // Capping. If, for example, the Id is absent from the map, the tuple becomes
                // (section, designAction, false).
                var (effectiveSection, effectiveAction, isCracked) = inputs.CrackedAtTheAnchorage.TryGetValue(loadCase.Id, out var crackedAction)
                    && crackedAction.WithoutTensileShift() == designAction
                    && inputs.OnceCracked?.Capping(section) is { } crackedSection
                    ? (crackedSection, crackedAction, true)
                    : (section, designAction, false);

                var bending = _bendingCalculator.CheckBendingDesign(
                    effectiveSection,
                    effectiveAction,
                    new BendingCalculationOptions
                    {
                        LoadPath = inputs!.LoadPath,
                        Version = applicationState.DesignCode.CreateDesignCode().Version,
                        BarsInTheLinksBend = BarSeat.RestingInTheBends(applicationState)
                    });

                // An invalid calculator result is reported as null, not as a SelectedCaseBending.
                return bending.IsValid
                    ? new SelectedCaseBending(loadCase.Id, bending, isCracked)
                    : null;
            }, ct);
        }
        catch (OperationCanceledException)
        {
            // Cancellation surfaces as a null result instead of an exception.
            return null;
        }
    }
    public void Dispose() => _core.Dispose();

    /// <summary>
    /// Value-compared snapshot of every non-section input passed to a compute run.
    /// </summary>
    private sealed record BendingInputs(
        LoadCombinationState Selected,
        UlsLoadPath LoadPath,
        MinimumEccentricityMode MinimumEccentricityMode,
        ImmutableDictionary<Guid, UlsDesignActions> CrackedAtTheAnchorage,
        OnceCrackedSection OnceCracked);
}
