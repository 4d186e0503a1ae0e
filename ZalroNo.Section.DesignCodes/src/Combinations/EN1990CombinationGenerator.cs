using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.CombinationFactors;
using ZalroNo.Section.DomainObjects.LoadCases;
using System.Collections.Immutable;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
/// Generates EN 1990 combinations of actions from the basic loads, using the national annex
/// combination factors ψ₀, ψ₁ and ψ₂ for each variable load action.
///
/// 6.10 (EQU): permanent loads at the annex EQU pair (γ_G,sup / γ_G,inf)
///   + K_FI · γ_Q · Qk,1  +  Σ i≥2  K_FI · γ_Q · ψ₀i · Qk,i
///
/// 6.10 (ULS — STR): one combination per leading variable load
///   Σ K_FI · γ_G,sup · Gkj (favourable γ_G,inf)
///   + K_FI · γ_Q · Qk,1
///   + Σ i≥2  K_FI · γ_Q · ψ₀i · Qk,i
///
/// 6.10a (ULS — STR): no leading variable load
///   Σ K_FI · γ_G,sup · Gkj  +  Σ i≥1  K_FI · γ_Q · ψ₀i · Qk,i
///
/// 6.10b (ULS — STR): permanent factor reduced as the national annex prescribes
///   Σ K_FI · ξ · γ_G,sup · Gkj  +  K_FI · γ_Q · Qk,1  +  Σ i≥2  K_FI · γ_Q · ψ₀i · Qk,i
///
/// 6.14b (SLS — characteristic):
///   Σ Gkj  +  Qk,1  +  Σ ψ₀i · Qk,i
///
/// 6.15b (SLS — frequent):
///   Σ Gkj  +  ψ₁,1 · Qk,1  +  Σ ψ₂i · Qk,i
///
/// 6.16b (SLS — quasi-permanent):
///   Σ Gkj  +  Σ ψ₂i · Qk,i
/// </summary>
public sealed class EN1990CombinationGenerator
{
    private readonly IReadOnlyList<CombinationLoad> _permanentLoads;
    private readonly IReadOnlyList<CombinationLoad> _variableLoads;
    private readonly IReadOnlyList<CombinationLoad> _accidentalLoads;
    private readonly IEurocode2NationalAnnex _nationalAnnex;
    /// <summary>
    /// K_FI scales only ULS and EQU factors. SLS, accidental and fire combinations never use it.
    /// </summary>
    private readonly double _safetyClassFactor;
    private readonly double _variableDominantPermanent;
    private readonly double γ_G_EQU_sup;
    private readonly double γ_G_EQU_inf;
    private readonly AccidentalMainVariableValue _accidentalMainVariable;

    private const double γ_G_sup = 1.35;
    private const double γ_G_inf = 1.0;
    private const double γ_Q = 1.5;

    /// <summary>
    /// Any scaled factor at or below this counts as zero, and its term is left out of the
    /// combination.
    /// </summary>
    public const double FactorEpsilon = 0.001;

    /// <param name="basicLoads">Every basic load that exists in the scope.</param>
    /// <param name="nationalAnnex">Resolved national annex — consulted for ψ factors, ULS partial factors, and SLS factors.</param>
    /// <param name="safetyClassFactor">
    /// Structural safety-class factor K_FI applied to the ULS partial factors.
    /// </param>
    public EN1990CombinationGenerator(
        IReadOnlyList<CombinationLoad> basicLoads,
        IEurocode2NationalAnnex nationalAnnex,
        double safetyClassFactor)
    {
        _nationalAnnex = nationalAnnex;
        _safetyClassFactor = safetyClassFactor;
        // The annex's 6.10b reduction applied to γ_G,sup. For example, a reduction of 0.85 gives
        // 0.85 × 1.35 = 1.1475, which is later multiplied by K_FI.
        _variableDominantPermanent = NationalAnnexCombinationFactors
            .VariableDominantPermanent(nationalAnnex)
            .Applied(γ_G_sup);
        (γ_G_EQU_sup, γ_G_EQU_inf) = NationalAnnexCombinationFactors.EquPermanent(nationalAnnex.CountryCode);
        _accidentalMainVariable =
            NationalAnnexCombinationFactors.AccidentalMainVariable(nationalAnnex.CountryCode);
        // Each list keeps the order of basicLoads, which fixes the term order and the order of
        // leading variables. A load whose action is neither permanent, variable nor accidental
        // falls into no list and is never combined.
        _permanentLoads = [.. basicLoads.Where(bl => bl.Action is LoadAction.Permanent)];
        _variableLoads = [.. basicLoads.Where(bl => bl.Action.IsVariable())];
        _accidentalLoads = [.. basicLoads.Where(bl => bl.Action is LoadAction.Accidental)];
    }

