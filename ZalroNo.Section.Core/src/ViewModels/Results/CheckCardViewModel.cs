using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Results;

/// <summary>
/// One card of the checks table: a category, its recorded rows under the "Hide Deactivated
/// checks" toggle and the policy toggles, and this category's note field. Reads the run's rows
/// and the toggles; cards never reach into each other.
/// </summary>
public sealed partial class CheckCardViewModel : ReactiveObject, IDisposable
{
    /// <summary>Passed to the filtered view as its reset threshold.</summary>
    private const int CardResetThreshold = 50;

    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// The shared list of every category's rows. It is read afresh on each rebuild and each count
    /// rather than copied.
    /// </summary>
    private readonly IReadOnlyCollection<DesignCheckRowViewModel> _allChecks;
    private readonly Func<CardFilter> _filter;
    private readonly ProjectedRowsBinder<DesignCheckRowViewModel, DesignCheckRowViewModel> _rows;

    [ObservableAsProperty]
    private bool _isShown;

    [Reactive]
    private bool _revealExcluded;

    [Reactive]
    private string _note = null!;

    // Raised when the same run is written again, so the caveat statement follows the new reads.
    private readonly Subject<Unit> _restatements = new();

    /// <summary>
    /// Starts empty, never null, so the count comparison and IsShown can read it before the first
    /// layout.
    /// </summary>
    [Reactive]
    private IReadOnlyList<CardCaveatGroup> _caveatGroups = Array.Empty<CardCaveatGroup>();

    internal CheckCardViewModel(DesignCheckCategory category,
        IReadOnlyCollection<DesignCheckRowViewModel> allChecks, Func<CardFilter> filter,
        IObservable<Unit> filterChanges)
    {
        Category = category;
        Heading = HeadingOf(category);
        _allChecks = allChecks;
        _filter = filter;
        // Rebuilt whenever a filter toggle, the reveal flag or a restatement changes.
        _rows = ProjectedRowsBinder.FilteredView(
                    filterChanges.CombineLatest(this.WhenAnyValue(x => x.RevealExcluded), _restatements.StartWith(Unit.Default),
                        (_, revealed, _) => CheckCardRows.Layout(VisibleRows(revealed)))
                    .Do(layout => Regroup(layout.Groups))
                    .Select(layout => layout.Rows),
                    row => row.RowId, CardResetThreshold);
        // The card stands while it shows a row, a caveat group or offers the excluded affordance to
        // reveal one; a category the filter clears leaves no empty frame behind.
        // Collection changes are the one source the view model does not convert to
        // property-changed signals, hence the event observation alongside the ReactiveUI ones.
        _isShownHelper = Observable.FromEventPattern<System.Collections.Specialized.NotifyCollectionChangedEventHandler,
                            System.Collections.Specialized.NotifyCollectionChangedEventArgs>(
                handler => ((System.Collections.Specialized.INotifyCollectionChanged)Rows).CollectionChanged += handler,
                handler => ((System.Collections.Specialized.INotifyCollectionChanged)Rows).CollectionChanged -= handler)
            .Select(_ => Unit.Default)
            .StartWith(Unit.Default)
            .CombineLatest(this.WhenAnyValue(x => x.ShowExcludedAffordance), (_, hasAffordance) => Rows.Count > 0 || hasAffordance)
            .CombineLatest(this.WhenAnyValue(x => x.CaveatGroups), (shown, groups) => shown || groups.Count > 0)
            .ToProperty(this, x => x.IsShown)
            .DisposeWith(_subscriptions);
        // The excluded count, affordance and label are derived, so a change of the reveal flag
        // raises them explicitly.
        this.WhenAnyValue(x => x.RevealExcluded)
            .Subscribe(_ => RaiseExcludedAffordanceChanged())
            .DisposeWith(_subscriptions);
    }

    /// <summary>The category the card's rows carry — its identity for the selection continuity.</summary>
    public DesignCheckCategory Category { get; }

    /// <summary>The card's margin heading (the design code's wording).</summary>
    public string Heading { get; }

