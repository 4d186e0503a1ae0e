using System.Collections.Immutable;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DomainObjects.LoadCases;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ZalroNo.UI.Controls;

namespace ZalroNo.Section.Core.ViewModels.LoadCases;

/// <summary>
/// A generated combination row in the LoadCases grid. Read-only: calculated in the
/// Sections app, it carries no drift and is never stored. Its quartet columns are derived from the
/// generator's per-load factor pairs; the extreme force cells come from the per-section
/// calculation run and stay blank until one has run.
/// </summary>
public partial class EnvelopeCombinationRowViewModel : ReactiveObject, IDesignForceRow, IConditionallyReadOnlyRow, IDisposable
{
    readonly CompositeDisposable _subscriptions = new();
    private readonly RowSource<EnvelopeCombinationRow> _source;

    [Reactive] private bool _isMerged;
    [Reactive] private ImmutableHashSet<string> _columnMaxKeys = ImmutableHashSet<string>.Empty;

    // The sub-rows actually rendered.
    [Reactive] private ImmutableList<IDesignForceRow> _subRows = ImmutableList<IDesignForceRow>.Empty;

    // Consolidated-only settings. Independent of IsMerged (an envelope has no entered and
    // generated loads to separate) and of whether a sub-combination is expanded.
    [Reactive] private bool _separatesGeneratedFromEntered;

    // User-driven expansion of the decomposition rows. Off by default — building the
    // decomposition token lists for every generated combination is the cost the old checkbox
    // guarded against, and an envelope is wide. Local view state, deliberately not persisted.
    [Reactive] private bool _isExpanded;

    // The support/capacity bucket beneath the positive and negative subs.
    private OtherSubCombinationsRowViewModel? _otherSubs;

    /// <summary>
    /// Fixed at construction. UpdateFrom never re-reads it.
    /// </summary>
    public Guid Id { get; }

    public GeneratedCombinationIdentity Identity => _source.Value.Identity;

    /// <summary>A generated combination is read-only — it carries no drift and is never edited.</summary>
    public bool IsRowReadOnly => true;

    /// <summary>The depth band this row paints — envelopes sit one below the rows above.</summary>
    public DesignForceRowKind Kind => DesignForceRowKind.Envelope;

    public int Depth => 1;

    /// <summary>
    /// Depth of the sub-rows beneath this row — one when merged, two otherwise.
    /// </summary>
    internal int SubRowDepth => IsMerged ? 1 : 2;

    public CombinationEquationKey? ParentEquationKey => _source.Value.Identity.EquationKey;
    /// <summary>Envelopes are already one per equation, so order by the equation's position.</summary>
    public int EquationOrder => CombinationEquations.All.IndexOf(_source.Value.Identity.EquationKey);
    public int CombinationOrder => _source.Value.GeneratorOrder;
    /// <summary>An envelope has no parent sub-combination.</summary>
    public int SubCombinationOrder => -1;
    /// <summary>True iff the generator decomposed this combination into sub-combinations.</summary>
    public bool HasChildren => SubCombinationCount > 0;
    public bool IsSwitchedOff => false;
    public bool HasSingleForceValues => false;

    public bool HasForceRange => Range is not null;
    public CombinationExpansion Expansion => _source.Value.Expansion;
    /// <summary>
    /// Only NotExpanded produces text; for example, a limit of 50 gives "Too many loads to expand
    /// (limit 50)". Otherwise this is null, which also makes the short form null.
    /// </summary>
    public string? NotExpandedMessage => Expansion is CombinationExpansion.NotExpanded n ? DesignForceRowCopy.TooManyLoadsToExpand(n.Limit) : null;

    /// <summary>The shortened wording narrow columns show alongside the full message.</summary>
    public string? NotExpandedMessageShort => NotExpandedMessage is null ? null : DesignForceRowCopy.TooManyLoadsToExpandShort;

    /// <summary>An envelope's consolidated aggregates carry a full range on every force column.</summary>
    public ImmutableHashSet<string> RangeSettingKeys => ImmutableHashSet<string>.Empty;

    public string Name => _source.Value.Name;

    /// <summary>The row's Name. Envelopes are never edited in place, so no parseable round-trip is owed.</summary>
    public override string ToString() => Name;

    // The envelope's limit state, surfaced so the list filter and share command can scope
    // to it — envelopes are always generated, so the band carries it on the identity.
    public LimitState LimitState => _source.Value.LimitState;

    /// <summary>The per-load factor pairs: sign-coded positive/negative strings per generated column.</summary>
    public ImmutableDictionary<Guid, LoadFactorPair> FactorPairs => _source.Value.FactorPairs;