    /// <summary>
    /// Generates the outcome of each requested equation, in the order of the equation keys.
    /// </summary>
    public IEnumerable<(CombinationEquationKey Key, EquationOutcome Outcome)> OutcomesFor(IReadOnlySet<CombinationEquationKey> equationKeys)
        => Enum.GetValues<CombinationEquationKey>()
            .Where(equationKeys.Contains)
            .Select(key => (key, outcome: GenerateFor(key)));

    /// <summary>
    /// Dispatches to the generator of the given equation.
    /// </summary>
    private EquationOutcome GenerateFor(CombinationEquationKey key) => key switch
    {
        CombinationEquationKey.Uls610 => GenerateULS_610(),
        CombinationEquationKey.Uls610a => GenerateULS_610a(),
        CombinationEquationKey.Uls610b => GenerateULS_610b(),
        CombinationEquationKey.UlsPermanentOnly => GenerateULS_PermanentOnly(),
        CombinationEquationKey.Equ610 => GenerateEQU_610(),
        CombinationEquationKey.Sls614 => GenerateSLS_614(),
        CombinationEquationKey.Sls615 => GenerateSLS_615(),
        CombinationEquationKey.Sls616 => GenerateSLS_616(),
        CombinationEquationKey.Acc611 => GenerateACC_611(),
        CombinationEquationKey.AccFire => GenerateACC_Fire(),
    };

    /// <summary>
    /// Fundamental (6.10) combinations: every permanent at K_FI·γ_G,sup (favourable γ_G,inf),
    /// the leading variable at K_FI·γ_Q and every other variable at K_FI·γ_Q·ψ₀.
    /// </summary>
    private EquationOutcome GenerateULS_610()
    {
        // With variable loads but no permanent, the combinations simply carry no permanent term.
        if (_permanentLoads.Count == 0 && _variableLoads.Count == 0)
            return Nothing(new NothingToCombine.NoPermanentOrVariableLoad());
        return Combined(Uls610Combinations());
    }

    /// <summary>
    /// Fundamental (6.10a) combination: every permanent at K_FI·γ_G,sup (favourable γ_G,inf)
    /// and every variable at K_FI·γ_Q·ψ₀, with no leading variable.
    /// </summary>
    private EquationOutcome GenerateULS_610a()
    {
        // Only permanent loads are required. With none, no combination is produced even if
        // variable loads exist.
        if (_permanentLoads.Count == 0)
            return Nothing(new NothingToCombine.NoPermanentLoad());
        return Combined(Uls610aCombinations());
    }

    /// <summary>
    /// Fundamental (6.10b) combinations: every permanent at K_FI times the annex's reduced
    /// permanent factor (favourable γ_G,inf), the leading variable at K_FI·γ_Q and every other
    /// variable at K_FI·γ_Q·ψ₀.
    /// </summary>
    private EquationOutcome GenerateULS_610b()
    {
        // 6.10b is enumerated per leading variable, so without one there would be no combination
        // at all.
        if (_variableLoads.Count == 0)
            return Nothing(new NothingToCombine.NoVariableLoad());
        return Combined(Uls610bCombinations());
    }

    /// <summary>
    /// Permanent-only ULS combination: Σ Gk × K_FI × γ_G,sup (favourable γ_G,inf), with no variables.
    /// </summary>
    private EquationOutcome GenerateULS_PermanentOnly()
    {
        if (_permanentLoads.Count == 0)
            return Nothing(new NothingToCombine.NoPermanentLoad());
        return Combined(PermanentOnlyCombinations());
    }

