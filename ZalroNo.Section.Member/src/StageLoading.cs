/*
 * Computes a structural member's forces at a grid of section positions for one construction stage.
 * It also carries the factored combinations and the sustained and surplus sagging moments to later
 * assessment. Forming.Of solves each load acting in the stage once on the stage's supports, both
 * as a spread-scaled determinate beam and as restrained torsion, and turns every combination and
 * sustained set into factors indexed by load position. Along or SustainedAndSurplusesAt then
 * evaluates those solutions at section positions into a StageLoading. Merge splices a loading with
 * extra single-section loadings onto a finer grid, and the instance methods read factored moments,
 * torques, ledge reactions and derivation steps at one grid index.
 */
namespace ZalroNo.Section.Member;

using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DesignCodes.StageSteps;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;
using UnitsNet;
using Torque = UnitsNet.Torque;
using TorqueUnit = UnitsNet.Units.TorqueUnit;

/// <summary>
/// One stage's loading along a grid of sections: one <see cref="LoadDiagram"/> per load acting there and one
/// <see cref="CombinationDiagram"/> per combination of that stage. Moments combine linearly, so a combination's
/// diagram is the factored sum of the loads' (<see cref="MemberCombination.Factors"/>).
/// </summary>
internal sealed record StageLoading
{
	/// <summary>
	/// Supports is required, so every construction must also set it in an object initializer.
	/// Torsion is private, so only code inside this record, such as Merge and Forming.Evaluate, can
	/// replace the empty torsion set here.
	/// </summary>
	public StageLoading(ImmutableArray<LoadDiagram> Loads, ImmutableArray<CombinationDiagram> Combinations,
		ImmutableArray<SectionForces> Sustained, ImmutableArray<SustainedMoment> SustainedMoments,
		ImmutableArray<SurplusLoading> Surpluses, ImmutableArray<double> Sections_m, double Length_m,
		ImmutableDictionary<Guid, DeterminateBeam> Bending, ImmutableHashSet<Guid> CompositeLoads,
		ImmutableArray<double> SustainedCompositeMoments_kNm)
	{
		this.Loads = Loads;
		this.Combinations = Combinations;
		this.Sustained = Sustained;
		this.SustainedMoments = SustainedMoments;
		this.Surpluses = Surpluses;
		this.Sections_m = Sections_m;
		this.Length_m = Length_m;
		this.Bending = Bending;
		this.CompositeLoads = CompositeLoads;
		this.SustainedCompositeMoments_kNm = SustainedCompositeMoments_kNm;
		// While Torsion is empty, LedgeReactionsAt returns LedgeLoads.None and TorqueDerivation
		// returns null.
		Torsion = ImmutableDictionary<Guid, RestrainedTorsion>.Empty;
	}

	public ImmutableArray<LoadDiagram> Loads { get; init; }
	public ImmutableArray<CombinationDiagram> Combinations { get; init; }
	public ImmutableArray<SectionForces> Sustained { get; init; }
	public ImmutableArray<SustainedMoment> SustainedMoments { get; init; }

	/// <summary>
	/// One diagram per characteristic or frequent combination with no inferior factor: its sagging moment less
	/// the sustained one, at each section of <see cref="Sections_m"/>.
	/// </summary>
	public ImmutableArray<SurplusLoading> Surpluses { get; init; }
	public ImmutableArray<double> Sections_m { get; init; }
	public double Length_m { get; init; }

	/// <summary>
	/// The determinate beam over the stage's supports, one per load.
	/// </summary>
	public ImmutableDictionary<Guid, DeterminateBeam> Bending { get; init; }

	/// <summary>
	/// The loads of this stage that arrive from the downrand stage on, where the member's topping is cast;
	/// empty otherwise.
	/// </summary>
	public ImmutableHashSet<Guid> CompositeLoads { get; init; }

	/// <summary>
	/// The sustained sagging moment of the <see cref="CompositeLoads"/> at each section.
	/// </summary>
	public ImmutableArray<double> SustainedCompositeMoments_kNm { get; init; }

	/// <summary>
	/// Keyed by load id. Forming.Evaluate fills it with every formed load's torsion, but only when
	/// some load has a ledge reaction; Merge copies it from the placed loading.
	/// </summary>
	private ImmutableDictionary<Guid, RestrainedTorsion> Torsion { get; init; }

