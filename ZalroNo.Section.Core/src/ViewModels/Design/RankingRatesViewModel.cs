/*
 * Builds the panel's four option lists once: steel CO₂, concrete CO₂, steel cost and concrete
 * cost. Each option works out whether it is selected from either the steel rate view models or the
 * active concrete row in the store, and writes choices back through the same path. The constructor
 * shares one main-thread subscription to state, derives the grade names and the concrete table
 * from it, and turns the current objective's rate slots into groups that point at the prebuilt
 * lists. Each concrete action checks current state first and dispatches only when something would
 * change. All subscriptions and options are disposed together.
 */
using ZalroNo.DesignCodes.Sustainability;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// Lets the user choose where the CO₂ and cost figures used to rank designs come from. CO₂ and cost
/// are chosen independently.
///
/// There is no apply/cancel: every option writes straight to state. See <see cref="Reset"/>.
/// </summary>
public sealed partial class RankingRatesViewModel : ReactiveObject, IDisposable
{
    /// <summary>
    /// Owns the three property helpers and every option passed through Track, so one Dispose call
    /// tears them all down.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    private readonly StateStore _stateStore;
    private readonly SteelRatesViewModel _steel;

    /// <summary>
    /// Built once in the constructor. GroupFor hands out these same arrays, so regrouping after an
    /// objective or grade change never recreates options or their subscriptions.
    /// </summary>
    private readonly ImmutableArray<RateSourceOptionViewModel> _steelCo2;
    private readonly ImmutableArray<RateSourceOptionViewModel> _concreteCo2;
    private readonly ImmutableArray<RateSourceOptionViewModel> _steelCost;
    private readonly ImmutableArray<RateSourceOptionViewModel> _concreteCost;

    [Reactive] private bool _isOpen;
    /// <summary>
    /// Decides which rate slots appear as groups and what Reset touches. Title, Note and Groups all
    /// follow it.
    /// </summary>
    [Reactive] private DesignObjective _objective = DesignObjective.MinimumSteelMass;

    [ObservableAsProperty] private string _title;
    [ObservableAsProperty] private string _note;
    [ObservableAsProperty] private ImmutableArray<RateSourceGroupViewModel> _groups;

    private readonly ObservableAsPropertyHelper<string> _titleHelper;
    private readonly ObservableAsPropertyHelper<string> _noteHelper;
    private readonly ObservableAsPropertyHelper<ImmutableArray<RateSourceGroupViewModel>> _groupsHelper;

