using System.Globalization;

using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// The wording of the biaxial-shear clause basis: what the rule permits and what this check is actually doing.
/// </summary>
public static class BiaxialShearCopy
{
    /// <summary>
    /// Every sentence below embeds this clause, so changing it rewords the whole report.
    /// </summary>
    public const string Clause = "NA.6.2.2(1)";

    /// <summary>The title of the step holding the resultant design shear force.</summary>
    public const string ResultantStepTitle = "Resultant design shear force";

    /// <summary>
    /// Worded for a ratio above the limit. EachDirectionAlone states "≤", so a ratio equal to the
    /// limit belongs with that wording.
    /// </summary>
    public static string ResultantInBothDirections(double ratio, double limit) => RatioAgainst(ratio, limit) +
        " > " + Limit(limit) + ", so both directions take the resultant.";

    public static string EachDirectionAlone(double ratio, double limit) =>
        $"{RatioAgainst(ratio, limit)} ≤ {Limit(limit)}, so {Clause} permits each direction to be checked for its own shear force.";

    public static string InteractionWithinRatio(double ratio, double limit) =>
        $"{Clause} permits each direction to be checked for its own shear force at {RatioAgainst(ratio, limit)} ≤ {Limit(limit)}, so the " +
        "verdict is unchanged, but with both directions " +
        "this highly utilised their combined diagonal shear may be unconservative.";

    /// <summary>
    /// Invariant culture keeps the decimal separator fixed regardless of the machine's locale. The
    /// dollar-delimited span is math markup in the report text.
    /// </summary>
    public static string RatioAgainst(double ratio, double limit) =>
        "$V_{min}/V_{max}$ = " + DisplayFormat.AsCoefficientAgainst(ratio, limit, CultureInfo.InvariantCulture);

    public static string Limit(double limit) =>
        DisplayFormat.AsCoefficient(limit, CultureInfo.InvariantCulture);
}
