/*
 * Holds every value one section check run reads and memoises the run's ULS design actions per load
 * case. The resistance-case list and the action lookups both go through one memo object per input,
 * created on first use. That memo keeps one action cache for each combination of section instance,
 * member type and minimum-eccentricity mode. Each cache serves indexed cases from a pooled array
 * slot and any other case from a reference-keyed dictionary. ForgetUlsActions hands the pooled
 * arrays back, so call it only after the run's last action lookup; a lookup made after it rents a
 * fresh array that then needs another release.
 */
using System.Buffers;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2;
using ZalroNo.Section.DesignCodes.Eurocode2.Prestress;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// Everything one (section × load-case scope) check run reads. The once-per-package memos ride a
/// <see cref="ConditionalWeakTable{TKey, TValue}"/> so they vanish with the instances that fill them.
/// </summary>
public sealed record SectionCheckInput : ICheckInput<IDesignCase>, IResistanceCaseCache<IDesignCase>
{
    /// <summary>
    /// The table keys on object identity, not record value equality, so a `with` copy of an input
    /// starts with an empty memo of its own. An entry is dropped together with the input it belongs
    /// to.
    /// </summary>
    private static readonly ConditionalWeakTable<SectionCheckInput, UlsActionsOnce> UlsActions = new();

    private sealed class UlsActionsOnce
    {
        private readonly Lock _gate = new();
        /// <summary>
        /// Entries are found by a linear scan under `_gate`, which stays cheap while a package
        /// touches only a few sections.
        /// </summary>
        private readonly List<(ConcreteSection Section, MemberType MemberType, MinimumEccentricityMode Mode, UlsActionCache Cache)> _bySection = [];
        /// <summary>
        /// Null until the first request; after that it keeps the list built from the first
        /// `loadCases` argument, whatever later calls pass in.
        /// </summary>
        private IReadOnlyList<IDesignCase>? _resistanceCases;

        // Unlocked read: published through the `volatile`, so nothing under the lock once it is set.
        public IReadOnlyList<IDesignCase> ResistanceCasesOf(IReadOnlyList<IDesignCase> loadCases)
        {
            IReadOnlyList<IDesignCase>? hit = Volatile.Read(in _resistanceCases);
            if (hit is not null)
            {
                return hit;
            }

            using Lock.Scope _ = _gate.EnterScope();
            // The `??=` re-checks under the lock, so threads that miss the unlocked read together
            // still build the list only once and all return the same instance.
            return _resistanceCases ??= SectionResistanceCases.Of<IDesignCase>(loadCases);
        }

        // Per section, not per package: `ConcreteSection` has no value equality to key on, so this
        // pairs by reference over the (small) set of sections one package's members carry.
        public UlsActionCache CacheFor(
            ConcreteSection section,
            MemberType memberType,
            MinimumEccentricityMode mode,
            IReadOnlyList<IDesignCase> loadCases)
        {
            using Lock.Scope _ = _gate.EnterScope();
            // A hit needs the very same section object; an equal but separate section object gets
            // a cache of its own.
            foreach ((ConcreteSection cachedSection, MemberType cachedMemberType, MinimumEccentricityMode cachedMode, UlsActionCache cache) in _bySection)
            {
                if (ReferenceEquals(cachedSection, section)
                    && cachedMemberType == memberType
                    && cachedMode == mode)
                {
                    return cache;
                }
            }

            // The package's own cases carry the bound their indexer guaranteed; a case outside it (an
            // odd testing seam) still resolves correctly — its `Of` lands in the cache's dictionary.
            int indexedLength = -1;
            // The array is sized to the highest `CaseIndex` plus one. For example, indices 0, 3
            // and 7 give 8 slots. With no indexed cases the value stays -1, becomes 0, and no
            // array is rented.
            for (int i = 0; i < loadCases.Count; i++)
            {
                if (loadCases[i] is IIndexedDesignCase indexed && indexed.CaseIndex > indexedLength)
                {
                    indexedLength = indexed.CaseIndex;
                }
            }
            indexedLength++;

            UlsActionCache created = new(section, memberType, mode, indexedLength);
            _bySection.Add((section, memberType, mode, created));
            return created;
        }

        // Every per-section action store this package filled is returned for reuse — see
        // `SectionCheckInput.ForgetUlsActions`.
        public void ReleaseUlsActions()
        {
            using Lock.Scope _ = _gate.EnterScope();
            foreach ((var _, var _, var _, UlsActionCache cache) in _bySection)
            {
                cache.Release();
            }

            _bySection.Clear();
        }
    }