    /// <summary>
    /// EN1990 Equ 6.10 combinations (EQU — static equilibrium).
    /// Variable loads present → one combination per leading variable. Each combination uses the
    /// annex EQU pair on every permanent action, the leading variable at K_FI·γ_Q, and accompanying
    /// variables at K_FI·γ_Q·ψ₀.
    /// No variables → single combination with every permanent at the EQU pair.
    /// </summary>
    private EquationOutcome GenerateEQU_610()
    {
        if (_permanentLoads.Count == 0 && _variableLoads.Count == 0)
            return Nothing(new NothingToCombine.NoPermanentOrVariableLoad());
        return Combined(EquCombinations());
    }

    /// <summary>
    /// EN1990 §6.5.3 Equ 6.14 characteristic combinations (SLS — irreversible).
    /// One combination per leading variable. Each combination is emitted as (Σ Gk) + Qk,i + Σ ψ₀,j · Qk,j,
    /// where Qk,i is the leading variable and j ranges over all other variable loads (ψ₀ factors).
    /// When no variables exist, a single combination of (Σ Gk) alone is produced.
    /// </summary>
    private EquationOutcome GenerateSLS_614()
    {
        if (_permanentLoads.Count == 0 && _variableLoads.Count == 0)
            return Nothing(new NothingToCombine.NoPermanentOrVariableLoad());
        return Combined(CharacteristicCombinations());
    }

    /// <summary>
    /// EN1990 §6.5.3 Equ 6.15 frequent combinations (SLS — reversible).
    /// One combination per leading variable. Each is emitted as (Σ Gk) + ψ₁,i · Qk,i + Σ_{j≠i} ψ₂,j · Qk,j.
    /// The leading term is left out when its ψ₁ is zero; when no combination holds any load,
    /// the frequent-value diagnostic is reported.
    /// </summary>
    private EquationOutcome GenerateSLS_615()
    {
        // Without variable loads the enumeration would yield nothing, so this reason is returned
        // before enumerating.
        if (_variableLoads.Count == 0)
            return Nothing(new NothingToCombine.NoVariableLoad());
        return CombinedUnlessNoLoadActs(FrequentCombinations(), new NothingToCombine.EveryFrequentValueIsZero());
    }

    /// <summary>
    /// EN1990 §6.5.3 Equ 6.16 quasi-permanent combination (SLS — long-term).
    /// Single combination emitted as (Σ Gk) + Σ ψ₂,i · Qk,i over all variable loads. Only present
    /// when there is a permanent load or a variable load with a non-zero ψ₂ — otherwise nothing to combine.
    /// </summary>
    private EquationOutcome GenerateSLS_616()
    {
        var combos = new List<(CombinationLoad?, LoadFactorPair)>();
        // Permanents always add a term, so a zero count below means no permanent exists and every
        // ψ₂ term was dropped.
        foreach (var p in _permanentLoads) combos.Add((p, LoadFactorPair.Single(1.0)));
        combos.AddRange(AccompanyingVariableActions(AccompanyingValue.QuasiPermanent, 1.0, excluding: null));

        // With no variable load, the reason reported becomes the absence of both permanent and
        // variable loads, rather than a zero ψ₂.
        return combos.Count == 0
            ? Nothing(NoPermanentLoadAndEveryVariableLoadAtZero(new NothingToCombine.EveryQuasiPermanentValueIsZero()))
            : Combined([BuildCombination(CombinationEquationKey.Sls616, leading: null, accidental: null, combos)]);
    }

    /// <summary>
    /// Accidental (6.11) combinations: for each accidental load, every permanent at 1.0, the
    /// accidental action at 1.0, the main accompanying variable at the frequent or quasi-permanent
    /// value the annex designates, and every other variable at its quasi-permanent value.
    /// </summary>
    private EquationOutcome GenerateACC_611()
    {
        // Each accidental load gets its own group of combinations, so at least one is needed.
        if (_accidentalLoads.Count == 0)
            return Nothing(new NothingToCombine.NoAccidentalLoad());

        return Combined(AccidentalEnumeration(CombinationEquationKey.Acc611, [.. _accidentalLoads]));
    }

