using System.Diagnostics;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// The cap a nation places on the concrete strength substituted into the vertical-shear formulae
/// of <b>EN 1992-1-1 §§6.2.1 – 6.2.3</b>.
/// </summary>
/// <remarks>
/// <para>
/// A closed type because the choice is structural rather than numeric: either no cap applies,
/// or the concrete strength is capped at a stated value. The caller stays on the structure and
/// only the applied value reaches the branch.
/// </para>
/// </remarks>
public abstract record ShearConcreteStrengthLimit
{
    /// <summary>
    /// The private constructor closes the hierarchy to Unlimited and AtMost, which is what lets
    /// Apply rely on Match covering every case.
    /// </summary>
    private ShearConcreteStrengthLimit()
    { }

    /// <summary>
    /// The concrete strength the clause applies: <b>f<sub>ck</sub></b> as given, or the cap
    /// where that is lower.
    /// </summary>
    /// <param name="fck">The concrete characteristic cylinder strength.</param>
    public UnitsNet.Pressure Apply(UnitsNet.Pressure fck) =>
        Match(
            unlimited: () => fck,
            atMost: a => fck < a.Limit ? fck : a.Limit);

    /// <summary>No cap applies: every clause takes <b>f<sub>ck</sub></b> as given.</summary>
    public sealed record Unlimited : ShearConcreteStrengthLimit;

    /// <summary>
    /// The concrete strength is capped at <see cref="Limit"/>.
    /// </summary>
    /// <param name="Limit">The cap on <b>f<sub>ck</sub></b>.</param>
    public sealed record AtMost(UnitsNet.Pressure Limit) : ShearConcreteStrengthLimit;

    /// <summary>Runs the branch the limit holds, over every subtype at once.</summary>
    public T Match<T>(
        Func<T> unlimited,
        Func<AtMost, T> atMost) => this switch
        {
            Unlimited => unlimited(),
            AtMost a => atMost(a),

            _ => throw new UnreachableException()
        };
}
