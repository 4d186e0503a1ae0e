using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json.Serialization;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.EN1168;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using UnitsNet;
using ReinforcementLayout = ZalroNo.Section.Core.State.ReinforcementLayout;

namespace ZalroNo.Section.Core.State;

public static class ApplicationStateExtensions
{
    /// <summary>
    /// The envelopes are recomputed from the state on every call; nothing here is cached.
    /// </summary>
    public static ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(this ApplicationState state) =>
        GetAllLoadCombinationsWithResults(state.LoadCombinations, state.BasicLoads, GetGeneratedEnvelopes(state));

    /// <summary>
    /// Each envelope row expands into its own combination states, which are appended after the
    /// user's combinations.
    /// </summary>
    public static ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(
        this LoadCombinationsState loadCombinations,
        BasicLoadsState basicLoads,
        ImmutableList<EnvelopeCombinationRow> generatedEnvelopes) =>
            GetAllLoadCombinationsWithResults(
                loadCombinations,
                basicLoads,
                ImmutableList.Create(generatedEnvelopes.SelectMany(e => e.ToLoadCombinationStates()).ToArray()));

    /// <summary>
    /// The user's combinations, with their results, come first and the generated cases follow in
    /// their given order.
    /// </summary>
    public static ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(
        this LoadCombinationsState loadCombinations,
        BasicLoadsState basicLoads,
        ImmutableList<LoadCombinationState> generatedCases) =>
            loadCombinations.GetItemsWithResults(basicLoads).AddRange(generatedCases);

    /// <summary>
    /// The combinations with results, with the generated envelopes computed from the given projection inputs.
    /// </summary>
    public static ImmutableList<LoadCombinationState> GetAllLoadCombinationsWithResults(
        this LoadCombinationsState loadCombinations,
        CombinationProjectionInputs combinationInputs) =>
            GetAllLoadCombinationsWithResults(
                loadCombinations,
                combinationInputs.BasicLoads,
                CombinationProjection.ComputeRows(combinationInputs));

    /// <summary>
    /// Computed fresh from the state on each call.
    /// </summary>
    public static ImmutableList<EnvelopeCombinationRow> GetGeneratedEnvelopes(this ApplicationState state) =>
        CombinationProjection.ComputeRows(CombinationProjectionInputs.From(state));

    /// <summary>
    /// Whether the states holds reinforcement, whatever its form.
    ///
    /// A slab is smeared reinforcement by nature, so the layers of its smeared layout are its
    /// reinforcement; a member is bars.
    /// </summary>
    public static bool HasReinforcement(this ApplicationState state) =>
        state.IsSlab
            ? state.SlabReinforcement.Layers.Count > 0
            : state.Reinforcement.Bars.Count > 0;

    /// <summary>
    /// Whether the tendon's strands are the supplier's to place - a pretensioned tendon, under a
    /// detailing that takes the supplier's positions.
    /// </summary>
    public static bool LeavesItsStrandsToTheSupplier(
        this ApplicationState state,
        StrandDetailing strandDetailing) =>
        state.Prestressing.IsPrestressed
        && state.Prestressing.System is TendonSystem.PreTensioned
        && strandDetailing switch
        {
            StrandDetailing.Checked => false,
            StrandDetailing.SuppliersPositions => true,
        };

    /// <summary>
    /// Whether the states holds something its covers can be taken to, in either form - reinforcement,
    /// or the strands of a pretensioned member.
    /// </summary>
    public static bool HasMeasurableCoverElement(this ApplicationState state) =>
        state.IsSlab
            ? state.SlabReinforcement.Layers.Count > 0
              || state.Prestressing.Layout is SmearedSlabStrands { Layers.IsEmpty: false }
            : state.Reinforcement.Bars.Count > 0
              || state.Prestressing.Layout is DiscreteStrands { Strands.IsEmpty: false };

    /// <summary>
    /// Whether the states holds something a no-tension demand can be taken to: reinforcement of
    /// either form, or strands.
    /// </summary>
    public static bool HasCapacityReinforcement(this ApplicationState state) =>
        state.HasReinforcement() || state.HasStrandOnlyReinforcement();

    /// <summary>
    /// Whether the state holds strands but no sectional reinforcement beyond the tendon - neither
    /// ordinary bars nor smeared slab layers.
    /// </summary>
    public static bool HasStrandOnlyReinforcement(this ApplicationState state) =>
        !state.HasReinforcement()
        && (state.IsSlab ? state.Prestressing.Layout is SmearedSlabStrands { Layers.IsEmpty: false }
                          : state.Prestressing.Layout is DiscreteStrands { Strands.IsEmpty: false });

    /// <summary>
    /// The number of core voids of the section: zero for a solid, one per void of a hollow core.
    /// </summary>
    public static int CoreCount(this ApplicationState state) =>
        CoreCount(state.Geometry);

    /// <summary>
    /// The number of core voids of the section: zero for a solid, one per void of a hollow core.
    /// </summary>
    public static int CoreCount(this GeometryState geometry) =>
        geometry is VoidedOutlineGeometryState voided ? voided.Voids.Count : 0;