    /// <summary>
    /// Fire combinations: the accidental enumeration without an accidental action term. When no
    /// combination holds any load, the diagnostic of the annex's main accompanying value is reported.
    /// </summary>
    private EquationOutcome GenerateACC_Fire()
    {
        // A single null entry gives exactly one pass of the enumeration with no accidental term.
        // Every fire combination therefore has a null AccidentalLoadId.
        var combinations = AccidentalEnumeration(CombinationEquationKey.AccFire, [null]);
        // Under QuasiPermanentExceptWind, wind candidates use ψ₁, but the diagnostic reported is
        // still the quasi-permanent one.
        NothingToCombine whenNoLoadActs = _accidentalMainVariable switch
        {
            AccidentalMainVariableValue.Frequent => new NothingToCombine.EveryFrequentValueIsZero(),
            AccidentalMainVariableValue.QuasiPermanent
            or AccidentalMainVariableValue.QuasiPermanentExceptWind
                => new NothingToCombine.EveryQuasiPermanentValueIsZero(),
        };
        return CombinedUnlessNoLoadActs(combinations, NoPermanentLoadAndEveryVariableLoadAtZero(whenNoLoadActs));
    }

    /// <summary>
    /// Emits, for each accidental action, the combination without a main accompanying variable
    /// (when the annex allows it or no candidate exists) and one combination per main accompanying
    /// candidate the annex allows.
    /// </summary>
    private IEnumerable<CombinationOfActions> AccidentalEnumeration(CombinationEquationKey equationKey,
        IReadOnlyList<CombinationLoad?> accidentalActions)
    {
        // QuasiPermanent needs no candidates because the base combination already takes every
        // variable at ψ₂. A main accompanying term at ψ₂ would only repeat it.
        IReadOnlyList<CombinationLoad> candidates = _accidentalMainVariable switch
        {
            AccidentalMainVariableValue.Frequent => _variableLoads,
            AccidentalMainVariableValue.QuasiPermanent => [],
            AccidentalMainVariableValue.QuasiPermanentExceptWind =>
                [.. _variableLoads.Where(v => v.Action is LoadAction.Wind)],
        };

        // In Frequent mode, a combination without a main accompanying variable is emitted only
        // when there are no variable loads at all. The quasi-permanent modes always emit it,
        // alongside one combination per wind candidate where the mode allows those.
        var emitsBaseCombination = candidates.Count == 0 || _accidentalMainVariable switch
        {
            AccidentalMainVariableValue.Frequent => false,
            AccidentalMainVariableValue.QuasiPermanent
            or AccidentalMainVariableValue.QuasiPermanentExceptWind => true,
        };

        foreach (var accLoad in accidentalActions)
        {
            if (emitsBaseCombination)
                yield return BuildAccidentalCombination(equationKey, accLoad, null);
            foreach (var mainAccompanying in candidates)
                yield return BuildAccidentalCombination(equationKey, accLoad, mainAccompanying);
        }
    }

    /// <summary>
    /// The frequent or quasi-permanent factor of the main accompanying variable, whichever the
    /// annex designates.
    /// </summary>
    private double MainAccompanyingPsi(CombinationLoad load)
    {
        var (_, psiFrequent, psiQuasiPermanent) = GetPsi(load);
        return _accidentalMainVariable switch
        {
            AccidentalMainVariableValue.Frequent => psiFrequent,
            AccidentalMainVariableValue.QuasiPermanent => psiQuasiPermanent,
            // Wind as main accompanying action takes its frequent value ψ₁.
            AccidentalMainVariableValue.QuasiPermanentExceptWind =>
                load.Action is LoadAction.Wind ? psiFrequent : psiQuasiPermanent,
        };
    }

