using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Checks.MemberRows;
using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;
using BeamLoad = ZalroNo.Section.Member.Statics.BeamLoad;

namespace ZalroNo.Section.Member;

/// <summary>
/// The combinations of actions the member is checked for in each Stage.
/// <para>
/// Every permanent load whose factor pair has a superior and an inferior value is given both
/// choices; loads that share a source choose together. A permanent load that gives the member
/// torsion shares its choice with the other loads twisting the same way.
/// </para>
/// </summary>
internal static class StageCombinations
{
    private static readonly ImmutableHashSet<CombinationEquationKey> CharacteristicAndQuasiPermanent =
        ImmutableHashSet.Create<CombinationEquationKey>(
            CombinationEquationKey.Sls614,
            CombinationEquationKey.Sls616);

    private static readonly ImmutableHashSet<CombinationEquationKey> EveryServiceability =
        ImmutableHashSet.Create<CombinationEquationKey>(
            CombinationEquationKey.Sls614,
            CombinationEquationKey.Sls615,
            CombinationEquationKey.Sls616);

    private static readonly ImmutableHashSet<CombinationEquationKey> SwedishUltimate =
        ImmutableHashSet.Create<CombinationEquationKey>(
            CombinationEquationKey.UlsPermanentOnly,
            CombinationEquationKey.Uls610a,
            CombinationEquationKey.Uls610b);

    /// <summary>
    /// These ids act only as shared source keys for the two torsion groups, so they must not equal
    /// any load id.
    /// </summary>
    private static readonly Guid TwistsOneWayId = Guid.Parse("5e6e5052-f112-4c5c-90df-c4ea21c38f5e");
    private static readonly Guid TwistsTheOtherWayId = Guid.Parse("9f8364a0-d98a-4b08-8d54-76f30e724c93");

    private const double TorqueEpsilon_kNm = 1e-9;

    /// <summary>
    /// The Equations formed in a check Stage: the serviceability combinations for the stage,
    /// plus the Swedish ultimate combinations wherever the member is checked at the ultimate
    /// limit state in the stage.
    /// </summary>
    public static ImmutableHashSet<CombinationEquationKey> EquationsFormedIn(MemberDefinition definition, Stage stage)
    {
        // A stage after FinalLong matches no arm and throws.
        var combinationMatrix = stage switch
        {
            >= Stage.Transfer and < Stage.FinalShort => CharacteristicAndQuasiPermanent,
            Stage.FinalShort or Stage.FinalLong => EveryServiceability
        };

        var withUltimate = definition.IsCheckedAtUltimateIn(stage)
            ? combinationMatrix.Union(SwedishUltimate)
            : combinationMatrix;

        // A fire-classed member also forms the accidental fire combination in the final long-term stage.
        return stage == Stage.FinalLong && definition.Fire is MemberFire.Classed
            ? withUltimate.Add(CombinationEquationKey.AccFire)
            : withUltimate;
    }

