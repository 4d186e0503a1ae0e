using System.Globalization;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

/// <summary>
/// Exact in-app wording for the <c>C_Rd,c</c> value that is shown, so the limits and explanations cannot
/// drift from the code.
/// </summary>
public static class ShearResistanceCoefficientCopy
{
    /// <summary>
    /// Every message shares StrongAggregate, so the aggregate test reads the same wherever it is
    /// shown.
    /// </summary>
    public static string UpperK2(Length threshold) =>
        $"$d_g$ ≥ {Mm(threshold)} mm and a strong coarse aggregate stated: " +
        $"{StrongAggregate}.";

    public static string K2NeedsSize(double upperK2, Length threshold) =>
        $"$k_2$ = {K2(upperK2)} needs $d_g$ ≥ {Mm(threshold)} mm.";

    public static string K2NeedsStrongAggregate(double upperK2) =>
        $"$k_2$ = {K2(upperK2)} needs a strong coarse aggregate stated on the " +
        $"Concrete page: {StrongAggregate}.";

    public static string K2NeedsSizeAndStrongAggregate(double upperK2, Length threshold) =>
        $"$k_2$ = {K2(upperK2)} needs $d_g$ ≥ {Mm(threshold)} mm and a strong coarse " +
        $"aggregate stated on the Concrete page: {StrongAggregate}.";

    /// <summary>
    /// The doubled braces print literal braces, giving the LaTeX text C_{Rd,c}.
    /// </summary>
    public static string StrongCoarseAggregateHint(CRdcModel.SteppedAggregate model) =>
        $"$k_2$ in $C_{{Rd,c}}$ is {K2(model.BaseValue)} where $d_g$ ≥ " +
        $"{Mm(model.Threshold)} mm and the coarse aggregate is " +
        $"strong: {StrongAggregate}; {K2(model.SmallAggregateBaseValue)} otherwise.";

    // The whole test, spelt out: the word "strong" alone would leave the proportion and the excluded
    // rock types unstated.
    private const string StrongAggregate = "at least half the total, none of it limestone or similarly weak";

    /// <summary>
    /// The invariant culture always prints a point with two decimals, whatever the user's locale.
    /// For example, 0.1 becomes "0.10".
    /// </summary>
    private static string K2(double value) =>
        value.ToString("0.00", CultureInfo.InvariantCulture);

    /// <summary>
    /// The threshold is rounded to whole millimetres, so 16.4 mm shows as "16".
    /// </summary>
    private static string Mm(Length length) =>
        length.Millimeters.ToString("0", CultureInfo.InvariantCulture);
}
