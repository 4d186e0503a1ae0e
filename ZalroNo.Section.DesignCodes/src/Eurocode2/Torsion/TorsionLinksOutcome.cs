using System.Diagnostics.CodeAnalysis;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The two deliberations of <see cref="Torsion.StatedLinks"/>: torsion reinforcement
/// <b>stated</b> on cover to cover, or the concrete <b>refusing</b> first.
/// </summary>
/// <remarks>
/// <para>
/// A discriminated record, not the carpet's <c>Option&lt;…&gt;</c>: when the answer is <i>no</i>
/// the outcome still carries the §6.3.2(1) reason it stopped, which a bare <i>none</i> discards and
/// a code-neutral <c>TorsionCapacityRefused</c> erased to "a torsion-capacity problem"
/// — and a <see cref="Stated"/> result carries the per-link pairing the capacity analysis spends, a
/// payload a <c>None</c> has nowhere to hold. Every consumer reads the outcome with one
/// <see cref="Match"/>, so adding a third deliberation is a compile error everywhere, not a
/// silently-ignored case.
/// </para>
/// <para>
/// The nested variants stay visible for <c>is</c> pattern matching and deconstruction —
/// what the serializers and their snapshot tests rely on.
/// </para>
/// </remarks>
public abstract record TorsionLinksOutcome : IEquatable<TorsionLinksOutcome>
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so Stated and
    /// TorsionRefused are the only variants Match has to handle. A new nested variant also needs
    /// its own arm in Match and a matching delegate parameter. Without that arm, the switch
    /// expression throws SwitchExpressionException at runtime for that variant instead of reaching
    /// a branch.
    /// </summary>
    private TorsionLinksOutcome()
    {
    }

    /// <summary>Runs the matching branch; <paramref name="stated"/> receives the <see cref="Stated"/> values.</summary>
    public T Match<T>(Func<Stated, T> stated, Func<TorsionRefused, T> torsionRefused) =>
        this switch
        {
            Stated values => stated(values),
            TorsionRefused refused => torsionRefused(refused),
        };

    /// <summary>The §8.1.3 reinforcement, stated on cover to cover (EC2 §9.2.3/§9.3.1 for beams).</summary>
    /// <param name="Result">The stated <c>A_sw</c>s and <c>A_sl</c> and the one stirrup diameter; <c>A_sw,min</c> and <c>A_sl,min</c> are not repeated here but reached through <see cref="Stated.Result"/>.<c>.Requirement</c>.</param>
    public sealed record Stated(TorsionLinksResult Result)
        : TorsionLinksOutcome;

    /// <summary>The §6.3.2(1) <c>(σ_cp/f_cd − 0.25)/0.5 ≥ 0.5</c> conjunct failed: the concrete refuses first.</summary>
    /// <param name="Refusal">The §6.3.2(1) reason, carried unreworded; callers read its <see cref="TorsionCapacityOutcome.AxialStressNotBelowFcd.Message"/>.</param>
    public sealed record TorsionRefused(TorsionCapacityOutcome.AxialStressNotBelowFcd Refusal)
        : TorsionLinksOutcome;
}
