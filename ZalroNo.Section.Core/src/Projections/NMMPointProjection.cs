/*
 * Turns each load combination's cached forces into one (N, Mx, My) point in kN and kNm, so the
 * combinations can be plotted against the section's interaction envelope. Compute walks the
 * combinations in their given order. Non-SLS combinations on a known section are first passed
 * through the ULS design-action rules and then, if one is recorded, through the bending-floor
 * sense for that case. Create wraps the same calculation in an observable that recomputes only
 * when the inputs change and shares the latest list with every subscriber.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ReactiveUI;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Combination outcomes as (N, Mx, My) points — the M-/N envelope.
/// </summary>
public static class NMMPointProjection
{
    public static ImmutableList<NMMPoint> Compute(NMMPointInputs inputs)
        => Compute(inputs, inputs.GetAllLoadCombinationsWithResults());

    private static ImmutableList<NMMPoint> Compute(NMMPointInputs inputs,
        ImmutableList<LoadCombinationState> loadCases)
    {
        using var time = PerformanceLogger.Time(
            "NMMPointProjection.Compute",
            $"combos={inputs.LoadCombinations.Items.Count}");

        // Yields exactly one point per combination, in the same order as loadCases.
        return [.. loadCases.Select(lc =>
        {
            var a = DesignActions.For(lc.CachedForces, inputs.MemberType);
            // SLS combinations, and any combination while no section is set, keep the raw design
            // actions without the ULS adjustment.
            if (!lc.LimitState.IsSls() && inputs.Section is not null)
            {
                var u = UlsDesignActions.For(a, inputs.Section, inputs.MemberType, inputs.MinimumEccentricityMode);
                // When BendingFloorSenses has no entry for this case id, the sense is null and
                // ReportedArm returns u unchanged.
                var r = ReportedArm(u, inputs.BendingFloorSenses.TryGetValue(lc.Id, out var s) ? s : null);
                return new NMMPoint(
                    lc.Id, lc.Name, lc.LimitState,
                    r.N.Kilonewtons,
                    r.Mx.KilonewtonMeters,
                    r.My.KilonewtonMeters);
            }
            return new NMMPoint(lc.Id, lc.Name, lc.LimitState,
                a.N.Kilonewtons, a.Mx.KilonewtonMeters, a.My.KilonewtonMeters);
        })];
    }

    /// <summary>
    /// ArmIn may return null for a sense, and then the unadjusted actions are reported instead.
    /// </summary>
    public static UlsDesignActions ReportedArm(UlsDesignActions actions,
                                               MinimumMomentSense? reportedSense)
        => reportedSense is { } sense
            ? actions.ArmIn(sense) ?? actions
            : actions;
    
    /// <summary>
    /// Returns null when there is no run or when the run recorded no sense for this case.
    /// </summary>
    public static MinimumMomentSense? ReportedSense(DesignCheckRun? run, Guid caseId)
        => run is not null && run.Rich.BendingFloorSenses.TryGetValue(caseId, out var sense)
            ? sense
            : null;
    
    public static IObservable<ImmutableList<NMMPoint>> Create(IObservable<NMMPointInputs> inputs)
    {
        // One memo per Create call, reused by every emission of the returned stream.
        var generated = new CombinationProjection.ExpansionMemo();
        return inputs.DistinctUntilChanged()
            .Select(i => Compute(i, i.GetAllLoadCombinationsWithResults(generated.CasesFor(i.Generated))))
            .DistinctUntilChanged(SequenceComparer.Instance)  // unchanged result → no spurious re-render/polygon rebuild
            .Replay(1)
            .RefCount();
    }

    public static IEqualityComparer<ImmutableList<NMMPoint>> ForcesComparer => NameBlindComparer.Instance;

    private sealed class SequenceComparer : IEqualityComparer<ImmutableList<NMMPoint>>
    {
        public static readonly SequenceComparer Instance = new();
        public bool Equals(ImmutableList<NMMPoint>? x, ImmutableList<NMMPoint>? y)
            => ReferenceEquals(x, y) || (x is not null && y is not null && x.SequenceEqual(y));
        /// <summary>
        /// The hash is constant, so equality rests entirely on Equals.
        /// </summary>
        public int GetHashCode(ImmutableList<NMMPoint> obj) => 0;
    }

    /// <summary>
    /// Compares the M/N envelope while ignoring the point's Name, since combos named
    /// with localized text would otherwise defeat sequence equality on every culture switch.
    /// </summary>
    private sealed class NameBlindComparer : IEqualityComparer<ImmutableList<NMMPoint>>
    {
        public static readonly NameBlindComparer Instance = new();
        public bool Equals(ImmutableList<NMMPoint>? x, ImmutableList<NMMPoint>? y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x is null || y is null || x.Count != y.Count)
                return false;
            for (var i = 0; i < x.Count; i++)
            {
                var a = x[i];
                var b = y[i];
                // Name is left out of the comparison, and the forces are compared by exact
                // equality, so any change in value counts as a difference.
                if (a.Id != b.Id
                    || a.LimitState != b.LimitState
                    || a.N_kN != b.N_kN
                    || a.Mx_kNm != b.Mx_kNm
                    || a.My_kNm != b.My_kNm)
                    return false;
            }
            return true;
        }
        public int GetHashCode(ImmutableList<NMMPoint> obj) => 0;
    }
}
