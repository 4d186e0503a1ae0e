namespace ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// Display formatting of numbers and of numbers with their units.
/// </summary>
public static class DisplayFormat
{
    /// <summary>
    /// The separation of a figure from "%" and "‰": U+202F, a narrow no-break space.
    /// </summary>
    public const string BeforePercent = "\u202F";

    /// <summary>
    /// "%" preceded by U+202F.
    /// </summary>
    public const string PercentSign = "\u202F%";

    /// <summary>
    /// "‰" preceded by U+202F.
    /// </summary>
    public const string PerMilleSign = "\u202F‰";

    /// <summary>
    /// The most extra decimals shown to tell a value apart from its limit.
    /// </summary>
    private const int MaxDecimalsBesideALimit = 4;

    /// <summary>
    /// A figure and its unit as one run: "%" and "‰" follow a narrow no-break space,
    /// other units a normal space.
    /// </summary>
    public static string WithUnit(string figure, string unit) =>
        unit is "%" or "‰" ? $"{figure}{BeforePercent}{unit}" : $"{figure} {unit}";

    /// <summary>
    /// A dimensionless coefficient to two decimals.
    /// </summary>
    public static string AsCoefficient(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, 2, culture: culture);

    /// <summary>
    /// A coefficient compared against a limit: two decimals, widened one decimal at a time,
    /// up to <see cref="MaxDecimalsBesideALimit"/> extra, while a value different from the
    /// limit would otherwise read equal to it.
    /// </summary>
    public static string AsCoefficientAgainst(this double value, double limit, IFormatProvider? culture = null)
    {
        // The limit is formatted exactly like the value, so the loop compares displayed text, not
        // numbers.
        var threshold = AsCoefficient(limit, culture);
        var shown = AsCoefficient(value, culture);
        // Widening stops once the texts differ, when the numbers are exactly equal, or after four
        // extra decimals. For example, against a limit of 0.5, the value 0.4996 shows "0.50",
        // still "0.50" with one optional decimal, and then "0.4996".
        for (var extra = 1; shown == threshold && value != limit && extra <= MaxDecimalsBesideALimit; extra++)
        {
            // Only optional '#' decimals are added, so trailing zeros are never forced and a value
            // that rounds onto the limit's digits still prints like the limit.
            shown = DisplayDecimals.WithDecimals(value, 2, extra, culture);
        }
        // When the two differ only beyond the sixth decimal, this text still equals the limit's.
        return shown;
    }

    /// <summary>
    /// A length in a check, to one decimal.
    /// </summary>
    public static string AsCheckLength(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, 1, culture: culture);

    /// <summary>
    /// A dimension in whole units, such as a bar diameter in prose.
    /// </summary>
    public static string AsWholeDimension(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, 0, culture: culture);

    /// <summary>
    /// A bar diameter in tables: whole values without decimals, others with up to two.
    /// </summary>
    public static string AsBarDiameter(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, 0, 2, culture);

    /// <summary>
    /// A design value, with residue shown as zero and the decimal count of
    /// <see cref="DisplayDecimals.DesignValueDecimals"/>.
    /// </summary>
    public static string AsDesignValue(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(
            DisplayDecimals.DesignValueAsShown(value),
            DisplayDecimals.DesignValueDecimals(value), culture: culture);

    /// <summary>
    /// A stress with the decimal count of <see cref="DisplayDecimals.StressDecimals"/>.
    /// </summary>
    public static string AsStress(this double megapascals, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(megapascals, DisplayDecimals.StressDecimals(megapascals), culture: culture);

    /// <summary>
    /// A strain as a per-mille reading to two decimals.
    /// </summary>
    public static string AsPermille(this double strain, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(strain * 1000.0, 2, culture: culture);

    /// <summary>
    /// A fraction as a whole percent with its sign.
    /// </summary>
    public static string AsPercent(this double fraction, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(fraction * 100.0, 0, culture: culture) + PercentSign;

    /// <summary>
    /// A table value with the decimal count its column fixes.
    /// </summary>
    public static string AsTableValue(this double value, int decimals, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, decimals, culture: culture);

    /// <summary>
    /// A chart axis tick: whole from 100 upward, otherwise with up to two decimals.
    /// </summary>
    public static string AsAxisTick(this double value, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, 0, Math.Abs(value) >= 100.0 ? 0 : 2, culture);

    /// <summary>
    /// Any other displayed magnitude with the given mandatory and optional decimals.
    /// </summary>
    public static string AsDecimals(this double value, int mandatory, int optional = 0, IFormatProvider? culture = null) =>
        DisplayDecimals.WithDecimals(value, mandatory, optional, culture);
}