    /// <summary>The enveloped sub-combinations, regardless of the merge setting.</summary>
    public IReadOnlyList<GeneratedSubCombination> SubCombinations => _source.Value.SubCombinations;

    /// <summary>Every load's entered factor pair, then the generated pairs — see
    /// <see cref="CombinationLoadEntry"/>.</summary>
    public IReadOnlyList<CombinationLoadEntry> LoadEntries => _source.Value.LoadEntries;

    /// <summary>The number of sub-combinations the generator produced.</summary>
    public int SubCombinationCount => _source.Value.SubCombinationCount;

    /// <summary>Join each sub-combination to its loads's decomposition and refresh.</summary>
    internal void RefreshSubRows()
    {
        // Measured at scale: re-listing every unchanged sub row is O(decomposition) object
        // OnNext traffic, repeated for every load of every method — and the fan-out costs more than
        // the diff below. Instead, recompute the max set, then list only the sub rows whose value or
        // mark changed; an add / remove / reorder changes the key set, so the rebuild falls out.
        var subs = _source.Value.SubCombinations;
        // The loop reads marks[i] for subs[i], so there must be one mark set per sub, in the same
        // order.
        var marks = SubCombinationExtremaProjection.RangeSettingMarks(subs);
        // Keyed by sub id so rows are reused across refreshes. ToDictionary throws if two current
        // sub rows share an id.
        var existing = SubRows.OfType<SubCombinationRowViewModel>().ToDictionary(r => r.Id);
        var rendered = ImmutableList.CreateBuilder<IDesignForceRow>();
        // Running position across the marked rows, the bucket, and any bucketed rows listed after
        // it.
        var order = 0;
        // With no valid range anywhere, relax the gate so the rows it returns are complete.
        var anyMax = marks.All(m => m.IsEmpty);
        for (var i = 0; i < subs.Count; i++)
        {
            // Example: with five subs marked only on the second and fourth, those two render at
            // orders 0 and 1, and the other three go to the bucket.
            if (!marks[i].IsEmpty || anyMax)
                rendered.Add(SubRow(existing, subs[i], order++, marks[i]));
        }
        // Every sub with no marked extreme is grouped into the bucket, which carries their count
        // and lists them after the marked ones when expanded.
        if (subs.Count > rendered.Count)
        {
            // Created once and kept, so its expanded state survives later refreshes.
            _otherSubs ??= new OtherSubCombinationsRowViewModel(this);
            // In the example, the bucket gets count 3 and order 2.
            _otherSubs.UpdateFrom(subs.Count - rendered.Count, order++);
            rendered.Add(_otherSubs);
            // When expanded, the unmarked subs follow the bucket in source order, taking orders 3
            // to 5 in the example.
            if (_otherSubs.IsExpanded)
                for (var i = 0; i < subs.Count; i++)
                    if (marks[i].IsEmpty)
                        rendered.Add(SubRow(existing, subs[i], order++, marks[i]));
        }
        var next = rendered.ToImmutable();
        // Rows are reused instances, so unchanged membership and order compare equal and SubRows
        // raises no change.
        if (!next.SequenceEqual(SubRows))
            SubRows = next;
    }

    private SubCombinationRowViewModel SubRow(Dictionary<Guid, SubCombinationRowViewModel> existing,
        GeneratedSubCombination sub, int order, ImmutableHashSet<string> marks)
    {
        // Unknown ids get a new row. Known ones are updated in place, keeping their instance.
        if (!existing.TryGetValue(sub.Id, out var row))
            return new SubCombinationRowViewModel(this, sub, order, marks);
        row.UpdateFrom(sub, order, marks);   // value/mark-driven, not identity-driven — see above
        return row;
    }

    private CombinationForceRange? Range => _source.Value.Range;
    /// <summary>
    /// With no calculation run, Range is null and every extreme reads 0. HasForceRange is what
    /// tells that apart from a real zero.
    /// </summary>
    public double N_max_kN => Range?.N_max_kN ?? 0;
    public double N_min_kN => Range?.N_min_kN ?? 0;
    public double Mx_max_kNm => Range?.Mx_max_kNm ?? 0;
    public double Mx_min_kNm => Range?.Mx_min_kNm ?? 0;
    public double My_max_kNm => Range?.My_max_kNm ?? 0;
    public double My_min_kNm => Range?.My_min_kNm ?? 0;
    public double Vx_max_kN => Range?.Vx_max_kN ?? 0;
    public double Vx_min_kN => Range?.Vx_min_kN ?? 0;
    public double Vy_max_kN => Range?.Vy_max_kN ?? 0;
    public double Vy_min_kN => Range?.Vy_min_kN ?? 0;
    public double T_max_kNm => Range?.T_max_kNm ?? 0;
    public double T_min_kNm => Range?.T_min_kNm ?? 0;
    /// <summary>
    /// An envelope carries only ranges, so the single-value forces are always 0 and
    /// HasSingleForceValues is false.
    /// </summary>
    public double N_kN => 0;
    public double Mx_kNm => 0;
    public double My_kNm => 0;
    public double Vx_kN => 0;
    public double Vy_kN => 0;
    public double T_kNm => 0;