    /// <summary>
    /// The combinations per Equation, with the loads grouped into factors on the combination,
    /// together with the superior factors of the quasi-permanent combination.
    /// </summary>
    public static (ImmutableArray<MemberCombination> Combinations, ImmutableArray<AppliedFactor> AllLoads) Form(
        MemberDefinition definition, IEnumerable<ActingLoad> loadsInStage, Stage stage)
    {
        var loads = loadsInStage
            .Select(load => new CombinationLoad(load.Id, load.Action))
            .ToList();

        var outcomes = new EN1990CombinationGenerator(loads, NationalAnnex.SwedishBfs2024_6(), definition.SafetyClass.GetFactor())
            .OutcomesFor(EquationsFormedIn(definition, stage))
            .ToList();

        // ToDictionary throws on a duplicate load id. loadsInStage is enumerated again here, so it
        // must yield the same loads each time.
        var actionOf = loadsInStage.ToDictionary(load => load.Id, load => load.Action);
        var sourceOf = loadsInStage.ToDictionary(load => load.Id, load => SourceOf(load, stage, definition.PermanentFactors));

        var combinations = outcomes
            .SelectMany(outcome => outcome.Item2 switch
            {
                EquationOutcome.Combined combined => combined.Enumerated
                    .SelectMany(combination => EverySuperiorAndInferiorChoice(combination, actionOf, sourceOf)),
                EquationOutcome.NothingCombined => []
            })
            .ToImmutableArray();

        // Single throws unless exactly one quasi-permanent outcome exists and, when combined, it
        // enumerates exactly one combination. Every stage's set includes the quasi-permanent
        // equation.
        var quasiPermanentFactors = outcomes.Single(outcome => outcome.Item1 == CombinationEquationKey.Sls616).Item2 switch
        {
            EquationOutcome.Combined c => c.Enumerated.Single().FactorsInTermOrder
                .Select(factor => new AppliedFactor(factor.LoadId, factor.Pair.Superior, false))
                .ToImmutableArray(),
            EquationOutcome.NothingCombined => []
        };

        // Lifting applies only in the Transfer stage, and a release factor of exactly 1 leaves every
        // factor as it is. The quasi-permanent factors are lifted too.
        if (stage == Stage.Transfer)
        {
            var liftedAt = definition.SelfWeightFactorAtRelease;
            if (liftedAt != 1)
            {
                return (
                    Lifted(combinations, liftedAt),
                    [..quasiPermanentFactors.Select(factor => LiftedSelfWeight(factor, liftedAt))]);
            }
        }

        // Transport rows are formed twice, up and down, except the quasi-permanent row, which
        // appears once. The returned quasi-permanent factors are not scaled.
        if (definition.StageChain.Transport is TransportCheck.Checked transport && stage == Stage.Transport)
        {
            return (Shaken(combinations, transport.DynamicFactor), quasiPermanentFactors);
        }

        return (combinations, quasiPermanentFactors);
    }

    /// <summary>
    /// Scales the self-weight's factors in every combination by the factor the member is
    /// released at, and records that factor on the combination.
    /// </summary>
    private static ImmutableArray<MemberCombination> Lifted(ImmutableArray<MemberCombination> combinations, double factor) =>
        [..combinations.Select(combination => combination with
        {
            Factors = [..combination.Factors.Select(applied => LiftedSelfWeight(applied, factor))],
            SelfWeightFactorAtRelease = factor
        })];

    /// <summary>
    /// Only the self-weight is scaled. A release factor of 1.15 on 1.35 gives 1.5525.
    /// </summary>
    private static AppliedFactor LiftedSelfWeight(AppliedFactor applied, double factor) =>
        applied.LoadId == MemberDefinition.SelfWeightId ? applied with { Factor = factor * applied.Factor } : applied;

    /// <summary>
    /// The transport stage's dynamic amplification: every combination but the quasi-permanent one
    /// is formed twice, shaken up and shaken down, with every factor scaled by the dynamic factor.
    /// </summary>
    private static ImmutableArray<MemberCombination> Shaken(ImmutableArray<MemberCombination> combinations, double kDyn) =>
        [..combinations.SelectMany(combination => combination.Equation is not CombinationEquationKey.Sls616
            ? new DynamicFactor[] { new DynamicFactor.Up(kDyn), new DynamicFactor.Down(kDyn) }
                .Select(shaken => combination with
                {
                    Factors = [..combination.Factors.Select(factor => factor with { Factor = shaken.Factor * factor.Factor })],
                    Shaken = shaken
                })
            : [combination])];