    public static bool HasBiaxialUlsShear(this ApplicationState state)
    {
        // Only the combinations counted as section resistance cases take part here.
        var lcsForShear = SectionResistanceCases.Of(state.GetAllLoadCombinationsWithResults());

        // Any() is true when at least one combination carries a Vy demand. The combination that
        // carries Vx need not be the same one.
        var allVyAccepted = lcsForShear.Any(lc => ShearDemands.Carries(Force.FromKilonewtons(lc.Vy_kN)));
        var allVxAccepted = lcsForShear.Any(lc => ShearDemands.Carries(Force.FromKilonewtons(lc.Vx_kN)));

        return allVyAccepted && allVxAccepted;
    }

    /// <summary>
    /// Removes the basic loads with the given ids, leaving everything else of the state untouched.
    ///
    /// The combinations are deliberately <em>not</em> told: a combination naming a force the state
    /// no longer carries is left to declare itself incomplete.
    /// </summary>
    public static ApplicationState RemoveBasicLoads(
        this ApplicationState state,
        IReadOnlyCollection<Guid> removedLoadIds)
    {
        // With nothing to remove, the same instance comes back rather than an equal copy.
        if (removedLoadIds.Count == 0)
        {
            return state;
        }

        return state with
        {
            BasicLoads = state.BasicLoads with
            {
                Items = state.BasicLoads.Items.RemoveAll(bl => removedLoadIds.Contains(bl.Id))
            }
        };
    }

    /// <summary>
    /// Sets the design code and carries the combination intent across to the new code's equation set.
    /// </summary>
    public static ApplicationState WithDesignCode(this ApplicationState state, DesignCodeState designCode) =>
        state with
        {
            DesignCode = designCode,
            CombinationIntent = FollowTheAnnex(state.CombinationIntent, state.DesignCode, designCode).Intent
        };

    /// <summary>
    /// The equations no longer on offer if <paramref name="designCode"/> were applied now - what
    /// choosing it would drop from the designer's intent.
    /// </summary>
    public static ImmutableArray<CombinationEquationKey> EquationsDroppedBy(
        this ApplicationState state,
        DesignCodeState designCode) =>
        FollowTheAnnex(state.CombinationIntent, state.DesignCode, designCode).Dropped;

    /// <summary>
    /// The intent the new equation set calls for, and what it dropped to get there.
    ///
    /// An intent still equal to the old set's defaults has no choice of equations to preserve, so it
    /// takes the new set's defaults. Otherwise the equations the new set does not offer are dropped.
    /// </summary>
    private static (CombinationIntentState Intent, ImmutableArray<CombinationEquationKey> Dropped) FollowTheAnnex(
        CombinationIntentState intent,
        DesignCodeState before,
        DesignCodeState after)
    {
        // Both codes are mapped to their equation sets. Two codes sharing one set leave the intent
        // untouched.
        var previousSet = CombinationEquationSets.For(before);
        var newSet = CombinationEquationSets.For(after);
        if (previousSet == newSet)
        {
            return (intent, []);
        }

        // SetEquals ignores order, so an intent still holding exactly the old defaults counts as
        // unchosen, whatever order it holds them in.
        if (intent.SelectedEquationKeys.SetEquals(CombinationIntentState.DefaultEquationKeysFor(previousSet)))
        {
            // Taking the new defaults drops nothing the designer chose, so the dropped list stays
            // empty.
            return (intent.WithEquations(CombinationIntentState.DefaultEquationKeysFor(newSet)), []);
        }

        // Only equations the new set does not offer are removed. The remaining selections are kept
        // as they are.
        var dropped = intent.EquationsNotOfferedBy(newSet);
        return dropped.IsEmpty ? (intent, []) : (intent.WithoutEquations(dropped), dropped);
    }

