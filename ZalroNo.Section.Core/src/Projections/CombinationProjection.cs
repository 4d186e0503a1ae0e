using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Projects <see cref="CombinationProjectionInputs"/> into the
/// combination structure - the enumerated envelope combinations and the
/// per-equation rows that hold the enumeration. The
/// resulting <see cref="LoadCombinationState"/>s are what the pure-model calculation reads.
/// </summary>
public static class CombinationProjection
{
    /// <summary>Computes the enumerated envelope combinations from the inputs.</summary>
    public static ImmutableList<EnvelopeCombination> Compute(CombinationProjectionInputs inputs)
    {
        // Keyed by basic-load Id. ToDictionary throws if two basic loads share an Id.
        var basicLoads = inputs.BasicLoads.Items.ToDictionary(static bl => bl.Id);
        var set = CombinationEquationSets.For(inputs.DesignCode);
        // If Outcomes yields nothing, the result is an empty list.
        return Outcomes(inputs)
            .SelectMany(o => EnvelopeCombinationAssembly.Envelopes(o.Outcome.Enumerated, basicLoads, set))
            .ToImmutableList();
    }

    /// <summary>
    /// The generator over the focused <see cref="BasicLoadsState"/>, paired with the equations in
    /// force: those the user selected (<see cref="CombinationIntentState.SelectedEquationKeys"/>)
    /// plus the conditional fire equation when a fire class is set. Its per-equation outcomes - the
    /// envelopes and, per equation, whether the basic loads yielded none - feed
    /// <see cref="Compute"/> and <see cref="ComputeEquationRows"/>.
    /// </summary>
    private static ImmutableList<(CombinationEquationKey Key, EquationOutcome Outcome)> Outcomes(
        CombinationProjectionInputs inputs)
    {
        // The fire equation is in force exactly when a fire class is set. It is added or removed
        // whatever the user selected.
        var equations = EquationsInForce(inputs);
        // With no basic loads or no equations in force, the generator is never built and every
        // downstream result is empty.
        if (inputs.BasicLoads.Items.Count == 0 || equations.IsEmpty)
            return [];

        List<CombinationLoad> loads = [];
        loads.AddRange(inputs.BasicLoads.Items.Select(static bl =>
            new CombinationLoad(bl.Id, bl.Action)));

        var generator = new EN1990CombinationGenerator(loads,
            inputs.DesignCode.CreateDesignCode().NationalAnnex, inputs.DesignCode.SafetyClassFactor);

        // Materialised once, so the callers' SelectMany and Where do not each re-run the
        // generator's sequence.
        return generator.OutcomesFor(equations).ToArray().ToImmutableList();
    }

    /// <summary>
    /// The equations in force, ordered deterministically: the user's selection plus
    /// the fire equation the user applies by attaching a fire class.
    /// </summary>
    private static ImmutableSortedSet<CombinationEquationKey> EquationsInForce(
        CombinationProjectionInputs inputs) => inputs.FireCombination
            ? inputs.Intent.SelectedEquationKeys.Add(CombinationEquationKey.AccFire)
            : inputs.Intent.SelectedEquationKeys.Remove(CombinationEquationKey.AccFire);

    /// <summary>
    /// Computes the projected envelope-combination rows - the basic loads of
    /// <paramref name="inputs"/> enumerated into envelopes, each decomposed into its governing
    /// factored contributions. One <see cref="EnvelopeCombinationRow"/> per enumerated envelope
    /// under the inputs' current code format, wrapping that envelope's <see cref="EnvelopeCombination"/>.
    /// </summary>
    public static ImmutableList<EnvelopeCombinationRow> ComputeRows(
        CombinationProjectionInputs inputs)
    {
        var envelopeCombinations = Compute(inputs);
        if (envelopeCombinations.IsEmpty) return [];

        var basicLoads = inputs.BasicLoads.Items.ToDictionary(static bl => bl.Id);
        var nationalAnnex = inputs.DesignCode.CreateDesignCode().NationalAnnex;
        var safetyClass = new SafetyClassDisclosure(
            inputs.DesignCode.ToSafetyClass(), inputs.DesignCode.SafetyClassFactor);
        // For can yield null, which OfType drops. GeneratorOrder is numbered after that filtering,
        // so it stays contiguous: of three envelopes where the second yields none, the rows get
        // orders 0 and 1.
        return envelopeCombinations
            .Select(e => EnvelopeCombinationRow.For(e, basicLoads, nationalAnnex, safetyClass))
            .OfType<EnvelopeCombinationRow>()
            .Select(static (row, i) => row with { GeneratorOrder = i })
            .ToImmutableList();
    }