    /// <summary>
    /// Adds, for every ultimate combination in which a ledge load is present, one row per side
    /// with that ledge load acting on that side alone.
    /// </summary>
    public static ImmutableArray<MemberCombination> WithOneLedgeAlone(
        ImmutableArray<MemberCombination> combinations, IReadOnlyDictionary<Guid, LoadAction> eitherLedgeAlone)
    {
        // With no ledge loads, the input array is returned as it is.
        if (eitherLedgeAlone.Count == 0)
        {
            return combinations;
        }

        var rows = ImmutableArray.CreateBuilder<MemberCombination>();
        foreach (var combination in combinations)
        {
            if (combination.LimitState is not LimitState.ULS)
            {
                continue;
            }

            // Factors of 0.001 or less count as absent. The same test below means only ledge loads
            // present in the row are split into halves.
            var eitherPresent = combination.Factors
                .Where(factor => Math.Abs(factor.Factor) > 0.001 &&
                                 eitherLedgeAlone.ContainsKey(factor.LoadId))
                .Select(factor => eitherLedgeAlone[factor.LoadId])
                .ToImmutableArray();
            if (eitherPresent.IsEmpty)
            {
                continue;
            }

            // Each qualifying ultimate row gives two extra rows. The original row is kept, and the
            // extra rows follow all originals.
            foreach (var side in new[] { LedgeSide.Left, LedgeSide.Right })
            {
                rows.Add(combination with
                {
                    Factors = [..combination.Factors.Select(factor => Math.Abs(factor.Factor) > 0.001 && eitherLedgeAlone.ContainsKey(factor.LoadId)
                        ? factor with { LoadId = LedgeAlone.HalfOf(factor.LoadId, side) }
                        : factor)],
                    Alone = new LedgeAlone(side, eitherPresent)
                });
            }
        }

        return [..combinations, ..rows];
    }

    /// <summary>
    /// The source a load shares its permanent factor choice with: the joint grout, core fill and
    /// topping share the self-weight's.
    /// </summary>
    private static Guid SourceOf(Guid loadId)
    {
        // These loads share the self-weight's superior or inferior choice.
        if (loadId == MemberDefinition.JointGroutId || loadId == MemberDefinition.CoreFillId
            || loadId == MemberDefinition.ToppingWeightId)
        {
            return MemberDefinition.SelfWeightId;
        }

        return loadId;
    }

    private static Guid SourceOf(ActingLoad load, Stage stage, PermanentFactors permanentFactors)
    {
        var intrinsic = SourceOf(load.Id);
        // With per-load factors, for non-permanent loads, or for loads already tied to the
        // self-weight, torsion does not regroup the load.
        if (permanentFactors == PermanentFactors.PerLoad || load.Action is not LoadAction.Permanent || intrinsic == MemberDefinition.SelfWeightId)
        {
            return intrinsic;
        }

        // A permanent load that gives no torque chooses with the self-weight. If every torque
        // twists one way, it chooses with all loads twisting that way. Mixed signs give the load
        // its own choice.
        return TorqueSigns(load.In(stage).Pieces) switch
        {
            [] => MemberDefinition.SelfWeightId,
            [1] => TwistsOneWayId,
            [-1] => TwistsTheOtherWayId,
            _ => load.Id
        };
    }

    /// <summary>
    /// The distinct signs of the torques the load's eccentric pieces give the member: linear pieces
    /// evaluated at the ends of every span between their start and end points, point loads summed
    /// per position.
    /// </summary>
    private static int[] TorqueSigns(ImmutableArray<EccentricLoad> pieces)
    {
        var linear = pieces.Where(piece => piece.Load is BeamLoad.Linear).ToList();
        var eccentric = pieces.Where(piece => piece.Load is BeamLoad.Point).ToList();
        // Every linear start and end point becomes a breakpoint. Pieces over 0–4 m and 2–6 m give
        // breakpoints 0, 2, 4 and 6, so the spans are 0–2, 2–4 and 4–6.
        var peakColumns = linear.SelectMany(piece => new[] { ((BeamLoad.Linear)piece.Load).Start_m, ((BeamLoad.Linear)piece.Load).End_m })
            .Distinct().Order().ToList();
        var columns = peakColumns.Zip(peakColumns.Skip(1))
            .SelectMany(span => new[] { span.First, span.Second }
                .Select(x_m => linear.Sum(piece =>
                {
                    var trapezoid = (BeamLoad.Linear)piece.Load;
                    // A piece adds to a span only if it covers the whole span. Within a span each
                    // piece is linear, so evaluating both ends catches every sign the summed
                    // torque takes there.
                    return trapezoid.Start_m <= span.First && span.Second <= trapezoid.End_m
                        ? trapezoid.DownwardAt_kNPerM(x_m) * piece.Eccentricity_m
                        : 0;
                })))
            .Concat(eccentric.GroupBy(piece => ((BeamLoad.Point)piece.Load).X_m)
                .Select(at => at.Sum(piece => ((BeamLoad.Point)piece.Load).Downward_kN * piece.Eccentricity_m)))
            .Where(torque => Math.Abs(torque) > TorqueEpsilon_kNm);
        // Signs are distinct and sorted, so a load twisting both ways yields [-1, 1] and falls to
        // the default arm.
        return [..columns.Select(Math.Sign).Distinct().Order()];
    }

