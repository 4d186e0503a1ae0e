using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The pointwise MIN / MAX of every constituent combination's
/// <see cref="CombinationForceRange"/> for one equation.
/// </summary>
/// <remarks>
/// Units: forces kN, moments kNm.
/// </remarks>
public sealed record EquationForceRange
{
    public required double N_max_kN { get; init; }

    public required double N_min_kN { get; init; }

    public required double Mx_max_kNm { get; init; }

    public required double Mx_min_kNm { get; init; }

    public required double My_max_kNm { get; init; }

    public required double My_min_kNm { get; init; }

    public required double Vx_max_kN { get; init; }

    public required double Vx_min_kN { get; init; }

    public required double Vy_max_kN { get; init; }

    public required double Vy_min_kN { get; init; }

    public required double T_max_kNm { get; init; }

    public required double T_min_kNm { get; init; }

    /// <summary>
    /// The hull over the constituent combinations of one equation key —
    /// the envelope of every present per-combination range, or <c>null</c> when
    /// none has data (nothing to hull).
    /// </summary>
    public static EquationForceRange Over(IReadOnlyList<EnvelopeCombinationRow> combinations)
    {
        // OfType drops combinations whose Range is null, so those without data neither count nor
        // contribute zeros to the bounds.
        List<CombinationForceRange> present = combinations
            .Select(c => c.Range)
            .OfType<CombinationForceRange>()
            .ToList();
        // Max and Min throw on an empty sequence, so the no-data case must return null before
        // them.
        if (present.Count == 0)
        {
            return null;
        }

        // Each bound is taken on its own, so one result can mix combinations: N_max 120 and 80
        // with N_min -30 and -50 gives 120 and -50.
        return new EquationForceRange
        {
            N_max_kN = present.Max(r => r.N_max_kN),
            N_min_kN = present.Min(r => r.N_min_kN),
            Mx_max_kNm = present.Max(r => r.Mx_max_kNm),
            Mx_min_kNm = present.Min(r => r.Mx_min_kNm),
            My_max_kNm = present.Max(r => r.My_max_kNm),
            My_min_kNm = present.Min(r => r.My_min_kNm),
            Vx_max_kN = present.Max(r => r.Vx_max_kN),
            Vx_min_kN = present.Min(r => r.Vx_min_kN),
            Vy_max_kN = present.Max(r => r.Vy_max_kN),
            Vy_min_kN = present.Min(r => r.Vy_min_kN),
            T_max_kNm = present.Max(r => r.T_max_kNm),
            T_min_kNm = present.Min(r => r.T_min_kNm),
        };
    }
}