    /// <summary>
    /// Every permanent at 1.0; the accidental action at 1.0, when present; the main accompanying
    /// variable through its factor, when ψ-nonzero; and every other variable through its ψ-nonzero quasi-permanent term.
    /// </summary>
    private CombinationOfActions BuildAccidentalCombination(CombinationEquationKey equationKey,
        CombinationLoad? accLoad, CombinationLoad? mainAccompanying)
    {
        var combos = new List<(CombinationLoad?, LoadFactorPair)>();
        foreach (var p in _permanentLoads) combos.Add((p, LoadFactorPair.Single(1.0)));
        // The accidental action has no favourable contribution, hence 0.0.
        if (accLoad is not null) combos.Add((accLoad, new LoadFactorPair(1.0, 0.0)));
        if (mainAccompanying is not null)
        {
            var psi = MainAccompanyingPsi(mainAccompanying);
            // The main accompanying factor is not multiplied by anything, so ψ itself is compared
            // with FactorEpsilon.
            if (psi > FactorEpsilon) combos.Add((mainAccompanying, new LoadFactorPair(psi, 0.0)));
        }
        // The main accompanying load is passed as the exclusion, so it never appears twice. If its
        // own factor was at or below FactorEpsilon, it is left out entirely rather than falling
        // back to ψ₂.
        combos.AddRange(AccompanyingVariableActions(AccompanyingValue.QuasiPermanent, 1.0, mainAccompanying));

        // The main accompanying id is recorded even when its term was dropped for a near-zero
        // factor.
        return BuildCombination(equationKey, mainAccompanying, accLoad, combos);
    }

    /// <summary>
    /// With no variable load, reports that nothing permanent or variable exists; otherwise the
    /// given zero-value reason.
    /// </summary>
    private NothingToCombine NoPermanentLoadAndEveryVariableLoadAtZero(NothingToCombine atZero) =>
        _variableLoads.Count != 0
            ? atZero
            : new NothingToCombine.NoPermanentOrVariableLoad();

    /// <summary>Resolves ψ for the load action via the central national-annex resolver.</summary>
    private (double psi0, double psi1, double psi2) GetPsi(CombinationLoad load) =>
        LoadActionPsiResolver.Resolve(load.Action, _nationalAnnex);

    private static EquationOutcome Nothing(NothingToCombine reason) =>
        new EquationOutcome.NothingCombined(reason, ImmutableList<CombinationOfActions>.Empty);

    /// <summary>Wraps already-constructed combinations as a Combined outcome.</summary>
    private static EquationOutcome Combined(IEnumerable<CombinationOfActions> enumerated) =>
        new EquationOutcome.Combined([.. enumerated]);

    /// <summary>
    /// When every combination holds no load term at all, reports the given diagnostic together
    /// with those combinations; otherwise a Combined outcome.
    /// </summary>
    private static EquationOutcome CombinedUnlessNoLoadActs(
        IEnumerable<CombinationOfActions> enumerated, NothingToCombine whenNoLoadActs)
    {
        // Materialised once, so the emptiness test and the stored outcome come from the same
        // single enumeration of the lazy iterator.
        var combinations = enumerated.ToImmutableList();
        // A NothingCombined outcome still carries the term-less combinations, so callers see how
        // many were enumerated.
        return combinations.Any(c => !c.FactorsInTermOrder.IsEmpty)
            ? new EquationOutcome.Combined(combinations)
            : new EquationOutcome.NothingCombined(whenNoLoadActs, combinations);
    }

    /// <summary>
    /// Assembles a <see cref="CombinationOfActions"/> from per-basic-load factor pairs, in term order.
    /// </summary>
    private static CombinationOfActions BuildCombination(
        CombinationEquationKey equation,
        CombinationLoad? leading,
        CombinationLoad? accidental,
        IEnumerable<(CombinationLoad Load, LoadFactorPair Factors)> loadPairs) => new()
        {
            Equation = equation,
            LeadingVariableLoadId = leading?.Id,
            AccidentalLoadId = accidental?.Id,
            FactorsInTermOrder = [.. loadPairs.Select(p => new LoadFactor(p.Load.Id, p.Factors))],
        };