    public RankingRatesViewModel(StateStore stateStore, SteelRatesViewModel steel)
    {
        _stateStore = stateStore;
        _steel = steel;

        // Publish().RefCount() lets the grade and table streams share one upstream subscription.
        // ObserveOn delivers state changes on the main thread for the bound properties.
        var freshState = stateStore.State.ObserveOn(RxSchedulers.MainThreadScheduler).Publish().RefCount();

        // StartWith seeds the stream from CurrentState, so figures and groups have a value before
        // the store emits. DistinctUntilChanged drops emissions where both names are equal, so a
        // price edit that leaves the grades alone causes no regrouping.
        var grades = freshState
            .Select(s => (Rebar: s.Steel.Grade.Name, Concrete: s.Concrete.Grade.Name))
            .StartWith((Rebar: stateStore.CurrentState.Steel.Grade.Name, Concrete: stateStore.CurrentState.Concrete.Grade.Name))
            .DistinctUntilChanged();

        // Seeded the same way; an emission equal to the previous table is dropped.
        var table = freshState
            .Select(s => s.ConcreteRates)
            .StartWith(stateStore.CurrentState.ConcreteRates)
            .DistinctUntilChanged();

        // These must run after _steel and _stateStore are assigned, because the builders read
        // _steel straight away and their callbacks capture _stateStore.
        _steelCo2 = SteelCo2Options();
        _concreteCo2 = ConcreteCo2Options(grades, table);
        _steelCost = SteelCostOptions(grades);
        _concreteCost = ConcreteCostOptions(grades, table);

        var objective = this.WhenAnyValue(x => x.Objective);

        _titleHelper = objective.Select(RankingRatesCopy.Title).ToProperty(this, x => x.Title).DisposeWith(_subscriptions);
        _noteHelper = objective.Select(RankingRatesCopy.Note).ToProperty(this, x => x.Note).DisposeWith(_subscriptions);
        // Recomputed whenever the objective or either grade name changes. Each group gets one of
        // the four prebuilt option arrays, and Empty only stands until the first combined
        // emission.
        _groupsHelper = objective.CombineLatest(grades, (o, g) => o.RateSlots.Select(slot => GroupFor(slot, g.Rebar, g.Concrete)).ToImmutableArray())
            .ToProperty(this, x => x.Groups, ImmutableArray<RateSourceGroupViewModel>.Empty).DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Puts every rate slot of the current objective back to its default source.
    ///
    /// Applying a prescribed figure goes through the same path the panel's button uses, so a
    /// concrete that already names that class is left alone rather than overwritten.
    /// </summary>
    [ReactiveCommand]
    private void Reset()
    {
        // Only the slots of the current objective are reset; other slots keep their sources.
        // Match<bool> needs a result, so the steel branches return true, and every result is
        // discarded.
        foreach (var slot in Objective.RateSlots)
        {
            _ = slot.Match<bool>(
                steelCo2: _ => { _steel.Co2.Load(SteelCo2Source.SwedishDefault); return true; },
                concreteCo2: _ => UsePublishedConcrete(new ConcreteRateRow.Boverket(BoverketConcreteColumn.Typical)),
                steelCost: _ => { _steel.Cost.Load(SteelCostSource.Default); return true; },
                concreteCost: _ => UseIndicativeConcretePrice());
        }
    }

    /// <summary>
    /// Closing just hides the panel; every choice has already been written to state.
    /// </summary>
    [ReactiveCommand]
    private void Close() => IsOpen = false;

    /// <summary>
    /// The grade shown depends on the slot, and the options are the shared array that matches the
    /// slot.
    /// </summary>
    private RateSourceGroupViewModel GroupFor(DesignRateSlot slot, string rebarGrade, string concreteGrade) =>
        new(
            RankingRatesCopy.GroupName(slot),
            RankingRatesCopy.GroupGrade(slot, rebarGrade, concreteGrade),
            slot.Unit,
            RankingRatesCopy.IsReinforcement(slot),
            slot.Match(
                steelCo2: _ => _steelCo2,
                concreteCo2: _ => _concreteCo2,
                steelCost: _ => _steelCost,
                concreteCost: _ => _concreteCost));

    // --- Options ----------------------------------------------------------------

    private ImmutableArray<RateSourceOptionViewModel> SteelCo2Options()
    {
        // Own-figure selection counts both a custom source with a figure and one chosen but not
        // yet entered.
        var co2 = _steel.Co2;
        var source = co2.WhenAnyValue(x => x.Source);

        // Selecting only switches the kind and keeps any earlier figure. Editing sets the kind and
        // then the figure, so typing a value also selects this option. CustomPerTon changes
        // refresh the shown figure.
        var own = Track(RateSourceOptionViewModel.Own(
            "Your own figure",
            "Reinforcement, kg CO₂e/ton",
            source.Select(s => s is SteelCo2Source.Custom or SteelCo2Source.CustomNotEntered),
            () => co2.SourceKind = SteelCo2SourceKind.Custom,
            co2.WhenAnyValue(x => x.CustomPerTon).Select(_ => Unit.Default),
            () => co2.CustomPerTon,
            figure => { co2.SourceKind = SteelCo2SourceKind.Custom; co2.CustomPerTon = figure; }));

        return
        [
            PublishedOption(BoverketSteelQuality.Conservative),
            PublishedOption(BoverketSteelQuality.Typical),
            own
        ];

        // The figure depends only on the quality, so Observable.Return is used instead of the
        // grade stream.
        RateSourceOptionViewModel PublishedOption(BoverketSteelQuality quality) =>
            Track(RateSourceOptionViewModel.Published(
                RankingRatesCopy.Boverket(quality),
                source.Select(s => s is SteelCo2Source.Boverket boverket && boverket.Quality == quality),
                Observable.Return(DesignRateSlot.SteelCo2.Format(BoverketClimateDatabase_2026_01.RebarCo2PerKg(quality))),
                () => co2.Load(new SteelCo2Source.Boverket(quality))));
    }

    /// <summary>
    /// The indicative figure is resolved for the current rebar grade and is recomputed when it
    /// changes. A null result shows as "n/a".
    /// </summary>
    private ImmutableArray<RateSourceOptionViewModel> SteelCostOptions(IObservable<(string Rebar, string Concrete)> grades)
    {
        var cost = _steel.Cost;
        var source = cost.WhenAnyValue(x => x.Source);

        return
        [
            Track(RateSourceOptionViewModel.Published(
                "ZalroNo indicative",
                source.Select(s => s is SteelCostSource.Seeded),
                grades.Select(g => Figure(DesignRateSlot.SteelCost, SteelCostSource.Default.ResolveCostPerKg(g.Rebar))),
                () => cost.Load(SteelCostSource.Default))),

            Track(RateSourceOptionViewModel.Own(
                "Your own price",
                "Reinforcement, SEK/kg",
                source.Select(s => s is SteelCostSource.Custom or SteelCostSource.CustomNotEntered),
                () => cost.Kind = CostSourceKind.Custom,
                cost.WhenAnyValue(x => x.CustomPerKg).Select(_ => Unit.Default),
                () => cost.CustomPerKg,
                figure => { cost.Kind = CostSourceKind.Custom; cost.CustomPerKg = figure; }))
        ];
    }

    /// <summary>
    /// Selection follows the active row of the concrete table, not a separate source property.
    /// Published figures are resolved for the Boverket class of the current concrete grade.
    /// </summary>
    private ImmutableArray<RateSourceOptionViewModel> ConcreteCo2Options(
        IObservable<(string Rebar, string Concrete)> grades,
        IObservable<ConcreteRateTable> table)
    {
        var active = table.Select(t => t.Active);

        // The current figure is read from CurrentState on demand. It is null unless the active row
        // is an Engineer row, and each table emission signals a refresh.
        var own = Track(RateSourceOptionViewModel.Own(
            "Your own figure",
            "Concrete, kg CO₂e/m³",
            active.Select(a => a is ConcreteRateRow.Engineer),
            () => UseOwnConcrete(),
            table.Select(_ => Unit.Default),
            () => (_stateStore.CurrentState.ConcreteRates.Active as ConcreteRateRow.Engineer)?.Co2PerM3,
            EditOwnConcreteCo2));

        return
        [
            PublishedOption(BoverketConcreteColumn.KlimatForbattrad),
            PublishedOption(BoverketConcreteColumn.Typical),
            PublishedOption(BoverketConcreteColumn.Conservative),
            own
        ];

        RateSourceOptionViewModel PublishedOption(BoverketConcreteColumn column)
        {
            // One row per column serves both the displayed figure and the selection action.
            var row = new ConcreteRateRow.Boverket(column);
            return Track(RateSourceOptionViewModel.Published(
                RankingRatesCopy.Boverket(column),
                active.Select(a => a is ConcreteRateRow.Boverket boverket && boverket.Column == column),
                grades.Select(g => Figure(DesignRateSlot.ConcreteCo2,
                    row.ResolveCo2PerM3(ConcreteRateTable.BoverketClassOf(g.Concrete)))),
                () => UsePublishedConcrete(row)));
        }
    }

    private ImmutableArray<RateSourceOptionViewModel> ConcreteCostOptions(
        IObservable<(string Rebar, string Concrete)> grades,
        IObservable<ConcreteRateTable> table)
    {
        // A price is part of the active row, so the two options split on PriceIsIndicative and
        // exactly one is selected at a time. The indicative figure uses ClassOf, not
        // BoverketClassOf as the CO₂ options do.
        var active = table.Select(t => t.Active);

        return
        [
            Track(RateSourceOptionViewModel.Published(
                "ZalroNo indicative",
                active.Select(a => a.PriceIsIndicative),
                grades.Select(g => Figure(DesignRateSlot.ConcreteCost,
                    ConcreteRateTable.SeededPriceFor(ConcreteRateTable.ClassOf(g.Concrete)))),
                () => UseIndicativeConcretePrice())),

            Track(RateSourceOptionViewModel.Own(
                "Your own price",
                "Concrete, SEK/m³",
                active.Select(a => !a.PriceIsIndicative),
                UseOwnConcretePrice,
                table.Select(_ => Unit.Default),
                () => _stateStore.CurrentState.ConcreteRates.Active is { PriceIsIndicative: false } a ? a.PricePerM3 : null,
                EditOwnConcretePrice))
        ];
    }

    /// <summary>
    /// Returns the same option, so it can wrap a factory call inline.
    /// </summary>
    private RateSourceOptionViewModel Track(RateSourceOptionViewModel option) => option.DisposeWith(_subscriptions);

    // --- Actions ----------------------------------------------------------------

    /// <summary>
    /// Takes a published concrete class for the whole design.
    /// </summary>
    private bool UsePublishedConcrete(ConcreteRateRow.Boverket row)
    {
        //Re-applying the class already in force is a no-op.
        if (_stateStore.CurrentState.ConcreteRates.Active.NamesTheSameConcreteAs(row)) return false;

        // The reducer keeps the row's price while replacing the concrete, and the dispatch result
        // is passed back to Reset.
        return _stateStore.DispatchImmediate(EditDescriptors.SetActiveConcreteRate(ConcreteRateRowCopy.For(row)), s => s with
        {
            ConcreteRates = s.ConcreteRates.WithActiveConcreteKeepingPrice(row)
        });
    }

    private void UseOwnConcrete()
    {
        var state = _stateStore.CurrentState;
        var table = state.ConcreteRates;
        // Already on an own quote: nothing to switch.
        if (table.Active is ConcreteRateRow.Engineer) return;

        // Reuses the last Engineer row already in the table. Only when there is none is a blank
        // quote made, named by NextQuoteName from the existing row names and dated today for the
        // current grade.
        ConcreteRateRow quote = table.Rows.OfType<ConcreteRateRow.Engineer>().LastOrDefault()
            ?? new ConcreteRateRow.Engineer(ConcreteRateRowCopy.NextQuoteName(table.Rows.Select(ConcreteRateRowCopy.For)),
                Co2PerM3: null, QuotedFor: state.Concrete.Grade.Name, Quoted: DateOnly.FromDateTime(DateTime.Today));

        _ = _stateStore.DispatchImmediate(EditDescriptors.SetActiveConcreteRate(ConcreteRateRowCopy.For(quote)), s => s with
        {
            ConcreteRates = s.ConcreteRates.WithActiveConcreteKeepingPrice(quote)
        });
    }

    private void EditOwnConcreteCo2(double? entered)
    {
        // Entering a figure first makes an own quote active. State is then re-read, and nothing is
        // written if that switch did not take effect.
        UseOwnConcrete();

        if (_stateStore.CurrentState.ConcreteRates.Active is not ConcreteRateRow.Engineer quote) return;

        var figure = ConcreteRateRow.Entered(entered);
        // An entry equal to the stored figure after normalising by Entered dispatches nothing.
        if (figure == quote.Co2PerM3) return;

        // Writes to the row at the active index, built from the quote read above.
        _ = _stateStore.Dispatch(EditDescriptors.EditConcreteRateCo2(quote.Name, figure), s => s with
        {
            ConcreteRates = s.ConcreteRates.WithRow(s.ConcreteRates.ActiveIndex, quote with { Co2PerM3 = figure })
        });
    }

    private bool UseIndicativeConcretePrice()
    {
        var state = _stateStore.CurrentState;
        var active = state.ConcreteRates.Active;
        // Returns false when the price is already indicative, so Reset does nothing there.
        if (active.PriceIsIndicative) return false;

        // Uses the same seeded price the indicative option displays for this concrete grade.
        var seeded = ConcreteRateTable.SeededPriceFor(ConcreteRateTable.ClassOf(state.Concrete.Grade.Name));
        return _stateStore.DispatchImmediate(
            EditDescriptors.EditConcreteRatePrice(ConcreteRateRowCopy.For(active), seeded),
            s => s with { ConcreteRates = s.ConcreteRates.WithIndicativePriceOnActive(seeded) });
    }

    private void UseOwnConcretePrice()
    {
        var active = _stateStore.CurrentState.ConcreteRates.Active;
        if (!active.PriceIsIndicative) return;

        // Switching to an own price clears the price to null until the user enters one.
        _ = _stateStore.DispatchImmediate(
            EditDescriptors.EditConcreteRatePrice(ConcreteRateRowCopy.For(active), null),
            s => s with { ConcreteRates = s.ConcreteRates.WithPriceOnActive(null) });
    }

    private void EditOwnConcretePrice(double? entered)
    {
        var active = _stateStore.CurrentState.ConcreteRates.Active;
        var price = ConcreteRateRow.Entered(entered);

        // Dispatches when leaving the indicative price even if the value matches. For example, an
        // indicative 1200 typed as 1200 still becomes an own price, while an own 1200 retyped as
        // 1200 dispatches nothing.
        if (active.PriceIsIndicative || price != active.PricePerM3)
            _ = _stateStore.Dispatch(
                EditDescriptors.EditConcreteRatePrice(ConcreteRateRowCopy.For(active), price),
                s => s with { ConcreteRates = s.ConcreteRates.WithPriceOnActive(price) });
    }

    /// <summary>
    /// A missing value shows as "n/a" instead of a formatted figure.
    /// </summary>
    private static string Figure(DesignRateSlot slot, double? value) => value is { } figure ? slot.Format(figure) : "n/a";

    /// <summary>
    /// Disposes the property helpers and all tracked options together.
    /// </summary>
    public void Dispose() => _subscriptions.Dispose();
}