    // The factor pair text for a load column, keyed by the column's id; blank for unknown columns.
    public string this[string key] =>
        Guid.TryParse(key, out var colId) && FactorPairs.TryGetValue(colId, out var pair) ? pair.ToDisplayString() : "";

    public EnvelopeCombinationRowViewModel(EnvelopeCombinationRow initial)
    {
        Id = initial.Id;
        _source = new RowSource<EnvelopeCombinationRow>(initial);

        // Skip(1) drops the first emission, so only later changes raise notifications. The getters
        // already read the current row.
        _source.Select(r => r.Name).DistinctUntilChanged().Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(Name)))
            .DisposeWith(_subscriptions);
        // Onto the carried identity — enveloped combinations change limit state.
        _source.Select(r => r.LimitState).DistinctUntilChanged().Skip(1)
            .Subscribe(_ => this.RaisePropertyChanged(nameof(LimitState)))
            .DisposeWith(_subscriptions);
        // A new factor-pair map changes both the property and every indexer cell.
        _source.Select(r => r.FactorPairs).DistinctUntilChanged().Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(FactorPairs));
                // "Item[]" is the binding name for the indexer, so every load column re-reads
                // this[key].
                this.RaisePropertyChanged("Item[]");
            })
            .DisposeWith(_subscriptions);

        // Expanding fills the rows.
        this.WhenAnyValue(x => x.IsExpanded)
            .Where(expanded => expanded)
            .Subscribe(_ => RefreshSubRows())
            .DisposeWith(_subscriptions);

        // The mode toggles which token list each sub row shows — existing rows, new cells.
        this.WhenAnyValue(x => x.IsMerged).Skip(1)
            .Subscribe(_ => { foreach (var s in SubRows.OfType<ISubCombinationDepthRow>()) s.RaiseDepthChanged(); })
            .DisposeWith(_subscriptions);

        // An expansion change re-derives the force range and the sub-rows together; the
        // sub-row refresh is skipped until any rows exist, so a fresh calculation stays cheap.
        _source.Select(r => r.Expansion).DistinctUntilChanged().Skip(1)
            .Subscribe(_ =>
            {
                this.RaisePropertyChanged(nameof(Expansion));
                this.RaisePropertyChanged(nameof(SubCombinations));
                this.RaisePropertyChanged(nameof(LoadEntries));
                this.RaisePropertyChanged(nameof(SubCombinationCount));
                this.RaisePropertyChanged(nameof(HasChildren));
                this.RaisePropertyChanged(nameof(HasForceRange));
                this.RaisePropertyChanged(nameof(NotExpandedMessage));
                this.RaisePropertyChanged(nameof(NotExpandedMessageShort));
                // Sub rows are rebuilt only once some exist, that is, after a first expand. A
                // never-expanded row stays empty and cheap.
                if (SubRows.Count > 0) RefreshSubRows();
                this.RaisePropertyChanged(nameof(N_max_kN));
                this.RaisePropertyChanged(nameof(N_min_kN));
                this.RaisePropertyChanged(nameof(Mx_max_kNm));
                this.RaisePropertyChanged(nameof(Mx_min_kNm));
                this.RaisePropertyChanged(nameof(My_max_kNm));
                this.RaisePropertyChanged(nameof(My_min_kNm));
                this.RaisePropertyChanged(nameof(Vx_max_kN));
                this.RaisePropertyChanged(nameof(Vx_min_kN));
                this.RaisePropertyChanged(nameof(Vy_max_kN));
                this.RaisePropertyChanged(nameof(Vy_min_kN));
                this.RaisePropertyChanged(nameof(T_max_kNm));
                this.RaisePropertyChanged(nameof(T_min_kNm));
            })
            .DisposeWith(_subscriptions);
    }

    /// <summary>
    /// Every getter reads the latest row. Notifications follow only changes to Name, LimitState,
    /// FactorPairs or Expansion.
    /// </summary>
    public void UpdateFrom(EnvelopeCombinationRow row) => _source.Emit(row);

    /// <summary>Snapshot the row's current state (e.g. a copy row).</summary>
    public EnvelopeCombinationRow ToRow() => _source.Value;

    public void Dispose()
    {
        _subscriptions.Dispose();
    }
}