    /// <summary>
    /// The visible rows — recorded rows minus what the toggles exclude, in the order the checks
    /// were run. Tracked by row id against each new run's rows. A view, never a copy — the rows
    /// bind from the one backing list.
    /// </summary>
    public ReadOnlyObservableCollection<DesignCheckRowViewModel> Rows => _rows.Items;

    /// <summary>
    /// Reveals or re-hides the excluded rows.
    /// </summary>
    [ReactiveCommand]
    private void ToggleReveal() => RevealExcluded = !RevealExcluded;

    /// <summary>Re-states the source so a run over the same canvas lays its caveats again.</summary>
    internal void RestateCaveats() => _restatements.OnNext(Unit.Default);

    // A row is caveat-stated once its card has written the statement. Rows of this category
    // outside every group read false, their own caveat wording standing.
    private void Regroup(IReadOnlyList<CardCaveatGroup> groups)
    {
        var grouped = groups.SelectMany(group => group.Rows).ToHashSet();
        // Every row of this category is reset, including rows the filter hides, so a row that has
        // left a group loses the flag. Rows of other categories are set by their own cards.
        foreach (var row in _allChecks.Where(row => row.Category == Category))
        {
            row.CaveatStatedByCard = grouped.Contains(row);
        }

        // Replaced only when the groups differ in number or pairwise, so an equal layout on a
        // rebuild raises no change to CaveatGroups or IsShown.
        if (groups.Count != CaveatGroups.Count || groups.Zip(CaveatGroups).Any(pair => !pair.First.Matches(pair.Second)))
        {
            CaveatGroups = groups;
        }
    }

    /// <summary>How many rows the current filter state excludes from this card (the policy toggle).</summary>
    public int ExcludedCount => CheckCardRows.Excluded(_allChecks, Category, _filter().CapacityBlockIsUp);

    /// <summary>True when the hide toggle is on and the card has excluded rows — the excluded-row switch.</summary>
    public bool ShowExcludedAffordance => _filter().HideDeactivated && ExcludedCount > 0;

    /// <summary>The excluded row's label, adapting to its revealed state (the toggle).</summary>
    public string ExcludedLabel => CheckCardRows.ExcludedLabel(ExcludedCount, RevealExcluded);

    /// <summary>
    /// The switch has no default arm, so a category not listed here throws when its card is built.
    /// </summary>
    internal static string HeadingOf(DesignCheckCategory category) => category switch
    {
        DesignCheckCategory.ULS => "Ultimate limit state",
        DesignCheckCategory.SLS => "Serviceability limit state",
        DesignCheckCategory.Prestress => "Prestress",
        DesignCheckCategory.Detailing => "Detailing",
        DesignCheckCategory.CiriaC766 => "CIRIA C766",
        DesignCheckCategory.FinalStagesExceeding => "Final stages exceeding",
    };

    /// <summary>
    /// These three properties are computed on read, not stored, so a change of the filter toggles
    /// must call this as well. The reveal flag calls it from the constructor.
    /// </summary>
    internal void RaiseExcludedAffordanceChanged()
    {
        this.RaisePropertyChanged(nameof(ExcludedCount));
        this.RaisePropertyChanged(nameof(ShowExcludedAffordance));
        this.RaisePropertyChanged(nameof(ExcludedLabel));
    }

    private IReadOnlyList<DesignCheckRowViewModel> VisibleRows(bool revealExcluded)
    {
        // The filter is read at each rebuild rather than captured, so the toggles' state at the
        // moment filterChanges fires applies.
        var filter = _filter();
        return CheckCardRows.Visible(_allChecks, Category, filter.HideDeactivated, revealExcluded, filter.CapacityBlockIsUp);
    }

    /// <summary>The filter state a card's visible rows depend on apart from the reveal flag.</summary>
    internal readonly record struct CardFilter(bool HideDeactivated, bool CapacityBlockIsUp);

    /// <summary>Stops reading the run — called when the panel replaces this card.</summary>
    public void Dispose()
    {
        _rows.Dispose();
        _subscriptions.Dispose();
        // Once completed, the subject ignores further restatements, so RestateCaveats after
        // disposal does nothing.
        _restatements.OnCompleted();
    }
}
