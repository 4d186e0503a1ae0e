using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Top-level EN 1992-1-1 crack width checker. Assembles crack width using
/// expression from <see cref="IEurocode2Version"/> strategy, then evaluates.
/// </summary>
public static class EC2CrackWidthChecker
{
    /// <summary>
    /// Evaluate against an explicit crack width limit.
    /// </summary>
    public static CrackWidthDesignResult Check(
        IEurocode2Version version,
        IEurocode2NationalAnnex na,
        CrackWidthParameters parameters,
        AllowableCrackWidth effectiveMaxCrackWidth)
    {
        // Check and Size build the expression the same way, so a width from Size equals the one
        // Check compares.
        CalcValue<UnitsNet.Length> crackWidthCalcExpression
            = version.BuildCrackWidthExpression(parameters, na);
        // The limit is converted to the same calc-value form so the result can compare the two.
        var limitCalc = effectiveMaxCrackWidth.ToCalcValue();

        return CrackWidthDesignResult.For(crackWidthCalcExpression, limitCalc);
    }

    /// <summary>
    /// Evaluate the crack width without a limit.
    /// </summary>
    public static CrackWidthWithoutLimitResult Size(
        IEurocode2Version version,
        IEurocode2NationalAnnex na,
        CrackWidthParameters parameters)
    {
        CalcValue<UnitsNet.Length> crackWidthCalcExpression
            = version.BuildCrackWidthExpression(parameters, na);
        return new CrackWidthWithoutLimitResult(crackWidthCalcExpression);
    }
}