	/// <summary>
	/// Not a constructor parameter, so Deconstruct does not return it.
	/// </summary>
	public required StageSupports Supports { get; init; }

	/// <summary>
	/// This loading on <paramref name="mergedSections_m"/>: a section <paramref name="placed"/> holds keeps its
	/// values, every other section takes them from the single-section loading <paramref name="added"/> holds
	/// for it.
	/// </summary>
	public static StageLoading Merge(StageLoading placed, ImmutableArray<double> mergedSections_m,
		IReadOnlyDictionary<double, StageLoading> added)
	{
		// placedIndex matches positions by exact double equality, so a merged position finds its
		// placed section only if the values are identical. A position repeated in placed keeps its
		// last index.
		var count = mergedSections_m.Length;
		var placedIndex = new Dictionary<double, int>(placed.Sections_m.Length);
		for (var i = 0; i < placed.Sections_m.Length; i++) placedIndex[placed.Sections_m[i]] = i;

		// placedAt holds the placed index for each merged section, or -1 where the values come
		// from added. Every such position must be a key of added, or the indexer throws
		// KeyNotFoundException. Example: placed at [0, 2, 4] merged onto [0, 1, 2, 4] gives
		// placedAt [0, -1, 1, 2], and section 1 reads added[1.0].
		var placedAt = new int[count];
		var addedAt = new StageLoading[count];
		for (var section = 0; section < count; section++)
		{
			var x_m = mergedSections_m[section];
			if (placedIndex.TryGetValue(x_m, out var index))
			{
				placedAt[section] = index;
			}
			else
			{
				placedAt[section] = -1;
				addedAt[section] = added[x_m];
			}
		}

		// Loads, combinations and surpluses are matched to each added loading by index, not by id.
		// Each added loading must therefore list them in the same order as placed and hold its
		// single section at index 0.
		var loads = new LoadDiagram[placed.Loads.Length];
		for (var load = 0; load < loads.Length; load++)
		{
			var diagram = placed.Loads[load];
			var forces = new SectionForces[count];
			for (var section = 0; section < count; section++)
				forces[section] = placedAt[section] >= 0
					? diagram.Forces[placedAt[section]]
					: addedAt[section].Loads[load].Forces[0];
			// The with expression keeps the diagram's other members and swaps only Forces.
			// AsImmutableArray wraps the local array without copying, which is sound because
			// nothing writes to that array afterwards.
			loads[load] = diagram with { Forces = ImmutableCollectionsMarshal.AsImmutableArray(forces) };
		}

		var combinations = new CombinationDiagram[placed.Combinations.Length];
		for (var combination = 0; combination < combinations.Length; combination++)
		{
			var diagram = placed.Combinations[combination];
			var forces = new SectionForces[count];
			for (var section = 0; section < count; section++)
				forces[section] = placedAt[section] >= 0
					? diagram.Forces[placedAt[section]]
					: addedAt[section].Combinations[combination].Forces[0];
			combinations[combination] = diagram with { Forces = ImmutableCollectionsMarshal.AsImmutableArray(forces) };
		}

		// Sustained forces, the sustained moment breakdowns and the composite sustained moments
		// are spliced in one pass using the same placedAt choice.
		var sustained = new SectionForces[count];
		var compositeMoments = new double[count];
		var sustainedMoments = new SustainedMoment[count];
		for (var section = 0; section < count; section++)
		{
			if (placedAt[section] >= 0)
			{
				compositeMoments[section] = placed.SustainedCompositeMoments_kNm[placedAt[section]];
				sustained[section] = placed.Sustained[placedAt[section]];
				sustainedMoments[section] = placed.SustainedMoments[placedAt[section]];
			}
			else
			{
				compositeMoments[section] = addedAt[section].SustainedCompositeMoments_kNm[0];
				sustained[section] = addedAt[section].Sustained[0];
				sustainedMoments[section] = addedAt[section].SustainedMoments[0];
			}
		}

		// Surpluses are matched by index like the diagrams, so the added loadings need the same
		// surplus list in the same order.
		var surpluses = new SurplusLoading[placed.Surpluses.Length];
		for (var i = 0; i < surpluses.Length; i++)
		{
			var surplus = placed.Surpluses[i];
			var values = new double[count];
			for (var section = 0; section < count; section++)
				values[section] = placedAt[section] < 0
					? addedAt[section].Surpluses[i].Surplus_kNm[0]
					: surplus.Surplus_kNm[placedAt[section]];
			surpluses[i] = surplus with { Surplus_kNm = ImmutableCollectionsMarshal.AsImmutableArray(values) };
		}

		// Length, beams, the composite load set, torsion and supports are not per section, so the
		// merged loading takes them from placed unchanged.
		return new(
			ImmutableCollectionsMarshal.AsImmutableArray(loads),
			ImmutableCollectionsMarshal.AsImmutableArray(combinations),
			ImmutableCollectionsMarshal.AsImmutableArray(sustained),
			ImmutableCollectionsMarshal.AsImmutableArray(sustainedMoments),
			ImmutableCollectionsMarshal.AsImmutableArray(surpluses),
			mergedSections_m,
			placed.Length_m,
			placed.Bending,
			placed.CompositeLoads,
			ImmutableCollectionsMarshal.AsImmutableArray(compositeMoments))
		{
			Torsion = placed.Torsion,
			Supports = placed.Supports,
		};
	}

