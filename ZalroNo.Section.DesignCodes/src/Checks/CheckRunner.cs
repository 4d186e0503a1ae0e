/*
 * Ranks a check's design cases to find the governing one and turns it into a result row. Every
 * public ranking method funnels into RankCore, which walks the cases in order and skips those the
 * context does not rank. It evaluates each remaining case through Evaluate, so calculator
 * exceptions surface as CheckFaultedException, records each utilisation on the context, and keeps
 * whichever case outranks the current best. RankToRow also catches grout non-convergence per case
 * and reports those cases as withheld, either beside the row or in place of it.
 */
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

internal static class CheckRunner<TInput, TCase>
    where TInput : ICheckInput<TCase>
    where TCase : class, IDesignCase
{
    public static DesignCheckResult RankToRow<TResult>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, TResult> evaluate,
        string unresolvedCaveat,
        string? detailNote = null,
        CancellationToken ct = default)
        where TResult : class, IPopupDesignResult
    {
        var groutWithheld = new List<string>();
        var pick = RankCore<TResult>(ctx, cases,
            lc => { var r = WhereTheGroutSettles(evaluate, groutWithheld)(lc);
                    return r is null ? null : (r, r.UtilizationRatio); },
            GoverningPick.FirstEvaluated,
            ByScalar,
            ct);
        var grout = GroutWithheld(groutWithheld);
        if (grout is not null)
        {
            // No case governed, but some were withheld: the withheld list replaces the row, and
            // unresolvedCaveat goes unused on this path.
            if (pick is null)
                return ctx.CouldNotEvaluate("-", Guid.Empty, grout.Caveat, codePrescribedHasCombinations: false, popup: null, detailNote,
                           evaluatedCombination: null, codePrescribedLimitState: null) with
                { Withheld = grout };
            return ctx.BesideWithheld(
                ctx.Row(pick.Value.Utilization, pick.Value.Case.Name, pick.Value.Case.Id, pick.Value.Payload, detailNote),
                grout,
                () => ctx.CouldNotEvaluate("-", Guid.Empty, grout.Caveat, codePrescribedHasCombinations: false, popup: null, detailNote,
                          evaluatedCombination: null, codePrescribedLimitState: null) with
                      { Withheld = grout });
        }
        // Nothing was withheld and nothing was picked, for example when every evaluated
        // utilisation was zero under FirstEvaluated.
        if (pick is null) return ctx.NothingToCheck(unresolvedCaveat);
        return ctx.Row(pick.Value.Utilization, pick.Value.Case.Name, pick.Value.Case.Id, pick.Value.Payload, detailNote);
    }

    /// <summary>
    /// Returning default yields null for the class results RankToRow uses, and RankCore treats null
    /// as not evaluated. Names are appended in evaluation order, one entry for each case that
    /// throws.
    /// </summary>
    public static Func<TCase, TResult> WhereTheGroutSettles<TResult>(Func<TCase, TResult> evaluate,
        ICollection<string> withheldCaseNames)
        => lc =>
        {
            try { return evaluate(lc); }
            catch (GroutCrackingDidNotSettleError) { withheldCaseNames.Add(lc.Name); return default!; }
        };

    /// <summary>
    /// An empty list gives null rather than an empty WithheldCases, so callers test for null. Each
    /// name keeps its order, and every name gets the same uncracked non-convergence outcome.
    /// </summary>
    public static WithheldCases? GroutWithheld(IReadOnlyCollection<string> withheldCaseNames)
        => withheldCaseNames.Count > 0
            ? new WithheldCases([.. withheldCaseNames.Select(name =>
                (name, (SlsCaseOutcome.Withheld)new SlsCaseOutcome.Withheld.WithheldUncrackedNonConvergence()))])
            : null;

    public static DesignCheckResult RankToRowRequired<TResult>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, TResult> evaluate,
        string? detailNote = null,
        CancellationToken ct = default)
        where TResult : class, IPopupDesignResult
    {
        var pick = RankCore<TResult>(ctx, cases,
            lc => { var r = evaluate(lc); return r is null ? null : (r, r.UtilizationRatio); },
            GoverningPick.FirstEvaluated, ByScalar, ct);

        // Unlike RankToRow, a missing pick here is a broken invariant rather than a
        // nothing-to-check row.
        if (pick is null)
            throw new InvalidOperationException($"{ctx.Type} governing case unresolved despite an evaluated case being expected; invariant violated.");

        return ctx.Row(pick.Value.Utilization, pick.Value.Case.Name, pick.Value.Case.Id, pick.Value.Payload, detailNote);
    }

    /// <summary>
    /// A utilisation of exactly 1.0 is not a fail, and neither is a null pick.
    /// </summary>
    public static bool IsAProvenFail<TPayload>(
        (TCase Case, double Utilization, TPayload Payload)? pick)
        => pick is { Utilization: > 1.0 };

    public static (TCase Case, double Utilization)? Rank(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, double?> rankingUtilization,
        GoverningPick pick,
        CancellationToken ct = default)
    {
        // The utilisation doubles as its own payload, which is dropped on return.
        var result = RankCore<double>(ctx, cases,
            lc => rankingUtilization(lc) is double d ? (d, d) : null,
            pick, ByScalar, ct);
        return result is { } r ? (r.Case, r.Utilization) : null;
    }

    public static (TCase Case, double Utilization, TState State)? RankCarrying<TState>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, (TState State, double Utilization)?> evaluate,
        GoverningPick pick,
        CancellationToken ct = default)
        where TState : struct
        => RankCore<TState>(ctx, cases, evaluate, pick, ByScalar, ct);

    public static (TCase Case, double Utilization, TPayload Payload)? Rank<TPayload>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, TPayload?> evaluate,
        GoverningPick pick,
        CancellationToken ct = default)
        where TPayload : class, IPopupDesignResult
        => RankCore<TPayload>(ctx, cases,
            lc => evaluate(lc) is { } p ? (p, p.UtilizationRatio) : null,
            pick, ByScalar, ct);

    /// <summary>
    /// The returned utilisation is the chosen payload's own ratio, not necessarily the largest.
    /// Outranking needs a strictly greater key, so on equal keys the earlier case keeps governing.
    /// </summary>
    public static (TCase Case, double Utilization, TPayload Payload)? RankBy<TPayload, TKey>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, TPayload?> evaluate,
        Func<TPayload, TKey> governingKey,
        CancellationToken ct = default)
        where TPayload : class, IPopupDesignResult
        where TKey : IComparable<TKey>
        => RankCore<TPayload>(ctx, cases,
            lc => evaluate(lc) is { } p ? (p, p.UtilizationRatio) : null,
            // The key ranks, not the utilisation: a built result stands even at zero (a §7.3.2
            // case owing the minimum under a k_c of 0 owes a nil force, and passes).
            GoverningPick.WorstAmongEvaluated,
            (candidate, governing) => governingKey(candidate.Payload).CompareTo(governingKey(governing.Payload)) > 0,
            ct);

    /// <summary>
    /// The strict comparison keeps the earlier case on ties: with 0.4, 0.4 and 0.7, the first 0.4
    /// governs until 0.7 replaces it.
    /// </summary>
    private static bool ByScalar<TPayload>((TPayload Payload, double Utilization) candidate, (TPayload Payload, double Utilization) governing)
        => candidate.Utilization > governing.Utilization;

    private static (TCase Case, double Utilization, TPayload Payload)? RankCore<TPayload>(
        CheckContext<TInput, TCase> ctx,
        IReadOnlyList<TCase> cases,
        Func<TCase, (TPayload Payload, double Utilization)?> evaluate,
        GoverningPick pick,
        Func<(TPayload Payload, double Utilization), (TPayload Payload, double Utilization), bool> outranks,
        CancellationToken ct)
    {
        // A null best means no case has been picked yet, and bestResult holds nothing meaningful
        // until then.
        TCase best = null!; (TPayload Payload, double Utilization) bestResult = default!;

        foreach (var lc in cases)
        {
            ct.ThrowIfCancellationRequested();
            if (!ctx.Ranks(lc)) continue;

            if (Evaluate(ctx.Type, lc, evaluate) is not { } evaluated) continue;
            var (tuple, a) = evaluated;
            // NaN compares false in ByScalar and would silently never govern, so it aborts the
            // check instead.
            if (double.IsNaN(a))
                throw new CheckFaultedException(ctx.Type, new InvalidOperationException($"{ctx.Type} ranking utilization evaluated to NaN for load case '{lc.Name}'; calculator invariant violated."));

            // This is recorded for every evaluated case, including those that do not govern.
            ctx.Rich.SetRankingUtilization(ctx.Type, lc.Id, a);

            // For the first candidate, FirstEvaluated accepts only a positive utilisation. So 0,
            // 0.4, 0.7 picks 0.4 and then 0.7, while all zeros (or negatives) yield null.
            // WorstAmongEvaluated accepts any value. Every later candidate goes through outranks
            // instead.
            if (best is null
                ? pick == GoverningPick.WorstAmongEvaluated || a > 0
                : outranks((tuple, a), bestResult))
            {
                best = lc; bestResult = (tuple, a);
            }
        }

        return best is null ? null : (best, bestResult.Utilization, bestResult.Payload);
    }

    internal static TResult Evaluate<TArg, TResult>(
        DesignCheckType check, TArg argument, Func<TArg, TResult> evaluate)
    {
        try
        {
            // The probe runs inside the try, so an exception it throws is wrapped exactly like one
            // from the evaluator.
            CheckEvaluationProbe.Evaluating.Value?.Invoke(check);
            return evaluate(argument);
        }
        catch (Exception ex) when (ex is not OperationCanceledException and not CheckFaultedException)
        {
            // Cancellation passes through untouched, and an existing CheckFaultedException is not
            // wrapped a second time.
            throw new CheckFaultedException(check, ex);
        }
    }
}
