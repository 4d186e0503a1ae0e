using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;

using static ZalroNo.Section.DomainObjects.Expressions.Expr;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Prestress;

/// <summary>
/// The upper and lower characteristic prestressing forces of EN 1992-2 §5.10.9, drawn for the
/// reports: the mean prestressing force scaled by the National Annex factors. The prestress
/// verification checks the stresses they produce; these pieces let the reports show where those
/// forces came from.
/// </summary>
public static class CharacteristicPrestress
{
    /// <summary>The upper factor r,sup, by tendon type.</summary>
    public static Expr RSup(IEurocode2NationalAnnex na, bool postTensionedBonded)
        => Factor("r_sup", "upper prestress factor",
            postTensionedBonded ? na.UpperPrestressFactor.PostTensionedBonded : na.UpperPrestressFactor.PreTensionedOrUnbonded,
            postTensionedBonded);

    /// <summary>The lower factor r,inf, by tendon type.</summary>
    public static Expr RInf(IEurocode2NationalAnnex na, bool postTensionedBonded)
        => Factor("r_inf", "lower prestress factor",
            postTensionedBonded ? na.LowerPrestressFactor.PostTensionedBonded : na.LowerPrestressFactor.PreTensionedOrUnbonded,
            postTensionedBonded);

    /// <summary>P,k,sup = r,sup × Pm,t (EC2 Eq. 5.47).</summary>
    public static StepExpr Upper(IEurocode2NationalAnnex na, bool postTensionedBonded, MeanPrestressForce mean)
        => Step("P_k,sup", RSup(na, postTensionedBonded) * Pm(mean), "Upper characteristic prestress",
            UnitConversion.Kilonewtons) with
        { EurocodeRef = "EC2 Eq. 5.47" };

    /// <summary>P,k,inf = r,inf × Pm,t (EC2 Eq. 5.48).</summary>
    public static StepExpr Lower(IEurocode2NationalAnnex na, bool postTensionedBonded, MeanPrestressForce mean)
        => Step("P_k,inf", RInf(na, postTensionedBonded) * Pm(mean), "Lower characteristic prestress",
            UnitConversion.Kilonewtons) with
        { EurocodeRef = "EC2 Eq. 5.48" };

    /// <summary>
    /// The symbol and label follow the instant. A stage gives P_m,t named after that stage, and
    /// after all losses gives P_m,∞. The switch has no discard arm, so a new PrestressInstant case
    /// with no arm here throws SwitchExpressionException when the report is built.
    /// </summary>
    private static Expr Pm(MeanPrestressForce mean) => mean.Instant switch
    {
        PrestressInstant.AtStage at => Var("P_m,t", mean.Force_kN, "kN") with
        {
            Label = $"mean prestressing force {at.When}",
        },
        PrestressInstant.AfterAllLosses => Var("P_m,∞", mean.Force_kN, "kN") with
        {
            Label = "mean prestressing force after all losses",
        },
    };

    /// <summary>
    /// The same flag picks both the NA value in RSup or RInf and this source note, so the note
    /// always names the tendon type whose factor was used. For example, r,sup = 1.10 with Pm,t =
    /// 2000 kN gives P_k,sup = 2200 kN.
    /// </summary>
    private static Expr Factor([NaturalNotation] string symbol, string label, double value, bool postTensionedBonded)
        => Var(symbol, value) with
        {
            Label = label,
            Explanation = postTensionedBonded
                ? "EC2 5.10.9, post-tensioned bonded tendons."
                : "EC2 5.10.9, pre-tensioned or unbonded tendons.",
        };
}

/// <summary>
/// The mean prestressing force Pm,t of EN 1992-2 §5.10.9(7), carried with the instant it acts at.
/// </summary>
/// <param name="Instant">The moment the force acts at: the stage, or after all losses.</param>
/// <param name="Force_kN">The mean prestressing force at that moment.</param>
public sealed record MeanPrestressForce(PrestressInstant Instant, double Force_kN);