	/// <summary>
	/// The window is built from the section's position rather than its grid index, together with
	/// the combination's factors, every load's beam, the member length and the supports.
	/// </summary>
	internal MomentWindow WindowFor(MemberCombination combination, int section) =>
		new DiagramMomentWindow(combination.Factors, Bending, Sections_m[section], Length_m, Supports);

	/// <summary>
	/// The combination's factored forces of the <see cref="CompositeLoads"/> at a section.
	/// </summary>
	internal SectionForces CompositeFor(MemberCombination combination, int section) =>
		SumOf(CompositeLoads.Contains, combination, section);

	/// <summary>
	/// The forces the combination's one <paramref name="loadId"/> load gives at a section, by its factor.
	/// </summary>
	internal SectionForces ForcesOf(Guid loadId, MemberCombination combination, int section) =>
		SumOf(id => id == loadId, combination, section);

	/// <summary>
	/// Adds each counted load's forces at the section once for every factor of the combination that
	/// names that load, walking Loads in order. Loads the combination does not name add nothing,
	/// and with no match the result stays SectionForces.None. Example: a composite load with factor
	/// 1.5 and a 10 kN·m moment adds 15 kN·m.
	/// </summary>
	private SectionForces SumOf(Func<Guid, bool> counts, MemberCombination combination, int section)
	{
		var sum = SectionForces.None;
		foreach (var load in Loads)
		{
			if (!counts(load.LoadId)) continue;
			foreach (var factor in combination.Factors)
				if (factor.LoadId == load.LoadId) sum = sum.Plus(load.Forces[section], factor.Factor);
		}

		return sum;
	}

	/// <summary>
	/// What a combination's bending assessment reads at a grid section, one action per combination.
	/// </summary>
	public ImmutableArray<DesignAction> ActionsAt(int section)
	{
		var combinations = Combinations.Length;
		// A loading built without combinations, such as one from SustainedAndSurplusesAt, yields
		// no actions.
		if (combinations is 0) return [];

		var actions = new DesignAction[combinations];
		for (var combination = 0; combination < combinations; combination++)
		{
			var diagram = Combinations[combination];
			// Each action receives the combination, its forces at this section, this loading and
			// the grid index.
			actions[combination] = new(diagram.Combination, diagram.Forces[section], this, section);
		}

		return actions.ToImmutableArray();
	}

	/// <summary>
	/// The factored ledge reactions of the combination's restrained loads at a section.
	/// </summary>
	internal LedgeLoads LedgeReactionsAt(MemberCombination combination, int section)
	{
		// Zero factors and loads without a torsion entry are skipped, so an empty Torsion gives
		// LedgeLoads.None. Each remaining load's ledge reactions at the section's position are
		// added times its factor.
		var x_m = Sections_m[section];
		return combination.Factors
			.Where(factor => factor.Factor != 0 && Torsion.ContainsKey(factor.LoadId))
			.Aggregate(LedgeLoads.None,
				(sum, factor) => sum.Plus(Torsion[factor.LoadId].LedgeReactionsAt(x_m), factor.Factor));
	}

