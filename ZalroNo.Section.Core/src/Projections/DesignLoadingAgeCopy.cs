/*
 * Builds the display text for the design loading age setting: fixed labels, a name and description
 * per option, and a message when early loadings are set while three months is chosen. Descriptions
 * and that message quote k_tc from Eurocode2Version2023.For(age), so the shown value follows that
 * source rather than a literal.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Versions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The display text for the design loading age setting.
/// </summary>
public static class DesignLoadingAgeCopy
{
    public const string SettingTitle = "Design loading";

    public const string Clause = "EC2 §5.1.6(1)";

    public const string SettingDescription =
        "Sets $k_{tc}$ in $f_{cd}$. Saved with the project.";

    /// <summary>
    /// An enum value without a case throws SwitchExpressionException instead of returning text.
    /// </summary>
    public static string Name(DesignLoadingAge age) => age switch
    {
        DesignLoadingAge.AnyAge => "Any age (default)",
        DesignLoadingAge.AtLeastThreeMonths => "3 months or later",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(age)
    };

    public static string Description(DesignLoadingAge age) => age switch
    {
        DesignLoadingAge.AnyAge =>
            Ktc(age) + ": the design loading may act within 3 months of casting.",
        DesignLoadingAge.AtLeastThreeMonths =>
            Ktc(age) + ": no design loading acts within 3 months of casting.",
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(age)
    };

    /// <summary>
    /// Explains why the <see cref="DesignLoadingAge.AtLeastThreeMonths"/> setting does not
    /// hold for the given early loadings, naming each loading age that is set.
    /// </summary>
    public static string? EarlyLoading(EarlyLoadings early)
    {
        // Gathers one phrase per early loading age that has a value, creep age before transfer
        // age.
        string[] offenders =
        [
            .. early.CreepLoadingAge_days is { } creep
                ? new[] { "the creep loading age $t_0$ is " + Days(creep) }
                : System.Array.Empty<string>(),
            .. early.TransferAge_days is { } transfer
                ? new[] { "the prestress is transferred at " + Days(transfer) }
                : System.Array.Empty<string>()
        ];
        // Null means neither age is set, so there is nothing to explain.
        if (offenders.Length == 0) return null;
        // The count picks "it" or "both"; with only transfer at 14 days this reads "...transferred
        // at 14 days. Choose Any age, or set it to 90 days or later."
        return $"{Ktc(DesignLoadingAge.AtLeastThreeMonths)} needs every design loading to wait 3 months, but " +
               $"{string.Join(" and ", offenders)}. Choose Any age, or set " +
               $"{(offenders.Length == 1 ? "it" : "both")} to {90d.ToString(System.Globalization.CultureInfo.InvariantCulture)} days or later.";
    }

    /// <summary>
    /// "0.#" keeps at most one decimal: 2.5 gives "2.5 days", and exactly 1 gives "1 day".
    /// </summary>
    private static string Days(double days) =>
        days.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) +
        (days == 1 ? " day" : " days");

    private static string Ktc(DesignLoadingAge age) =>
        "$k_{tc}$ = " + Eurocode2Version2023.For(age).Ktc.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
}