    internal sealed class UlsActionCache
    {
        private readonly Lock _gate = new();
        private readonly ConcreteSection _section;
        private readonly MemberType _memberType;
        private readonly MinimumEccentricityMode _mode;
        /// <summary>
        /// A rented array can be longer than requested, so `_storeLength` marks the usable prefix
        /// and bounds every index check.
        /// </summary>
        private UlsDesignActions?[]? _store;
        private int _storeLength;
        private Dictionary<IDesignCase, UlsDesignActions>? _actions;

        internal UlsActionCache(ConcreteSection section, MemberType memberType, MinimumEccentricityMode mode, int indexedLength)
        {
            _section = section;
            _memberType = memberType;
            _mode = mode;
            if (indexedLength > 0)
            {
                _store = ArrayPool<UlsDesignActions>.Shared.Rent(indexedLength);
                // Pooled arrays can still hold references left by earlier renters. Clearing the
                // requested prefix makes a null slot mean "not yet computed".
                Array.Clear(_store, 0, indexedLength);
                _storeLength = indexedLength;
            }
        }

        // A case whose index is out of the bound simply does not match and falls to `_actions`,
        // once each — still O(1) for this package's cases.
        public UlsDesignActions Of(IDesignCase loadCase)
        {
            // The unsigned cast rejects negative and too-large indices in one comparison; an index
            // of -1 becomes a huge unsigned value and fails the test.
            if (loadCase is IIndexedDesignCase { CaseIndex: var index }
                && _store is { } store
                && (uint)index < (uint)_storeLength)
            {
                // The slot is filled on first use and reused by every later lookup of that index
                // on this cache.
                return store[index] ??= UlsDesignActions.For(loadCase, _section, _memberType, _mode);
            }

            using Lock.Scope _ = _gate.EnterScope();
            // Created only when a case misses the array, so a package whose cases are all indexed
            // never allocates it. The reference comparer keeps two distinct case objects apart
            // even if they compare equal.
            _actions ??= new(ReferenceEqualityComparer.Instance);
            if (!_actions.TryGetValue(loadCase, out UlsDesignActions? created))
            {
                _actions[loadCase] = created = UlsDesignActions.For(loadCase, _section, _memberType, _mode);
            }

            return created;
        }

        // Hands back the rented index-keyed storage.
        internal void Release()
        {
            if (_store is { } store)
            {
                // The used slots are cleared before the array goes back, so the pool does not keep
                // the computed actions reachable.
                Array.Clear(store, 0, _storeLength);
                ArrayPool<UlsDesignActions>.Shared.Return(store);
                // With the store gone, any later `Of` call skips the array path and works through
                // the dictionary.
                _store = null;
                _storeLength = 0;
            }

            // Dropping the dictionary means a later `Of` computes its actions again instead of
            // reusing them.
            _actions = null;
        }
    }

    public required Eurocode2DesignCode DesignCode { get; init; }
    public required IReadOnlyList<IDesignCase> LoadCases { get; init; }

    public required RankedCases Ranked { get; init; }

    public required ConcreteGrade ConcreteGrade { get; init; }

    public required SectionAxisLetters AxisLetters { get; init; }
    public required ConcreteSection Section { get; init; }
    public required ImmutableDictionary<Guid, StressAnalysisResult> Stress { get; init; }

    public required ImmutableDictionary<Guid, SlsCaseOutcome> CaseOutcomes { get; init; }

    public required SectionPrestress Prestress { get; init; }
    public required MissingInputReason? SectionRefusal { get; init; }

    public required BasisKind Kind { get; init; }

    public required PrestressInstant PrestressInstant { get; init; }

    public PrestressInstant.AtStage? Release { get; init; }

    /// <summary>
    /// Both readings are lazy, so the bond and characteristic bounds are built only when a check
    /// first reads them through the properties below.
    /// </summary>
    public required Lazy<BondBounds?> BondReadings { get; init; }
    public required Lazy<CharacteristicBounds?> CharacteristicReadings { get; init; }

    public BondBounds? Bond => BondReadings.Value;

    /// <summary>
    /// When bond bounds exist, ULS reads the upper bound's stress and section; otherwise it falls
    /// back to the run's own `Stress` and `Section`.
    /// </summary>
    public ImmutableDictionary<Guid, StressAnalysisResult> UlsStress
        => Bond?.Upper.Stress ?? Stress;

    public ConcreteSection UlsBondedSection
        => Bond?.Upper.Section ?? Section;

    public CharacteristicBounds? CharacteristicPrestress => CharacteristicReadings.Value;

    /// <summary>
    /// Only the `Characteristic` basis carries a reading; `Run` and `Bound` give null.
    /// </summary>
    public CharacteristicPrestressReading? AtCharacteristic
        => Kind is BasisKind.Characteristic { Reading: var reading } ? reading : null;