	/// <summary>
	/// The combination's moment at a section as sub-derivations: each load's factor times its moment, labeled
	/// with the load's name, in factor order. Null where every factor is zero.
	/// </summary>
	internal StepExpr? MomentDerivation(MemberCombination combination, int section, Func<Guid, string> nameOf,
		string combinationName, string annotation)
	{
		// Subscripts come from each factor's position in the full factor list, counted before zero
		// factors are dropped: factors [1.35, 0, 1.5] give 1.35·M_1 and 1.5·M_3. A term's moment
		// sums every load diagram with that id at the section, and is zero if none has it.
		var terms = combination.Factors
			.Select((factor, index) => (factor, index))
			.Where(term => term.factor.Factor != 0)
			.Select(term => new Const(term.factor.Factor) * (Expr.Var(
				SymbolDef.Natural("M").Indexed(term.index + 1),
				Torque.FromKilonewtonMeters(Loads.Where(load => load.LoadId == term.factor.LoadId)
					.Sum(load => load.Forces[section].M_kNm)),
				TorqueUnit.KilonewtonMeter) with
			{
				Label = nameOf(term.factor.LoadId),
			}))
			.ToArray();
		// Returns null when there are no factors or every factor is zero.
		if (terms.Length == 0) return null;

		// The terms are added left to right in factor order to form the M_Ed step.
		return Expr.Step("M_Ed", terms.Aggregate((accumulated, term) => accumulated + term),
			$"Design bending moment, {combinationName}", UnitConversion.KilonewtonMeters) with
		{
			Annotation = annotation,
		};
	}

	/// <summary>
	/// The combination's torque at a section, <paramref name="rightOfCut"/> or left of it: the sum of each
	/// restrained load's torsion terms (<see cref="RestrainedTorsion.TermsAt"/>) by its factor.
	/// Null where no factored load has a ledge reaction.
	/// </summary>
	internal StepExpr? TorqueDerivation(MemberCombination combination, int section, bool rightOfCut)
	{
		// The check looks Torsion up by each nonzero factor's load id. Once Torsion is not empty,
		// it must therefore hold every load the combination names with a nonzero factor; zero
		// factors short-circuit before the lookup.
		if (Torsion.IsEmpty
			|| combination.Factors.All(factor => factor.Factor is 0
											   || !Torsion[factor.LoadId].HasLedgeReaction))
			return null;

		// Each nonzero factor contributes the terms its torsion gives at the section position on
		// the chosen side of the cut. The terms are scaled by the factor and numbered by the
		// factor's 1-based position in the list.
		var terms = combination.Factors
			.SelectMany((factor, index) => factor.Factor is 0
				? Enumerable.Empty<Expr>()
				: Torsion[factor.LoadId].TermsAt(Sections_m[section], rightOfCut, factor.Factor,
					index + 1));
		// Seeding with a zero constant lets Aggregate run on an empty sequence. The step then
		// takes the absolute value of the total, so the sign of the summed torque is dropped.
		var total = terms.Aggregate((Expr)new Const(0), (accumulated, term) => accumulated + term);
		return Expr.Step("T_Ed", Expr.Abs(total),
				"Design torsional moment",
				UnitConversion.NewtonMm_to_kNm) with
			{
				Annotation = "Both supports restrain twist in this stage. The prismatic beam has constant torsional stiffness.",
			};
	}

	/// <summary>
	/// Only characteristic and frequent serviceability equations map to a surplus kind. Forming.Of
	/// builds surplus diagrams only for combinations where this returns non-null.
	/// </summary>
	private static SurplusCombination? SurplusOf(ZalroNo.Section.DesignCodes.Combinations.CombinationEquationKey equation) =>
		equation.LimitState() switch
		{
			LimitState.SLS_Characteristic => new SurplusCombination.Characteristic(),
			LimitState.SLS_Frequent => new SurplusCombination.Frequent(),
			_ => null,
		};

	/// <summary>
	/// Moment and both shears come from the given beam, and both torques from the torsion solution.
	/// Left and right values are kept apart so that a jump at a point load or support at that
	/// position is not lost.
	/// </summary>
	private static SectionForces[] ForcesAlongArray(DeterminateBeam bending, RestrainedTorsion torsion,
		ImmutableArray<double> sections_m)
	{
		var forces = new SectionForces[sections_m.Length];
		for (var section = 0; section < sections_m.Length; section++)
		{
			var x_m = sections_m[section];
			forces[section] = new(bending.SaggingMomentAt_kNm(x_m), bending.ShearJustLeftOf_kN(x_m),
				bending.ShearJustRightOf_kN(x_m), torsion.TorqueJustLeftOf_kNm(x_m),
				torsion.TorqueJustRightOf_kNm(x_m));
		}

		return forces;
	}

