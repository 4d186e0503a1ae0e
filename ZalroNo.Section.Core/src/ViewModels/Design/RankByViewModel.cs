using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.State;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// The design screen's "Rank by" group: what the user can rank a proposal by and which objective is chosen.
/// <see cref="Chosen"/> defaults to <see cref="DesignObjective.MinimumSteelMass"/>. While the choice is on offer the
/// panel shows the chosen objective's rates and sentence; otherwise both are empty.
/// </summary>
public partial class RankByViewModel : ReactiveObject, IDisposable
{
    /// <summary>Whether the rankable choice is on offer now: follows whether the section may still change.</summary>
    [ObservableAsProperty]
    private bool _isOffered;

    /// <summary>The chosen objective's rates while <see cref="IsOffered"/>; empty otherwise.</summary>
    [ObservableAsProperty]
    private ImmutableArray<ObjectiveRateViewModel> _rates;

    /// <summary>The source line of the chosen objective's rates; <c>null</c> under steel mass.</summary>
    [ObservableAsProperty]
    private string? _ratesSource;

    /// <summary>The chosen objective's statement while <see cref="IsOffered"/>; <c>null</c> otherwise.</summary>
    [ObservableAsProperty]
    private string? _sentence;

    /// <summary>Objective-aware accessible name for <see cref="ChangeLabel"/>.</summary>
    [ObservableAsProperty]
    private string? _changeAccessibleName;

    /// <summary>
    /// Every helper and subscription below is added here and ends together in Dispose.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>What the design screen's ranking is built on.</summary>
    [Reactive]
    private DesignObjective _chosen = DesignObjective.MinimumSteelMass;

    /// <summary>Every objective the user can rank by.</summary>
    public ImmutableArray<RankByChoice> Choices { get; } = [.. DesignObjective.All.Select(o => new RankByChoice(o))];

    /// <summary>
    /// Wires the panel to its inputs.
    /// </summary>
    /// <param name="rates">Feeds <see cref="Rates"/>.</param>
    /// <param name="state">The application state: the active concrete rates and the concrete grade.</param>
    /// <param name="steel">The steel rates whose sources feed <see cref="RatesSource"/>.</param>
    /// <param name="editor">The rates editor, kept on the chosen objective and closed when the choice is no longer on offer.</param>
    /// <param name="sectionMayChange">Feeds <see cref="IsOffered"/>.</param>
    /// <param name="disclosures">The disclosures stated under the ranking term.</param>
    public RankByViewModel(
        IObservable<MaterialRateResolution> rates,
        IObservable<ApplicationState> state,
        SteelRatesViewModel steel,
        RankingRatesViewModel editor,
        IObservable<bool> sectionMayChange,
        ImmutableArray<string> disclosures)
    {
        Disclosures = disclosures;
        Editor = editor;

        // Only real changes pass, so the editor-close subscription runs once per switch to false
        // rather than on every repeat.
        _isOfferedHelper = sectionMayChange
            .DistinctUntilChanged()
            .ToProperty(this, x => x.IsOffered)
            .DisposeWith(_subscriptions);

        var offered = this.WhenAnyValue(x => x.IsOffered);
        var objective = this.WhenAnyValue(x => x.Chosen);
        // WhenAnyValue emits the current value first, so the editor takes the default objective at
        // once and then follows every change.
        objective.Subscribe(objective => editor.Objective = objective).DisposeWith(_subscriptions);
        // Close the editor once the choice is no longer on offer.
        offered.Where(isOffered => !isOffered)
            .Subscribe(_ => editor.IsOpen = false)
            .DisposeWith(_subscriptions);
        // CombineLatest emits nothing until all four inputs have emitted; the third branch, steel
        // mass, has no rates source and maps to null. Repeats of an equal value are dropped so
        // they do not rebuild the rows.
        var sources = objective.CombineLatest(
                steel.Co2.WhenAnyValue(x => x.Source),
                steel.Cost.WhenAnyValue(x => x.Source),
                state.Select(s => s.ConcreteRates.Active).DistinctUntilChanged(),
                static (objective, steelCo2, steelCost, concrete) => objective.Match<RatesSources?>(
                    _ => RankingRatesCopy.Co2Source(steelCo2, concrete),
                    _ => RankingRatesCopy.CostSource(steelCost, concrete),
                    _ => null))
            .DistinctUntilChanged();
        // Drops repeats so state changes that leave the grade alone do not rebuild the rows.
        var grade = state
            .Select(s => s.Concrete.Grade.Name)
            .DistinctUntilChanged();

        // Rates stays at its empty initial value until all five inputs have emitted at least once,
        // so nothing shows before the rates feed first emits.
        _ratesHelper = offered
            .CombineLatest(objective, rates, grade, sources,
                static (isOffered, objective, resolved, grade, source) =>
                {
                    if (!isOffered)
                    {
                        return ImmutableArray<ObjectiveRateViewModel>.Empty;
                    }

                    // One row per rate slot of the objective, in slot order; a slot with no
                    // resolved rate gives a row carrying its Missing reason instead of a Value.
                    return [.. objective.RateSlots.Select(slot => ObjectiveRateViewModel.For(slot, resolved, grade, source))];
                })
            .ToProperty(this, x => x.Rates, ImmutableArray<ObjectiveRateViewModel>.Empty)
            .DisposeWith(_subscriptions);

        // Unlike Rates and Sentence, this is not gated on IsOffered, so the source line keeps
        // following the objective while the section is fixed.
        _ratesSourceHelper = sources
            .Select(source => source?.Line)
            .ToProperty(this, x => x.RatesSource)
            .DisposeWith(_subscriptions);

        _sentenceHelper = offered
            .CombineLatest(objective,
                static (isOffered, objective) => isOffered ? DesignObjectiveCopy.UnderFreeGeometry(objective) : null)
            .ToProperty(this, x => x.Sentence)
            .DisposeWith(_subscriptions);

        _changeAccessibleNameHelper = objective
            .Select(RankingRatesCopy.ChangeAccessibleName)
            .ToProperty(this, x => x.ChangeAccessibleName)
            .DisposeWith(_subscriptions);
    }

    /// <summary>The panel's rates editor.</summary>
    public RankingRatesViewModel Editor { get; }

    /// <summary>The panel's popover opener.</summary>
    public string ChangeLabel => "Change…";

    /// <summary>The statement the panel shows while the section is fixed.</summary>
    public string SectionFixedLine => DesignObjectiveCopy.RankedOnSteelWhileTheSectionIsFixed;

    /// <summary>The disclosures the screen states under the ranking term.</summary>
    public ImmutableArray<string> Disclosures { get; }

    /// <inheritdoc />
    public void Dispose() => _subscriptions.Dispose();
}
