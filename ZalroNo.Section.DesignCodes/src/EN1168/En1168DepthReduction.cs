using UnitsNet;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// EN 1168 §4.3.3.2.2.1 — the shear strength reduction of deep prestressed hollow-core floor units.
/// </summary>
public static class En1168DepthReduction
{
    /// <summary>The EN 1168 factor — 0.9, a 10 % reduction.</summary>
    public const double Factor = 0.9;

    /// <summary>The depth above which the reduction applies — strictly above.</summary>
    public static readonly Length Threshold = Length.FromMillimeters(450);

    /// <summary><c>k_h</c> for a unit of depth <paramref name="h"/>: 0.9 for <c>h</c> strictly above
    /// 450 mm, null otherwise.</summary>
    public static Var? FactorFor(Length h) => h > Threshold
        ? Expr.Var("k_h", Factor) with
        {
            Label = "deep unit reduction factor",
            Annotation = "EN 1168 §4.3.3.2.2.1",
            Explanation = "Shear strength reduced by 10 % for $h$ > 450 mm."
        }
        : null;

    /// <summary>The unit shear strength with its governing reduction applied.</summary>
    public static Expr Reduce(Expr shearStrength, Length? hollowCoreDepth)
    {
        // With no depth given there is no reduction, and the strength is returned unchanged.
        if (hollowCoreDepth is not Length h) return shearStrength;
        // Only depths strictly above 450 mm are reduced, so a 450 mm unit keeps its full strength.
        // A 500 mm unit turns 100 kN into 0.9 · 100 = 90 kN.
        return FactorFor(h) is Var k ? k * shearStrength : shearStrength;
    }
}