	/// <summary>
	/// Returns the ten constructor values in constructor order; Supports and Torsion are not
	/// included.
	/// </summary>
	public void Deconstruct(out ImmutableArray<LoadDiagram> Loads, out ImmutableArray<CombinationDiagram> Combinations,
		out ImmutableArray<SectionForces> Sustained, out ImmutableArray<SustainedMoment> SustainedMoments,
		out ImmutableArray<SurplusLoading> Surpluses, out ImmutableArray<double> Sections_m, out double Length_m,
		out ImmutableDictionary<Guid, DeterminateBeam> Bending, out ImmutableHashSet<Guid> CompositeLoads,
		out ImmutableArray<double> SustainedCompositeMoments_kNm)
	{
		Loads = this.Loads;
		Combinations = this.Combinations;
		Sustained = this.Sustained;
		SustainedMoments = this.SustainedMoments;
		Surpluses = this.Surpluses;
		Sections_m = this.Sections_m;
		Length_m = this.Length_m;
		Bending = this.Bending;
		CompositeLoads = this.CompositeLoads;
		SustainedCompositeMoments_kNm = this.SustainedCompositeMoments_kNm;
	}

	/// <summary>
	/// A factor on the load at an index of the stage's formed loads.
	/// </summary>
	internal readonly record struct IndexedFactor(int LoadIndex, double Factor);

	/// <summary>
	/// A stage's loads solved once over the stage's supports and its combinations reduced to indexed factors;
	/// <see cref="Along"/> evaluates them along any grid of sections.
	/// </summary>
	internal sealed class Forming
	{
		/// <summary>
		/// One solved load per acting entry, in acting order; every IndexedFactor.LoadIndex points
		/// into this array.
		/// </summary>
		private readonly ImmutableArray<FormedLoad> _perLoad;
		private readonly ImmutableArray<MemberCombination> _combinations;
		/// <summary>
		/// Parallel to _combinations, as are _combinationReactions and _combinationLoads_kN.
		/// </summary>
		private readonly IndexedFactor[][] _combinationFactors;
		private readonly ImmutableArray<SupportReactions> _combinationReactions;
		private readonly ImmutableArray<double> _combinationLoads_kN;
		private readonly IndexedFactor[] _sustained;
		/// <summary>
		/// _selfWeight, _earlier and _applied split _sustained into self-weight, other loads that
		/// began in an earlier stage, and other loads that begin in this stage.
		/// </summary>
		private readonly IndexedFactor[] _selfWeight;
		private readonly IndexedFactor[] _earlier;
		private readonly IndexedFactor[] _applied;
		/// <summary>
		/// Only combinations with a characteristic or frequent equation and no inferior factor,
		/// each paired with its surplus kind and indexed factors.
		/// </summary>
		private readonly (MemberCombination Combination, SurplusCombination Equation, IndexedFactor[] Factors)[] _surpluses;
		private readonly ImmutableDictionary<Guid, DeterminateBeam> _bending;
		private readonly double _length_m;
		private readonly ImmutableHashSet<Guid> _compositeLoads;
		private readonly StageSupports _supports;

		private Forming(ImmutableArray<FormedLoad> perLoad, ImmutableArray<MemberCombination> combinations,
			IndexedFactor[][] combinationFactors, ImmutableArray<SupportReactions> combinationReactions,
			ImmutableArray<double> combinationLoads_kN, IndexedFactor[] sustained, IndexedFactor[] selfWeight,
			IndexedFactor[] earlier, IndexedFactor[] applied,
			(MemberCombination, SurplusCombination, IndexedFactor[])[] surpluses,
			ImmutableDictionary<Guid, DeterminateBeam> bending, double length_m,
			ImmutableHashSet<Guid> compositeLoads, StageSupports supports)
		{
			_perLoad = perLoad;
			_combinations = combinations;
			_combinationFactors = combinationFactors;
			_combinationReactions = combinationReactions;
			_combinationLoads_kN = combinationLoads_kN;
			_sustained = sustained;
			_selfWeight = selfWeight;
			_earlier = earlier;
			_applied = applied;
			_surpluses = surpluses;
			_bending = bending;
			_length_m = length_m;
			_compositeLoads = compositeLoads;
			_supports = supports;
		}

