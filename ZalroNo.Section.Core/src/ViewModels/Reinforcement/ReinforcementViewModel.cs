/*
 * Hosts the reinforcement page as a routable screen and builds the child view models that split
 * its work, wiring each to the shared StateStore and to one another. Construction order matters
 * because later children take earlier ones as inputs. It also exposes a factory that opens a named
 * batch-edit scope on the state store for the grids.
 */
using System;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Base;
using ReactiveUI;
using System.Reactive.Concurrency;

namespace ZalroNo.Section.Core.ViewModels.Reinforcement;

public class ReinforcementViewModel : RoutableViewModelBase, IDisposable
{
    private readonly StateStore _stateStore;

    public ReinforcementPlacementFeedbackViewModel Placement { get; }
    public ReinforcementOutsidePiecesViewModel OutsidePieces { get; }
    public LinkFitViewModel LinkFit { get; }
    public ReinforcementPatternLineViewModel PatternLine { get; }
    public ReinforcementDetailingViewModel Detailing { get; }
    public ReinforcementCoverViewModel Cover { get; }
    public ReinforcementBarsViewModel BarsGrid { get; }
    public ReinforcementRowsViewModel RowsGrid { get; }
    public ReinforcementSelectionViewModel Selection { get; }
    public ReinforcementSummaryViewModel Summary { get; }
    public ReinforcementDisplayOptionsViewModel Display { get; }
    public ReinforcementQuickPatternsViewModel QuickPatterns { get; }

    /// <summary>
    /// Each call looks up the descriptor for the slug and opens a StateStore scope with it; the
    /// caller disposes the returned object to close that scope.
    /// </summary>
    public Func<string, IDisposable> BeginBatchEditScope => slug =>
        _stateStore.BeginScope(BatchEditScopeFor(slug));

    /// <summary>
    /// Only the two grid slugs are known; any other string, even one differing only in case, throws
    /// when a scope is requested, not when this view model is built.
    /// </summary>
    private static EditDescriptor BatchEditScopeFor(string slug) => slug switch
    {
        "Reinforcement.BatchEditRows" => EditDescriptors.BatchEditRebarRows(),
        "Reinforcement.BatchEditBars" => EditDescriptors.BatchEditBars(),
        _ => throw new ArgumentOutOfRangeException(
            nameof(slug),
            slug,
            "No batch-edit scope is declared for this grid, so its coalesced edit has no name for the engineer. Add a descriptor factory and an arm here."),
    };

    public IObservable<string> AddBlocked { get; }

    public ReinforcementViewModel(
        IScreen hostScreen,
        StateStore stateStore,
        ICoverAdequacyService coverAdequacyService,
        IReinforcementValidityProvider validityProvider,
        ICoordinateConventionSource coordinateConvention,
        IDesignCheckRunProvider designCheckRunProvider,
        IDialogHostService dialogHostService,
        IAppSettingsService appSettings,
        IScheduler? scheduler = null)
        : base(hostScreen, "reinforcement")
    {
        _stateStore = stateStore;
#pragma warning disable RXSCHEDULER001
        // When no scheduler is injected, the task-pool scheduler goes to the children that take
        // sched.
        var sched = scheduler ?? RxSchedulers.TaskpoolScheduler;
#pragma warning restore RXSCHEDULER001

        // OutsidePieces must exist first, because Placement observes its Message property.
        OutsidePieces = new ReinforcementOutsidePiecesViewModel(
            stateStore, validityProvider, coordinateConvention, coverAdequacyService);
        Placement = new ReinforcementPlacementFeedbackViewModel(
            stateStore, validityProvider, coordinateConvention, sched, OutsidePieces.WhenAnyValue(x => x.Message));
        PatternLine = new ReinforcementPatternLineViewModel(stateStore);
        LinkFit = new LinkFitViewModel(stateStore, coordinateConvention);
        // Detailing and Placement are built before Cover, which takes both as inputs.
        Detailing = new ReinforcementDetailingViewModel(
            stateStore, coverAdequacyService, designCheckRunProvider, sched);
        Cover = new ReinforcementCoverViewModel(
            stateStore, coverAdequacyService, Detailing, Placement, dialogHostService);

        // The grids receive the scheduler argument as passed, which may be null, not the fallback
        // held in sched.
        BarsGrid = new ReinforcementBarsViewModel(stateStore, Cover, Placement, scheduler);
        RowsGrid = new ReinforcementRowsViewModel(stateStore, Cover, Placement, scheduler);
        // QuickPatterns needs BarsGrid, and Selection needs both grids and Display, so they come
        // after those.
        QuickPatterns = new ReinforcementQuickPatternsViewModel(stateStore, Cover, BarsGrid);
        Display = new ReinforcementDisplayOptionsViewModel(appSettings);
        Selection = new ReinforcementSelectionViewModel(stateStore, BarsGrid, RowsGrid, Display);
        Summary = new ReinforcementSummaryViewModel(stateStore, designCheckRunProvider);
        // Passes BarsGrid's stream through unchanged.
        AddBlocked = BarsGrid.AddBlocked;
    }

    /// <summary>
    /// Disposes the children one by one, starting with Summary.
    /// </summary>
    public void Dispose()
    {
        Summary.Dispose();
        Selection.Dispose();
        Display.Dispose();
        RowsGrid.Dispose();
        BarsGrid.Dispose();
        Cover.Dispose();
        Detailing.Dispose();
        LinkFit.Dispose();
        PatternLine.Dispose();
        OutsidePieces.Dispose();
        Placement.Dispose();
    }
}