    /// <summary>
    /// Regenerates every element Id in the graph, so that the result shares no Id with the input.
    ///
    /// Every Id-bearing reference is rewritten in the same pass, so the graph is
    /// never left holding a reference to an Id that no longer exists: TransferLoading.FromCombination carries both a
    /// LoadCombinationState remap AND a BasicLoadState remap.
    /// </summary>
    public static ApplicationState RegenerateIds(this ApplicationState state)
    {
        // Bar ids change in both layout forms. In a pattern, both the extras and the derived bars
        // get new ids.
        var reinforcementLayout = state.Reinforcement.Layout.Match<ReinforcementLayout>(
            explicitLayout => explicitLayout with
            {
                Bars = RegenerateBarIds(explicitLayout.Bars)
            },
            pattern => pattern with
            {
                Extras = RegenerateBarIds(pattern.Extras),
                DerivedBars = RegenerateBarIds(pattern.DerivedBars)
            });

        // The basic loads must be regenerated first, because the combinations' factors are rekeyed
        // through this map.
        var basicLoadIdMap = new Dictionary<Guid, Guid>();
        // ToImmutableList runs the lambda eagerly, so the map is complete before the combinations
        // below read it. If two loads share an id, the later one's new id wins.
        var regeneratedBasicLoads = state.BasicLoads.Items.Select(bl =>
        {
            var newId = Guid.NewGuid();
            basicLoadIdMap[bl.Id] = newId;
            return bl with { Id = newId };
        }).ToImmutableList();

        // This map is filled here and read only by the transfer loading remap further down.
        var loadCombinationIdMap = new Dictionary<Guid, Guid>();
        var regeneratedLoadCombinations = state.LoadCombinations.Items.Select(lc =>
        {
            var newId = Guid.NewGuid();
            loadCombinationIdMap[lc.Id] = newId;
            // A factor keyed to an id that is not among the basic loads keeps its old key
            // unchanged.
            var remappedFactors = lc.Factors.ToImmutableDictionary(
                kvp => basicLoadIdMap.TryGetValue(kvp.Key, out var newKey) ? newKey : kvp.Key,
                kvp => kvp.Value);
            return lc with { Id = newId, Factors = remappedFactors };
        }).ToImmutableList();

        // The transfer loading can only be remapped at this point, after both id maps are
        // complete.
        return state with
        {
            Reinforcement = state.Reinforcement with
            {
                Layout = reinforcementLayout
            },
            BasicLoads = state.BasicLoads with
            {
                Items = regeneratedBasicLoads
            },
            LoadCombinations = state.LoadCombinations with
            {
                Items = regeneratedLoadCombinations
            },
            Prestressing = state.Prestressing with
            {
                TransferLoading = state.Prestressing.TransferLoading is TransferLoading.FromCombination fromCombination
                    ? new TransferLoading.FromCombination(
                        fromCombination.Combination.Remap(basicLoadIdMap, loadCombinationIdMap))
                    : state.Prestressing.TransferLoading
            }
        };
    }

    internal static ImmutableList<ReinforcementBarState> RegenerateBarIds(ImmutableList<ReinforcementBarState> bars) =>
        bars.Select(b => b with { Id = Guid.NewGuid() }).ToImmutableList();
}

/// <summary>
/// The per-member analysis assumptions an <see cref="AssumptionsState"/> admits: the shear check's
/// strut cotangents, the hollow core web shear method, and the links, which are null where the edit
/// leaves them unchanged.
/// </summary>
public sealed record AssumptionsEdit(
    double CotTheta,
    double CotThetaF,
    HollowCoreWebShearMethod HollowCoreWebShearMethod,
    StirrupState Stirrups);

/// <inheritdoc cref="IEditableState"/>
///
/// The only place that writes any of the per-member analysis assumptions. A proposal whose strut
/// cotangents are not finite and at least one is refused rather than written.
public sealed class AssumptionsState : IEditableState, IDisposable
{
    /// <summary>
    /// The callback decides whether a valid proposal is accepted, and its result is what the
    /// dispatch returns.
    /// </summary>
    readonly System.Func<EditDescriptor, AssumptionsEdit, bool> _take;
    readonly BehaviorSubject<ApplicationState> _state;

    public AssumptionsState(
        ApplicationState shown,
        System.Func<EditDescriptor, AssumptionsEdit, bool> take)
    {
        _take = take;
        _state = new BehaviorSubject<ApplicationState>(shown);
    }

    public ApplicationState CurrentState => _state.Value;
    public string SettingScope => "Applies to this member, not to the other members of the project.";
    public IObservable<ApplicationState> State => _state.AsObservable();

    /// <summary>
    /// There is no deferred path, so a dispatch always applies at once.
    /// </summary>
    public bool Dispatch(
        EditDescriptor edit,
        System.Func<ApplicationState, ApplicationState> transform) =>
        DispatchImmediate(edit, transform);

    public bool DispatchImmediate(
        EditDescriptor edit,
        System.Func<ApplicationState, ApplicationState> transform)
    {
        // The transform runs against the state last shown, which may differ from the state last
        // accepted.
        var current = CurrentState;
        var proposed = transform(current);
        var cotTheta = proposed.DesignCheckSettings.CotTheta;
        var cotThetaF = proposed.DesignCheckSettings.CotThetaF;
        // A NaN, an infinity, or a value below one (for example 0.5) is refused before the
        // callback is reached.
        if (!IsStrutCotangent(cotTheta) || !IsStrutCotangent(cotThetaF))
        {
            return false;
        }

        // The shown state is not changed here; only Show changes it. Stirrups are passed as null
        // when the transform left them equal to the current ones.
        return _take(
            edit,
            new AssumptionsEdit(
                cotTheta,
                cotThetaF,
                proposed.DesignCheckSettings.HollowCoreWebShearMethod,
                Equals(proposed.Stirrups, current.Stirrups) ? null : proposed.Stirrups));
    }

    /// <summary>
    /// Shows a state without taking it as an edit.
    /// </summary>
    public void Show(ApplicationState shown) => _state.OnNext(shown);

    /// <summary>
    /// Finite and at least one.
    /// </summary>
    static bool IsStrutCotangent(double value) => double.IsFinite(value) && value >= 1;

    /// <summary>
    /// Once disposed, reading CurrentState throws ObjectDisposedException.
    /// </summary>
    public void Dispose() => _state.Dispose();
}
