/*
 * Searches for design changes that make one failing design check pass without making any other
 * check worse. It verifies the unchanged state once as a baseline, then walks the candidate steps
 * of each lever kind listed for the check. Each changed state is re-verified through TryAsync, and
 * every trial is recorded and reported. A passing step becomes a lever carrying its quantity
 * deltas against the baseline takeoff, and the levers found are ordered by added carbon or by
 * kind. A stop requested through the stop's token ends the search, and the levers found before it
 * are still returned.
 */
using System.Collections.Immutable;
using System.Runtime.InteropServices;
using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Services.FixLevers;

public sealed class FixLeverService : IFixLeverService
{
    /// <summary>
    /// Runs the verifications, both the baseline and every trial.
    /// </summary>
    private IDesignCheckService designChecks;
    /// <summary>
    /// Supplies the current criteria from which material rates, and so carbon and cost, are
    /// resolved.
    /// </summary>
    private IDesignCriteriaDefaults criteriaDefaults;
    /// <summary>
    /// Two quantities differing by no more than this are reported as unchanged.
    /// </summary>
    private const double NoChange = 1e-09;
    public FixLeverService(IDesignCheckService checks, IDesignCriteriaDefaults criteria)
    {
        designChecks = checks;
        criteriaDefaults = criteria;
    }
    /// <summary>
    /// Returns a distinct run result for each early exit, in this order: no kinds for the row, a
    /// prestressed section, a stop during the baseline, no section, and a row that is not failing
    /// on its utilization. Otherwise it returns Ran, which still carries the levers found if a stop
    /// ends the search part way.
    /// </summary>
    public async System.Threading.Tasks.Task<FixLeverRun> ProposeFixLeversAsync(ApplicationState state, DesignCheckType row, IProgress<LeverTrial>? verified, EngineerStop? stoppedBy)
    {
        // No stop given: a stop that is never requested.
        var stop = stoppedBy ?? EngineerStop.None;
        ImmutableArray<LeverKind>? found = FixLeverKinds.Table.For(row);
        if (!found.HasValue)
        {
            return new FixLeverRun.NoLeversForThisCheck(row);
        }
        ImmutableArray<LeverKind> kinds = found.Value;
        // Any nonzero strand count ends the search before any verification is run.
        if (state.Prestressing.StrandCount != 0)
        {
            return FixLeverRun.NotForPrestressedSections.Instance;
        }
        // The same SLS cases are reused for the baseline and every trial, so all verifications are
        // judged against the same load cases.
        ImmutableList<SlsStressCase> slsCases = DesignVerification.SlsCases(state);
        DesignCheckRun run;
        try
        {
            run = await DesignVerification.RunAsync(designChecks, state, slsCases, stop.Token);
        }
        catch (OperationCanceledException) when (stop.Requested)
        {
            return FixLeverRun.StoppedBeforeBaseline.Instance;
        }
        DesignCheckRun baseline = run;
        if (baseline == null)
        {
            return FixLeverRun.NoSectionToCheck.Instance;
        }
        DesignCheckResult failing = RowOf(baseline, row);
        // A row that is absent, not failing, or failing for a reason other than its utilization
        // has no ratio for the ladder comparison below to work with, so no search is made.
        if (failing == null || failing.Status != DesignCheckStatus.Fail || !DesignCheckNarrativeProjection.IsJudgedOnItsUtilization(failing))
        {
            return new FixLeverRun.RowNotFailing(row, failing);
        }
        QuantityTakeoff baselineTakeoff = LeverTakeoff.Of(state);
        ImmutableArray<FixLever>.Builder levers = ImmutableArray.CreateBuilder<FixLever>();
        ImmutableArray<LeverTrial>.Builder tried = ImmutableArray.CreateBuilder<LeverTrial>();
        LeverRunEnd end = LeverRunEnd.Finished.Instance;
        try
        {
            foreach (LeverKind kind in kinds)
            {
                // Each kind adds at most one lever before moving on, so this caps the result at
                // four levers, and later kinds are never tried.
                if (levers.Count == 4)
                {
                    break;
                }
                // Each kind's ladder starts from the baseline ratio of the failing row.
                double previous = Ratio(failing);
                // At most six steps of each kind are tried.
                foreach (LeverStep step in kind.Steps(state).Take(6))
                {
                    stop.Token.ThrowIfCancellationRequested();
                    TrialVerdict trial = await TryAsync(step.Changed, row, baseline, slsCases, stop.Token);
                    LeverTrial record = new LeverTrial(step.Change, step.Changed, trial);
                    tried.Add(record);
                    verified?.Report(record);
                    if (trial is TrialVerdict.StillFails f)
                    {
                        DesignCheckResult still = f.Row;
                        // On a one-ladder kind, a step that does not lower the ratio ends that
                        // kind. For example, a baseline of 1.30 followed by 1.15 and then 1.20
                        // stops after the third step, because 1.20 ≥ 1.15.
                        if (kind.IsOneLadder && Ratio(still) >= previous)
                        {
                            break;
                        }
                    }
                    if (trial is TrialVerdict.Passes p)
                    {
                        QuantityTakeoff afterTakeoff = LeverTakeoff.Of(step.Changed);
                        // The final flag marks a step that turned a pattern reinforcement layout
                        // into an explicit one.
                        levers.Add(new FixLever(step.Change, step.Changed, p.Row, p.Run, afterTakeoff, Deltas(state, baselineTakeoff, step.Changed, afterTakeoff), state.Reinforcement.Layout is ReinforcementLayout.Pattern && step.Changed.Reinforcement.Layout is ReinforcementLayout.Explicit));
                        break;
                    }
                    if (trial is TrialVerdict.StillFails failed)
                    {
                        previous = Ratio(failed.Row);
                    }
                }
            }
        }
        catch (OperationCanceledException) when (stop.Requested)
        {
            end = LeverRunEnd.Stopped.Instance;
        }
        (ImmutableArray<FixLever> ordered, LeverOrder order) = Ordered(levers.ToImmutable());
        return new FixLeverRun.Ran(row, baseline, baselineTakeoff, ordered, tried.ToImmutable(), order, end);
    }
    /// <summary>
    /// A lever that changed material but has no carbon figure cannot be ranked by carbon, so the levers keep the order of their kinds and
    /// the order names that lever's change. Otherwise the levers are ordered by the carbon they add, a lever without a carbon delta counting as none.
    /// </summary>
    private static (ImmutableArray<FixLever>, LeverOrder) Ordered(ImmutableArray<FixLever> levers)
    {
        // Only levers with at least one delta are checked, so a lever that changed no quantity
        // never forces ordering by kind.
        FixLever unpriced = levers.FirstOrDefault(l => l.DeltaOf(LeverQuantity.Co2.Instance) == null && !IsWithoutMaterialChange(l));
        if (unpriced != null)
        {
            return (levers, new LeverOrder.ByKind(unpriced.Change));
        }
        // The sort is ascending and stable, so carbon savings come first. For example, added
        // carbon of +3, none and −1 orders as −1, none (taken as 0), then +3.
        ImmutableArray<FixLever> ordered = ImmutableCollectionsMarshal.AsImmutableArray(levers.OrderBy((FixLever l) => l.DeltaOf(LeverQuantity.Co2.Instance)?.Added.Value ?? 0.0).ToArray());
        return (ordered, LeverOrder.ByAddedCo2.Instance);
    }
    private static bool IsWithoutMaterialChange(FixLever lever)
    {
        return lever.Deltas.IsEmpty;
    }
    private ImmutableArray<LeverDelta> Deltas(ApplicationState before, QuantityTakeoff beforeTakeoff, ApplicationState after, QuantityTakeoff afterTakeoff)
    {
        MaterialRateResolution beforeRates = RatesOf(before);
        MaterialRateResolution afterRates = RatesOf(after);
        var tuples = new (LeverQuantity, CalcExpr?, CalcExpr?)[]
        {
            (LeverQuantity.SteelMass.Instance, beforeTakeoff.SteelMassPerMetre, afterTakeoff.SteelMassPerMetre),
            (LeverQuantity.ConcreteVolume.Instance, beforeTakeoff.ConcreteVolumePerMetre, afterTakeoff.ConcreteVolumePerMetre),
            (LeverQuantity.Co2.Instance, DesignObjective.MinimumCo2.Price(beforeTakeoff, beforeRates), DesignObjective.MinimumCo2.Price(afterTakeoff, afterRates)),
            (LeverQuantity.Cost.Instance, DesignObjective.MinimumCost.Price(beforeTakeoff, beforeRates), DesignObjective.MinimumCost.Price(afterTakeoff, afterRates))
        };
        // A quantity appears only if both sides are known and they differ by more than NoChange.
        // The delta is after minus before, so steel mass going from 10.0 to 12.5 gives +2.5, with
        // its expression subtracted the same way.
        return ImmutableCollectionsMarshal.AsImmutableArray((from p in tuples
            where p.Item2 != null && p.Item3 != null && Math.Abs(p.Item3.Value.Value - p.Item2.Value.Value) > NoChange
            select new LeverDelta(p.Item1, new CalcExpr(p.Item3.Value.Expr - p.Item2.Value.Expr, p.Item3.Value.Value - p.Item2.Value.Value))).ToArray());
    }
    private MaterialRateResolution RatesOf(ApplicationState state)
    {
        // Rates come from the current criteria defaults together with the state's own concrete
        // rates and its concrete and steel grade names, so a step that changes a grade can change
        // the rates as well as the quantities.
        return DesignCriteriaResolver.ResolveRates(criteriaDefaults.Current, state.ConcreteRates, state.Concrete.Grade.Name, state.Steel.Grade.Name);
    }
    private async System.Threading.Tasks.Task<TrialVerdict> TryAsync(ApplicationState changed, DesignCheckType row, DesignCheckRun baseline, ImmutableList<SlsStressCase> slsCases, CancellationToken ct)
    {
        DesignCheckRun run = await DesignVerification.RunAsync(designChecks, changed, slsCases, ct);
        if (run == null)
        {
            return TrialVerdict.NoSection.Instance;
        }
        DesignCheckResult result = RowOf(run, row);
        if (result == null)
        {
            return TrialVerdict.RowGone.Instance;
        }
        // A warning on the target row also counts as still failing, since only Pass goes on to the
        // wider check.
        if (result.Status != DesignCheckStatus.Pass)
        {
            return new TrialVerdict.StillFails(result);
        }
        // The step is accepted only if no other row got worse compared with the baseline.
        DesignCheckResult broken = FirstBrokenRow(baseline, run);
        if (broken == null)
        {
            return new TrialVerdict.Passes(result, run);
        }
        return new TrialVerdict.BreaksARow(result, broken);
    }
    private static double Ratio(DesignCheckResult row)
    {
        return row.Utilization switch
        {
            RowUtilization.Measured m => m.Ratio,
            RowUtilization.Unbounded => double.PositiveInfinity,
        };
    }
    /// <summary>
    /// A mode not selected yields no result, so an absent row is reported as such rather than as a broken one.
    /// </summary>
    private static DesignCheckResult RowOf(DesignCheckRun run, DesignCheckType row)
    {
        return run.Results.FirstOrDefault((DesignCheckResult r) => r.CheckType == row && r.IsActivated);
    }
    /// <summary>
    /// A row breaks when it fails where it did not fail before, or falls from a pass to a warning. A row that was already failing cannot newly break.
    /// </summary>
    private static DesignCheckResult FirstBrokenRow(DesignCheckRun baseline, DesignCheckRun changed)
    {
        // Only activated rows of the changed run are examined. A row with no activated counterpart
        // in the baseline has a null before status, so it breaks only by failing.
        return Enumerable.FirstOrDefault(changed.Results.Where(r => r.IsActivated), (DesignCheckResult after) =>
        {
            DesignCheckStatus? before = RowOf(baseline, after.CheckType)?.Status;
            // This also excludes the target row itself, because the search runs only when that row
            // failed in the baseline.
            if (before == DesignCheckStatus.Fail)
            {
                return false;
            }
            if (after.Status == DesignCheckStatus.Fail)
            {
                return true;
            }
            return before == DesignCheckStatus.Pass && after.Status == DesignCheckStatus.Warning;
        });
    }
}