		/// <summary>
		/// The steps must run in order: select the present loads, split the eligible ledge loads,
		/// solve each acting entry, then index the combinations. Indexing resolves ids through
		/// indexOf, which the solving loop fills.
		/// </summary>
		public static Forming Of(MemberDefinition definition, ImmutableArray<ActingLoad> loads, double slabWidth_m,
			Stage stage)
		{
			var supports = definition.StageChain[stage].Supports.Statics;

			// A load is present when its window covers the stage.
			var present = loads.Where(load => load.Window.Covers(stage)).ToList();

			// A load with a per-ledge split is also taken one ledge at a time when it is variable,
			// or when it starts in this stage and the stage is not held against rotation.
			var eitherLedgeAlone = present
				.Where(load => load.OnEachLedge.HasValue
							   && (load.Action.IsVariable()
								   || (load.Window.Start == stage && !definition.StageChain[stage].HeldAgainstRotation)))
				.ToDictionary(load => load.Id, load => load.Action);

			// Every present load as a whole, then each load that may act on one ledge alone once per ledge.
			var acting = new List<(ActingLoad Load, SlabLoad Slab)>();
			// Whole loads come first, so their acting indices equal their positions in present.
			// Ledge halves follow; each keeps its window and action through with and gets a
			// derived id per side.
			acting.AddRange(present.Select(load => (load, load.In(stage))));
			acting.AddRange(present.Where(load => eitherLedgeAlone.ContainsKey(load.Id))
				.SelectMany(load => new[]
				{
					(load with { Id = LedgeAlone.HalfOf(load.Id, LedgeSide.Left) }, load.OnEachLedge.Value.Item1),
					(load with { Id = LedgeAlone.HalfOf(load.Id, LedgeSide.Right) }, load.OnEachLedge.Value.Item2),
				}));

			var bending = ImmutableDictionary.CreateBuilder<Guid, DeterminateBeam>();
			var perLoad = new FormedLoad[acting.Count];
			var indexOf = new Dictionary<Guid, int>(acting.Count);
			var startOf = new Dictionary<Guid, Stage>(acting.Count);
			for (var index = 0; index < acting.Count; index++)
			{
				var (load, slab) = acting[index];
				var spread = slab.Spreading.On(supports, slabWidth_m);
				// Bending uses the pieces scaled by the spread factor, while torsion, support
				// reactions and the total load use the unscaled pieces. With a factor of 0.5, a 20
				// kN piece bends the beam as 10 kN but still counts as 20 kN in Load_kN.
				var spreadBeam = DeterminateBeam.Solve(supports,
					[.. slab.Pieces.Select(piece => piece.Load.Scaled(spread.Factor))]);
				bending[load.Id] = spreadBeam;

				var torsion = RestrainedTorsion.Solve(supports, slab.Pieces);

				var reactions = DeterminateBeam.Solve(supports, [.. slab.Pieces.Select(piece => piece.Load)]);
				perLoad[index] = new(load.Id, spread, spreadBeam, torsion,
					new(reactions.LeftReaction_kN, reactions.RightReaction_kN),
					slab.Pieces.Sum(piece => piece.Load.Resultant_kN));
				// Set by indexer, so a repeated id would keep only its last entry.
				indexOf[load.Id] = index;
				startOf[load.Id] = load.Window.Start;
			}

			var formedLoads = ImmutableCollectionsMarshal.AsImmutableArray(perLoad);
			// Form gives the stage's combinations and sustained factors, and WithOneLedgeAlone
			// adds the variants for loads in eitherLedgeAlone.
			var (formed, sustained) = StageCombinations.Form(definition, present, stage);
			var surveyed = StageCombinations.WithOneLedgeAlone(formed, eitherLedgeAlone);
			var combinationFactors = new IndexedFactor[surveyed.Length][];
			var combinationReactions = new SupportReactions[surveyed.Length];
			var combinationLoads_kN = new double[surveyed.Length];
			var surplusCombinations = new List<(MemberCombination, SurplusCombination, IndexedFactor[])>();
			for (var i = 0; i < surveyed.Length; i++)
			{
				var combination = surveyed[i];
				// A factor naming a load that is not among the acting entries makes the indexOf
				// lookup throw KeyNotFoundException.
				var indexed = Indexed(combination.Factors);
				combinationFactors[i] = indexed;
				var reactions = SupportReactions.None;
				var load_kN = 0.0;
				for (var j = 0; j < indexed.Length; j++)
				{
					// Reactions and total load are factored sums of the unscaled per-load values.
					// Factors 1.35 and 1.5 on loads of 10 kN and 4 kN give 19.5 kN.
					reactions = reactions.Plus(formedLoads[indexed[j].LoadIndex].Reactions, indexed[j].Factor);
					load_kN += indexed[j].Factor * formedLoads[indexed[j].LoadIndex].Load_kN;
				}

				combinationReactions[i] = reactions;
				combinationLoads_kN[i] = load_kN;

				var equation = SurplusOf(combination.Equation);
				if (equation is not null && combination.Factors.All(factor => !factor.IsInferior))
					surplusCombinations.Add((combination, equation, indexed));
			}

			var topping = definition.Topping;
			// Earlier and applied are split by the load's window start, strictly before or equal
			// to this stage. Composite loads are the acting entries, ledge halves included, whose
			// window starts at or after the cast topping's composite stage. They exist only when
			// the topping is cast and this stage has reached that stage; otherwise the set is
			// empty.
			return new(
				formedLoads, surveyed, combinationFactors,
				ImmutableCollectionsMarshal.AsImmutableArray(combinationReactions),
				ImmutableCollectionsMarshal.AsImmutableArray(combinationLoads_kN),
				Indexed(sustained),
				Indexed([.. sustained.Where(factor =>
					factor.LoadId == MemberDefinition.SelfWeightId)]),
				Indexed([.. sustained.Where(factor =>
					factor.LoadId != MemberDefinition.SelfWeightId && startOf[factor.LoadId] < stage)]),
				Indexed([.. sustained.Where(factor =>
					factor.LoadId != MemberDefinition.SelfWeightId && startOf[factor.LoadId] == stage)]),
				surplusCombinations.ToArray(), bending.ToImmutable(), definition.Length_m,
				topping is MemberTopping.Cast && stage >= MemberTopping.Cast.CompositeStage
					? [.. acting.Where(load => load.Load.Window.Start >= MemberTopping.Cast.CompositeStage).Select(load => load.Load.Id)]
					: [],
				definition.StageChain[stage].Supports);

			// Called only after the loop, when indexOf holds every acting id.
			IndexedFactor[] Indexed(ImmutableArray<AppliedFactor> factors)
			{
				var indexed = new IndexedFactor[factors.Length];
				for (var i = 0; i < factors.Length; i++)
					indexed[i] = new(indexOf[factors[i].LoadId], factors[i].Factor);
				return indexed;
			}
		}