    /// <summary>
    /// Remembers the rows of <see cref="ComputeRows"/> and the <see cref="LoadCombinationState"/>s
    /// they map to for the last inputs seen, so repeated calls with equal inputs reuse them.
    /// </summary>
    public sealed class ExpansionMemo
    {
        /// <summary>
        /// Rows and cases travel together in one Entry, swapped as a single reference, so a reader
        /// never pairs rows of one input with cases of another. Concurrent misses may each compute,
        /// and the last write wins.
        /// </summary>
        private volatile Entry? _last;

        public ImmutableList<EnvelopeCombinationRow> RowsFor(CombinationProjectionInputs inputs)
            => EntryFor(inputs).Rows;

        public ImmutableList<LoadCombinationState> CasesFor(CombinationProjectionInputs inputs)
            => EntryFor(inputs).Cases;

        private Entry EntryFor(CombinationProjectionInputs inputs)
        {
            // Read once, so the check and the return use the same entry even if another thread
            // replaces it meanwhile.
            var last = _last;
            // Only the last inputs are held, so alternating between two inputs recomputes every
            // time.
            if (last is not null && last.Key.Equals(inputs)) return last;

            var rows = ComputeRows(inputs);
            var entry = new Entry(inputs, rows,
                rows.SelectMany(static e => e.ToLoadCombinationStates()).ToImmutableList());
            _last = entry;
            return entry;
        }

        /// <summary>Keyed by the whole inputs: the rows are a pure function of them.</summary>
        private sealed record Entry(
            CombinationProjectionInputs Key,
            ImmutableList<EnvelopeCombinationRow> Rows,
            ImmutableList<LoadCombinationState> Cases);
    }

    /// <summary>
    /// Computes the projected per-equation rows -
    /// one <see cref="EquationRow"/> per equation the format offers, carrying the enumerated
    /// combinations, the <see cref="EquationForceRange"/> over them, and the
    /// nothing-to-combine reason where the basic loads yield none. A map from the
    /// projected combinations in <paramref name="combinations"/> (the output of
    /// <see cref="ComputeRows"/>).
    /// </summary>
    public static ImmutableList<EquationRow> ComputeEquationRows(
        CombinationProjectionInputs inputs, ImmutableList<EnvelopeCombinationRow> combinations)
    {
        // With no basic loads no row is produced at all, not even for offered equations.
        if (inputs.BasicLoads.Items.Count == 0) return [];

        var set = CombinationEquationSets.For(inputs.DesignCode);
        var offered = CombinationEquations.OfferedBy(set);
        var inForce = EquationsInForce(inputs);
        var nationalAnnex = inputs.DesignCode.CreateDesignCode().NationalAnnex;
        var safetyClassFactor = inputs.DesignCode.SafetyClassFactor;
        // Expects the rows ComputeRows produced for these same inputs, grouped under each row's
        // equation key.
        var byEquation = combinations.GroupBy(static c => c.Identity.EquationKey)
            .ToDictionary(static g => g.Key, g => (IReadOnlyList<EnvelopeCombinationRow>)[.. g]);
        // The reasons come from a second generator run over the same inputs. Only equations that
        // yielded nothing carry one.
        var nothingToCombine = Outcomes(inputs)
            .Where(static o => o.Outcome is EquationOutcome.NothingCombined)
            .ToDictionary(static o => o.Key, static o => ((EquationOutcome.NothingCombined)o.Outcome).Reason);

        // Rows follow the order of CombinationEquations.All. An offered non-fire equation appears
        // even when unselected (IsSelected false), while a fire equation appears only while in
        // force.
        return [.. CombinationEquations.All
            .Where(key => offered.Contains(key)
                && (!CombinationEquations.IsFire(key) || inForce.Contains(key)))
            .Select(key =>
            {
                // An equation with no rows gets a count of 0 and a range over an empty list. Its
                // NothingToCombine stays default unless the generator reported a reason for it.
                var combinationsForKey = byEquation.TryGetValue(key, out var items)
                    ? items
                    : Array.Empty<EnvelopeCombinationRow>();
                return new EquationRow
                {
                    EquationKey = key,
                    Name = CombinationEquations.CombinationNamePrefix(key, set),
                    LimitState = key.LimitState(),
                    Disclosure = EquationDisclosure.For(key, set, nationalAnnex, safetyClassFactor),
                    IsSelected = inForce.Contains(key),
                    CombinationCount = combinationsForKey.Count,
                    NothingToCombine = nothingToCombine.GetValueOrDefault(key),
                    Range = EquationForceRange.Over(combinationsForKey)
                };
            })];
    }
}