    /// <summary>
    /// Yields the combination once per choice of superior or inferior factor for every load with a
    /// factor pair: loads with the same source share a single bit and choose together. Single
    /// factors are identical in every permutation.
    /// </summary>
    private static IEnumerable<MemberCombination> EverySuperiorAndInferiorChoice(
        CombinationOfActions combination,
        IReadOnlyDictionary<Guid, LoadAction> actionOf,
        IReadOnlyDictionary<Guid, Guid> sourceOf)
    {
        var factors = combination.FactorsInTermOrder;
        var count = factors.Count;
        var controllers = new List<Guid>();
        var choiceBit = new int[count];
        var superior = new AppliedFactor[count];
        var inferior = new AppliedFactor[count];

        for (var i = 0; i < count; i++)
        {
            var factor = factors[i];
            superior[i] = new AppliedFactor(factor.LoadId, factor.Pair.Superior, false);
            if (factor.Pair.IsSingleFactor)
            {
                choiceBit[i] = -1;
                inferior[i] = superior[i];
            }
            else
            {
                // Bits are assigned in the order sources first appear in term order.
                var controller = sourceOf[factor.LoadId];
                var found = controllers.IndexOf(controller);
                if (found < 0)
                {
                    found = controllers.Count;
                    controllers.Add(controller);
                }

                choiceBit[i] = found;
                inferior[i] = new AppliedFactor(factor.LoadId, factor.Pair.Inferior, true);
            }
        }

        // Each distinct source doubles the rows. Self-weight with grout and topping, plus two
        // loads with their own sources, gives three sources and 2^3 = 8 rows. Bit k set means
        // source k takes its inferior factors.
        var permutations = 1 << controllers.Count;
        for (var permutation = 0; permutation < permutations; permutation++)
        {
            var permuted = new AppliedFactor[count];
            var accompanying = ImmutableArray.CreateBuilder<LoadAction>();
            var accompanyingLeftOut = ImmutableArray.CreateBuilder<LoadAction>();
            var allLeftOut = true;
            for (var i = 0; i < count; i++)
            {
                var bit = choiceBit[i];
                // Single factors have bit -1 and always take the superior value.
                var chosen = bit >= 0 && (permutation & (1 << bit)) != 0 ? inferior[i] : superior[i];
                permuted[i] = chosen;
                var present = Math.Abs(chosen.Factor) > 0.001;
                if (present)
                {
                    allLeftOut = false;
                }

                // Accompanying and LeftOut list each variable action once, and never the leading
                // load. Permanent loads and single-factor loads are not listed.
                if (bit >= 0 && chosen.LoadId != combination.LeadingVariableLoadId)
                {
                    var action = actionOf[chosen.LoadId];
                    if (action is not LoadAction.Permanent)
                    {
                        // An action can appear in both lists if one of its loads is present and
                        // another is left out.
                        var rides = present ? accompanying : accompanyingLeftOut;
                        if (!rides.Contains(action))
                        {
                            rides.Add(action);
                        }
                    }
                }
            }

            // A combination whose every factor is left out forms nothing.
            if (!allLeftOut)
            {
                yield return new MemberCombination(
                    combination.Equation,
                    combination.LeadingVariableLoadId,
                    combination.LeadingVariableLoadId is { } leadingVariableLoadId ? actionOf[leadingVariableLoadId] : null,
                    [..permuted])
                {
                    Accompanying = accompanying.ToImmutable(),
                    LeftOut = accompanyingLeftOut.ToImmutable()
                };
            }
        }
    }
}