    /// <summary>
    /// The `!.Value` requires `SecantModulus` to give a value for this grade; a null would throw
    /// InvalidOperationException here.
    /// </summary>
    public Pressure Ecm => DesignCode.Version.SecantModulus(ConcreteGrade)!.Value;

    public required ProjectFacts Project { get; init; }

    public required StrandBond StrandBond { get; init; }

    public required Lazy<ImmutableDictionary<Guid, LoadingConditionSplit>?> LoadingSplits { get; init; }

    public required EarlierCrack EarlierCrack { get; init; }

    /// <summary>The frequent-combination forces paired with an accidental case, where the caller states them.</summary>
    internal Func<IDesignCase, IForceComponents?>? AccidentalPartner { get; init; }

    public IDifferentialShrinkageStress? CarriedCompositeStress { get; init; }

    public IDifferentialShrinkageStress? CarriedCompositeStressForLimits { get; init; }

    public Expr? CarriedToppingStrength { get; init; }

    public BendingSense? CarriedCompositeCrack { get; init; }

    internal Func<Length, ConcreteSection>? MemberSectionAt { get; init; }

    internal Func<IDesignCase, FlangePanelsReading>? MemberFlangeShearPanels { get; init; }

    internal Checks.MemberRows.LedgeReactions? MemberLedges { get; init; }

    internal Func<IDesignCase, Checks.MemberRows.LoadsNearASupport>? MemberLoadsNearASupport { get; init; }

    internal IReadOnlyDictionary<Guid, Pressure>? FullyBondedMemberTendonStresses { get; init; }

    internal Func<IDesignCase, Length, Torque?>? MemberMomentFromNearerEnd { get; init; }

    public required Lazy<ParabolicRectangularProfile?> DesignParabola { get; init; }

    public required Lazy<QuasiPermanentSection?> QuasiPermanent { get; init; }

    public required UltimateReach Reach { get; init; }

    IReadOnlyList<IDesignCase> ICheckInput<IDesignCase>.Cases => LoadCases;

    bool ICheckInput<IDesignCase>.IsCheckActivated(DesignCheckType type) => Project.Settings.IsCheckActivated(type);

    CheckOverrides ICheckInput<IDesignCase>.Overrides(OverridableCheck check) => Project.Settings.Overrides(check);

    /// <summary>A null section reads as uncoupled.</summary>
    bool ICheckInput<IDesignCase>.SectionHasCoupledBendingAxes => Section?.HasCoupledBendingAxes ?? false;

    /// <summary>Memoised for every ULS row this input serves.</summary>
    IReadOnlyList<IDesignCase> IResistanceCaseCache<IDesignCase>.ResistanceCases()
        => UlsActions.GetOrCreateValue(this).ResistanceCasesOf(LoadCases);

    /// <summary>
    /// Member type and eccentricity mode are read from `Project` on every call, so they take part
    /// in choosing the cache along with the section instance.
    /// </summary>
    internal UlsActionCache UlsActionsFor(ConcreteSection section)
        => UlsActions.GetOrCreateValue(this).CacheFor(
            section, Project.MemberType, Project.MinimumEccentricity, LoadCases);

    /// <summary>
    /// One run's ULS actions for one case on <paramref name="section"/>.
    /// </summary>
    internal UlsDesignActions UlsActionsOf(IDesignCase loadCase, ConcreteSection section) => UlsActionsFor(section).Of(loadCase);

    /// <summary>
    /// Returns every rented per-section action store this input filled. Idempotent.
    /// </summary>
    internal void ForgetUlsActions()
    {
        // `TryGetValue` creates no entry, so calling this before any ULS lookup does nothing. A
        // second call finds the section list already emptied.
        if (UlsActions.TryGetValue(this, out UlsActionsOnce? store))
        {
            store.ReleaseUlsActions();
        }
    }

    /// <summary>
    /// The private constructor limits derived kinds to the three nested records, so a pattern match
    /// over them covers every basis.
    /// </summary>
    public abstract record BasisKind
    {
        private BasisKind()
        {
        }

        public sealed record Run : BasisKind;

        public sealed record Bound : BasisKind;

        public sealed record Characteristic(CharacteristicPrestressReading Reading) : BasisKind;
    }

    /// <summary>
    /// As with `BasisKind`, the private constructor leaves `EveryCase` and `Bounded` as the only
    /// reaches.
    /// </summary>
    public abstract record UltimateReach
    {
        private UltimateReach()
        {
        }

        public sealed record EveryCase : UltimateReach;

        public sealed record Bounded : UltimateReach;
    }
}
