using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// The splitting cover of a prestressed unit's strands — EN 1168 §4.3.1.2.2.
/// </summary>
public static class En1168SplittingCover
{
    /// <summary>The clause the limit is taken from.</summary>
    public const string Clause = "EN 1168 §4.3.1.2.2";

    /// <summary>
    /// c_min,sp = min(2.5ϕ, max(1.5ϕ, 7.5ϕ − 2s)). <paramref name="nearestSpacing"/> is the clear
    /// spacing s to the nearest strand; null stands for the prescriptive case, where the
    /// limit is 1.5ϕ.
    /// </summary>
    public static CalcValue<Length> For(Length strandDiameter, Length? nearestSpacing)
    {
        var phi = Expr.Var("\\phi", strandDiameter.Millimeters, "mm")
            with
        { Label = "strand diameter" };
        // Closer strands need more cover. ϕ 12.5 with s = 35 gives 93.75 − 70 = 23.75 mm, which
        // lies between 18.75 and 31.25. At s ≥ 3ϕ the floor 1.5ϕ holds, at s ≤ 2.5ϕ the ceiling
        // 2.5ϕ. Null takes the floor.
        Expr limit = nearestSpacing is Length s
            ? Expr.Clamp(
                    7.5 * phi - 2 * (Expr.Var("s", s.Millimeters, "mm") with { Label = "spacing to the nearest strand" }),
                    1.5 * phi, 2.5 * phi)
            : 1.5 * phi;
        return (Expr.Step("c_min,sp", limit, "Splitting cover",
            UnitConversion.Millimeters) with { EurocodeRef = Clause })
            .AsCalcValue<Length>();
    }
}
