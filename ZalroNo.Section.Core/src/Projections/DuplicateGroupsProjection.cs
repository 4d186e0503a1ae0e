/*
 * Finds design-force rows that share a limit state and have equal forces once each component is
 * snapped to a tolerance grid. The first row in each group is kept and the rest are duplicates.
 * Create recomputes only when the state changes, shares one computation among subscribers and
 * replays the latest result to late subscribers.
 */
using System.Collections.Immutable;
using System.Reactive.Linq;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Common;

namespace ZalroNo.Section.Core.Projections;

internal static class DuplicateGroupsProjection
{
    /// <summary>
    /// Forces are divided by this value and rounded. For example, 12.34562 → 123456.2 → 123456, and
    /// 12.34558 → 123455.8 → 123456, so both rows get the same key.
    /// </summary>
    internal const double Tolerance = 1e-4;

    public static ImmutableList<DesignForceDuplicateGroup> Compute(LoadCombinationsState state)
    {
        using (PerformanceLogger.Time($"{nameof(DuplicateGroupsProjection)}.{nameof(Compute)}", $"totalItems={state.Items.Count}"))
        {
            // Only direct-force rows are compared; other rows never appear in a group.
            return [.. Group(
                    state.Items.Where(x => x.IsDirectForce),
                    s => (s.LimitState, ForceKey.Of(s)))
                .Select(g => new DesignForceDuplicateGroup(g.Keeper, g.Duplicates))];
        }
    }

    /// <summary>
    /// GroupBy keeps input order, so the keeper is the earliest row. Groups with a single row are
    /// dropped.
    /// </summary>
    internal static IEnumerable<(T Keeper, ImmutableList<T> Duplicates)> Group<T, TKey>(IEnumerable<T> rows, Func<T, TKey> key) =>
        rows
            .GroupBy(key)
            .Select(g => (Keeper: g.First(), Duplicates: g.Skip(1).ToImmutableList()))
            .Where(g => g.Duplicates.Count > 0);

    public static IObservable<ImmutableList<DesignForceDuplicateGroup>> Create(IObservable<LoadCombinationsState> states) =>
        states
            .DistinctUntilChanged()
            .Select(Compute)
            .Replay(1)
            .RefCount();

    internal readonly record struct ForceKey(long N, long Mx, long My, long Vx, long Vy, long T)
    {
        public static ForceKey Of(LoadCombinationState s) => Of(s.N_kN, s.Mx_kNm, s.My_kNm, s.Vx_kN, s.Vy_kN, s.T_kNm);

        public static ForceKey Of(BasicLoadState s) => Of(s.N_kN, s.Mx_kNm, s.My_kNm, s.Vx_kN, s.Vy_kN, s.T_kNm);

        static ForceKey Of(double n, double mx, double my, double vx, double vy, double t) =>
            new ForceKey(Quantize(n), Quantize(mx), Quantize(my), Quantize(vx), Quantize(vy), Quantize(t));

        /// <summary>
        /// Math.Round defaults to rounding halves to even, so a value of exactly 0.5 steps rounds
        /// to 0.
        /// </summary>
        static long Quantize(double v) => (long)Math.Round(v / Tolerance);
    }
}