		/// <summary>
		/// Builds the full loading over the grid, combinations included.
		/// </summary>
		public StageLoading Along(ImmutableArray<double> sections_m) => Evaluate(sections_m, true);

		/// <summary>
		/// The loads, sustained references and surplus diagrams at one section, without the combinations.
		/// </summary>
		public StageLoading SustainedAndSurplusesAt(double x_m) =>
			Evaluate(ImmutableArray.Create(x_m), false);

		/// <summary>
		/// Each formed load's forces are evaluated once per section. Every combination, sustained
		/// value and surplus is then a factored sum over those arrays.
		/// </summary>
		private StageLoading Evaluate(ImmutableArray<double> sections_m, bool includeCombinations)
		{
			var sectionCount = sections_m.Length;

			var loads = new LoadDiagram[_perLoad.Length];
			var perLoadForces = new SectionForces[_perLoad.Length][];
			for (var index = 0; index < _perLoad.Length; index++)
			{
				var load = _perLoad[index];
				var forces = ForcesAlongArray(load.Bending, load.Torsion, sections_m);
				perLoadForces[index] = forces;
				// The diagram gets a copy of the forces, while perLoadForces keeps the array for
				// the sums below.
				loads[index] = new(load.LoadId, load.Spread, [.. forces], load.Reactions);
			}

			ImmutableArray<CombinationDiagram> combinations;
			if (includeCombinations)
			{
				var diagrams = new CombinationDiagram[_combinations.Length];
				for (var i = 0; i < diagrams.Length; i++)
					diagrams[i] = new(_combinations[i], ForcesAlong(_combinationFactors[i]),
						_combinationReactions[i], _combinationLoads_kN[i]);
				combinations = ImmutableCollectionsMarshal.AsImmutableArray(diagrams);
			}
			else
			{
				// Without combinations, the result's Combinations is empty and ActionsAt returns
				// nothing for it.
				combinations = [];
			}

			var sustainedEquation = _sustained;
			// Keeps only the sustained factors of composite loads. Note the crossed names:
			// sustainedMoments feeds SustainedCompositeMoments_kNm, and sustainedComposite feeds
			// SustainedMoments.
			var sustainedPairs = sustainedEquation.Where(factor => _compositeLoads.Contains(_perLoad[factor.LoadIndex].LoadId)).ToArray();
			var sustainedMoments = new double[sectionCount];
			var sustainedComposite = new SustainedMoment[sectionCount];
			// The earlier and applied sustained factors narrowed to the topping weight, giving the
			// topping's share of each.
			var earlier = _earlier.Where(factor => _perLoad[factor.LoadIndex].LoadId == MemberDefinition.ToppingWeightId).ToArray();
			var applied = _applied.Where(factor => _perLoad[factor.LoadIndex].LoadId == MemberDefinition.ToppingWeightId).ToArray();
			var sustainedForcesAtEachSection = new double[sectionCount];
			for (var section = 0; section < sectionCount; section++)
			{
				// Each breakdown holds the self-weight, earlier and applied sagging moments, plus
				// the topping weight's earlier and new parts.
				sustainedComposite[section] = new(
					SagMoment(_selfWeight, section),
					SagMoment(_earlier, section), SagMoment(_applied, section))
				{
					EarlierTopping_kNm = SagMoment(earlier, section),
					NewTopping_kNm = SagMoment(applied, section),
				};
				// The total sustained sagging moment, kept per section so that each surplus can
				// subtract it.
				sustainedForcesAtEachSection[section] = SagMoment(_sustained, section);
				sustainedMoments[section] = SagMoment(sustainedPairs, section);
			}

			var surpluses = new SurplusLoading[_surpluses.Length];
			for (var i = 0; i < _surpluses.Length; i++)
			{
				var (combination, _, factors) = _surpluses[i];
				var surplus = new double[sectionCount];
				for (var section = 0; section < sectionCount; section++)
					surplus[section] = SagMoment(factors, section) - sustainedForcesAtEachSection[section];
				surpluses[i] = new(combination, _surpluses[i].Equation, [.. surplus]);
			}

			// Torsion stays empty unless some formed load has a ledge reaction, which turns off
			// TorqueDerivation and LedgeReactionsAt for the loading.
			return new(
				loads.ToImmutableArray(),
				combinations,
				ForcesAlong(_sustained),
				ImmutableCollectionsMarshal.AsImmutableArray(sustainedComposite),
				ImmutableCollectionsMarshal.AsImmutableArray(surpluses),
				sections_m,
				_length_m,
				_bending,
				_compositeLoads,
				ImmutableCollectionsMarshal.AsImmutableArray(sustainedMoments))
			{
				Supports = _supports,
				Torsion = _perLoad.Any(load => load.Torsion.HasLedgeReaction)
					? _perLoad.ToImmutableDictionary(load => load.LoadId, load => load.Torsion)
					: ImmutableDictionary<Guid, RestrainedTorsion>.Empty,
			};

			// Sums every indexed load's full forces at each section times its factor; empty
			// factors give SectionForces.None everywhere.
			ImmutableArray<SectionForces> ForcesAlong(IndexedFactor[] factors)
			{
				var forces = new SectionForces[sectionCount];
				for (var section = 0; section < sectionCount; section++)
				{
					var sum = SectionForces.None;
					for (var i = 0; i < factors.Length; i++)
					{
						var factor = factors[i];
						sum = sum.Plus(perLoadForces[factor.LoadIndex][section], factor.Factor);
					}

					forces[section] = sum;
				}

				return ImmutableCollectionsMarshal.AsImmutableArray(forces);
			}

			// Reads only the sagging moment M_kNm of each indexed load; empty factors give zero.
			double SagMoment(IndexedFactor[] factors, int section)
			{
				var sum = 0.0;
				for (var i = 0; i < factors.Length; i++)
				{
					var factor = factors[i];
					sum += factor.Factor * perLoadForces[factor.LoadIndex][section].M_kNm;
				}

				return sum;
			}
		}

		/// <summary>
		/// Bending holds the spread-scaled beam, while Reactions and Load_kN come from the unscaled
		/// pieces.
		/// </summary>
		private sealed record FormedLoad(Guid LoadId, LoadSpread Spread, DeterminateBeam Bending,
			RestrainedTorsion Torsion, SupportReactions Reactions, double Load_kN);
	}
}