    /// <summary>
    /// EN1990 6.10 (EQU). No variable: every permanent at the EQU pair. With variables: one combination
    /// per leading variable; each permanent at the EQU pair, the leading variable at K_FI·γ_Q and
    /// accompanying variables at K_FI·γ_Q·ψ₀.
    /// </summary>
    private IEnumerable<CombinationOfActions> EquCombinations()
    {
        // A single permanent-only EQU combination. The caller has already ensured that permanents
        // exist on this path.
        if (_variableLoads.Count == 0)
        {
            var single = _permanentLoads.Select(g =>
                (g, new LoadFactorPair(γ_G_EQU_sup, γ_G_EQU_inf)));
            yield return BuildCombination(CombinationEquationKey.Equ610, null, null, single);
            yield break;
        }
        foreach (var leading in _variableLoads)
        {
            var combos = new List<(CombinationLoad, LoadFactorPair)>();

            foreach (var g in _permanentLoads)
                combos.Add((g, new LoadFactorPair(γ_G_EQU_sup, γ_G_EQU_inf)));

            // Variable actions have no favourable contribution, hence 0. For example, K_FI = 1.1
            // gives 1.1 × 1.5 = 1.65 for the leading variable.
            combos.Add((leading, new LoadFactorPair(_safetyClassFactor * γ_Q, 0)));

            combos.AddRange(AccompanyingVariableActions(
                AccompanyingValue.Combination,
                multiplier: _safetyClassFactor * γ_Q,
                excluding: leading));
            yield return BuildCombination(CombinationEquationKey.Equ610, leading, null, combos);
        }
    }

    /// <summary>
    /// EN 1990 Eq 6.14 characteristic combination: permanents at 1.0, the leading variable at 1.0,
    /// the other variables at ψ₀.
    /// </summary>
    private IEnumerable<CombinationOfActions> CharacteristicCombinations()
    {
        // With no variable loads, one characteristic combination of permanents alone. The caller's
        // guard ensures that permanents exist here.
        if (_variableLoads.Count == 0)
        {
            var single = _permanentLoads.Select(g =>
                (g, LoadFactorPair.Single(1.0)));
            yield return BuildCombination(CombinationEquationKey.Sls614, null, null, single);
            yield break;
        }

        foreach (var leading in _variableLoads)
        {
            var combos = new List<(CombinationLoad, LoadFactorPair)>();

            foreach (var g in _permanentLoads)
                combos.Add((g, LoadFactorPair.Single(1.0)));

            combos.Add((leading, new LoadFactorPair(1.0, 0)));

            combos.AddRange(AccompanyingVariableActions(
                AccompanyingValue.Combination, 1.0, excluding: leading));
            yield return BuildCombination(CombinationEquationKey.Sls614, leading, null, combos);
        }
    }

    /// <summary>
    /// EN1990 6.15 frequent.
    /// </summary>
    private IEnumerable<CombinationOfActions> FrequentCombinations()
    {
        foreach (var leading in _variableLoads)
        {
            var combos = new List<(CombinationLoad, LoadFactorPair)>();

            foreach (var p in _permanentLoads)
                combos.Add((p, LoadFactorPair.Single(1.0)));
            // When ψ₁ of the leading load is at or below FactorEpsilon, the leading term is
            // omitted but its id is still recorded as leading.
            var psi = GetPsi(leading).psi1;
            if (psi > FactorEpsilon)
                combos.Add((leading, new LoadFactorPair(psi, 0)));

            combos.AddRange(AccompanyingVariableActions(
                AccompanyingValue.QuasiPermanent, 1.0, excluding: leading));
            yield return BuildCombination(CombinationEquationKey.Sls615, leading, null, combos);
        }
    }

    /// <summary>
    /// EN1990 6.10: permanent at K_FI·γ_G,sup, the leading variable at K_FI·γ_Q, other
    /// variables are accompanying variables at ψ0 factor.
    /// </summary>
    private IEnumerable<CombinationOfActions> Uls610Combinations()
    {
        if (_variableLoads.Count == 0)
        {
            // For example, K_FI = 1.1 gives an unfavourable factor of 1.485, while the favourable
            // factor stays at 1.0.
            var single = _permanentLoads.Select(g =>
                (g, new LoadFactorPair(_safetyClassFactor * γ_G_sup, γ_G_inf ))); // second argument should NOT be linearly adjusted by K_FI
            yield return BuildCombination(CombinationEquationKey.Uls610, null, null, single);
            yield break;
        }

        foreach (var leading in _variableLoads)
        {
            var combos = new List<(CombinationLoad, LoadFactorPair)>();

            foreach (var g in _permanentLoads)
                combos.Add((g, new LoadFactorPair(_safetyClassFactor * γ_G_sup, γ_G_inf)));

            combos.Add((leading, new LoadFactorPair(_safetyClassFactor * γ_Q, 0)));
            combos.AddRange(AccompanyingVariableActions(
                AccompanyingValue.Combination, _safetyClassFactor * γ_Q, excluding: leading));
            yield return BuildCombination(CombinationEquationKey.Uls610, leading, null, combos);
        }
    }

    /// <summary>
    /// EN1990 6.10a: permanent at K_FI·γ_G,sup; every variable at K_FI·γ_Q·ψ0, with no leading variable.
    /// </summary>
    private IEnumerable<CombinationOfActions> Uls610aCombinations()
    {
        // 6.10a has no leading action, so it always produces exactly one combination.
        var combos = new List<(CombinationLoad, LoadFactorPair)>();

        foreach (var g in _permanentLoads)
            combos.Add((g, new LoadFactorPair(_safetyClassFactor * γ_G_sup, γ_G_inf)));

        combos.AddRange(AccompanyingVariableActions(
            AccompanyingValue.Combination,
            _safetyClassFactor * γ_Q,
            excluding: null));

        yield return BuildCombination(CombinationEquationKey.Uls610a, null, null, combos);
    }

    /// <summary>
    /// EN1990 6.10b: permanent at K_FI times the annex's reduced permanent factor, the leading
    /// variable at K_FI·γ_Q and every other variable at K_FI·γ_Q·ψ0.
    /// </summary>
    private IEnumerable<CombinationOfActions> Uls610bCombinations()
    {
        // With no variable loads this yields nothing; GenerateULS_610b guards against that case.
        foreach (var leading in _variableLoads)
        {
            var combos = new List<(CombinationLoad, LoadFactorPair)>();

            foreach (var g in _permanentLoads)
                combos.Add((g, new LoadFactorPair(_safetyClassFactor * _variableDominantPermanent, γ_G_inf)));

            combos.Add((leading, new LoadFactorPair(_safetyClassFactor * γ_Q, 0)));
            combos.AddRange(AccompanyingVariableActions(
                AccompanyingValue.Combination, _safetyClassFactor * γ_Q, excluding: leading));
            yield return BuildCombination(CombinationEquationKey.Uls610b, leading, null, combos);
        }
    }

    /// <summary>
    /// Single permanent-only combination: every permanent at K_FI·γ_G,sup (favourable γ_G,inf).
    /// </summary>
    private IEnumerable<CombinationOfActions> PermanentOnlyCombinations()
    {
        // Same factors as the permanent terms of 6.10: K_FI · 1.35 unfavourable, 1.0 favourable.
        var factor = _safetyClassFactor * γ_G_sup;
        var combos = _permanentLoads.Select(g => (g, new LoadFactorPair(factor, γ_G_inf)));
        yield return BuildCombination(CombinationEquationKey.UlsPermanentOnly, null, null, combos);
    }

    /// <summary>
    /// Every variable load other than the excluded one (compared by id), at its ψ₀ or ψ₂ value times
    /// the multiplier; a load is skipped when that scaled factor does not exceed <see cref="FactorEpsilon"/>.
    /// </summary>
    private IEnumerable<(CombinationLoad, LoadFactorPair)> AccompanyingVariableActions(
        AccompanyingValue value, double multiplier, CombinationLoad? excluding)
    {
        foreach (var accompanying in _variableLoads)
        {
            // Loads are compared by id, so every load that shares the excluded load's id is
            // dropped, not only that instance.
            if (accompanying.Id == excluding?.Id)
                continue;

            var (psiCombination, _, psiQuasiPermanent) = GetPsi(accompanying);

            var psi = value switch
            {
                AccompanyingValue.Combination => psiCombination,
                AccompanyingValue.QuasiPermanent => psiQuasiPermanent,
            };

            // For example, a multiplier of K_FI · γ_Q = 1.0 × 1.5 and a ψ₀ of 0.7 give a factor of
            // 1.05.
            var scaled = multiplier * psi;
            // Written as a negated comparison so that a NaN factor is skipped along with any
            // factor at or below FactorEpsilon. A plain "<=" test would let NaN through.
            if (!(scaled > FactorEpsilon))
                continue;

            yield return (accompanying, new LoadFactorPair(scaled, 0.0));
        }
    }

    private enum AccompanyingValue { Combination, QuasiPermanent }
}
