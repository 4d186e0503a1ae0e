using System.Globalization;

namespace ZalroNo.Section.DomainObjects.Formatting;

/// <summary>
/// The engine's decimal-count display rules, kept in one place so every page shows a
/// quantity the same way.
/// </summary>
public static class DisplayDecimals
{
    /// <summary>
    /// Magnitudes below this are displayed as exact zero, so a solver residue does not
    /// read as a value.
    /// </summary>
    public const double NearZeroThreshold = 1e-10;

    /// <summary>
    /// Number format for LaTeX output: "." as decimal separator and a thin space
    /// (<c>\,</c>) between groups of three digits, independent of the current culture.
    /// </summary>
    public static readonly NumberFormatInfo LatexNumberFormat = new()
    {
        NumberDecimalSeparator = ".",
        NumberGroupSeparator = @"\,",
        NumberGroupSizes = [3],
    };

    /// <summary>
    /// The on-screen counterpart of <see cref="LatexNumberFormat"/>: "." as decimal
    /// separator and a no-break space between digit groups.
    /// </summary>
    public static readonly NumberFormatInfo TextNumberFormat = new()
    {
        NumberDecimalSeparator = ".",
        NumberGroupSeparator = "\u00A0",
        NumberGroupSizes = [3],
    };

    /// <summary>
    /// An invariant culture using <see cref="TextNumberFormat"/>, so formatted text does not
    /// depend on the host thread's culture.
    /// </summary>
    public static readonly CultureInfo TextCulture = new(CultureInfo.InvariantCulture.Name) { NumberFormat = TextNumberFormat };

    /// <summary>
    /// Magnitudes at or above this are written with a thousands separator in LaTeX, and
    /// stresses of this size are shown without decimals.
    /// </summary>
    public const double ThousandSeparatorThreshold = 10000.0;

    /// <summary>
    /// From this magnitude upward a stress is shown to one decimal.
    /// </summary>
    public const double StressOneDecimalThreshold = 10.0;

    /// <summary>
    /// Below this magnitude a stress's decimal count is taken from its leading digit
    /// rather than fixed at two.
    /// </summary>
    private const double StressTwoDecimalFloor = 0.005;

    /// <summary>
    /// Design values at or above this magnitude are shown to one decimal; smaller ones
    /// get decimals down to their leading digit.
    /// </summary>
    private const double DesignValueOneDecimalFloor = 0.05;

    /// <summary>
    /// Design values below this magnitude are solver residue and are shown as zero.
    /// </summary>
    private const double SolverResidueBelowHalfANewton = 0.0005;

    /// <summary>
    /// Per-mille values at or above this magnitude are shown to two decimals.
    /// </summary>
    private const double PerMilleTwoDecimalFloor = 1.0;

    /// <summary>
    /// Significant figures a per-mille value below one is shown with.
    /// </summary>
    private const int PerMilleSignificantFigures = 3;

    /// <summary>
    /// The decimal count of a stress: none from <see cref="ThousandSeparatorThreshold"/>,
    /// one from <see cref="StressOneDecimalThreshold"/>, otherwise two, and for very small
    /// stresses enough to show two significant figures.
    /// </summary>
    public static int StressDecimals(double megapascals)
    {
        var magnitude = Math.Abs(megapascals);
        // The tests go from the largest threshold down, so each band excludes the ones above it.
        if (magnitude >= ThousandSeparatorThreshold) return 0;
        if (magnitude >= StressOneDecimalThreshold) return 1;
        // Below 1e-10 the count stays at two rather than taking log10 of zero, which is negative
        // infinity. For example, 0.003 MPa gives floor(log10) = −3, so 1 − (−3) = 4 decimals and
        // "0.0030", two significant figures.
        return magnitude >= StressTwoDecimalFloor || magnitude < NearZeroThreshold
            ? 2
            : 1 - (int)Math.Floor(Math.Log10(magnitude));
    }

    /// <summary>
    /// The decimal count of a design value: one, except for small non-residue values,
    /// which get decimals down to their leading digit.
    /// </summary>
    public static int DesignValueDecimals(double value)
    {
        var magnitude = Math.Abs(value);
        // For example, 0.012 gives floor(log10) = −2 and 3 decimals, "0.012". Residue below 0.0005
        // keeps one decimal, and DesignValueAsShown turns it into "0.0".
        return magnitude >= DesignValueOneDecimalFloor || magnitude < SolverResidueBelowHalfANewton
            ? 1
            : 1 - (int)Math.Floor(Math.Log10(magnitude));
    }

    /// <summary>
    /// The design value as displayed: solver residue below
    /// <see cref="SolverResidueBelowHalfANewton"/> becomes exact zero.
    /// </summary>
    public static double DesignValueAsShown(double value) =>
        Math.Abs(value) < SolverResidueBelowHalfANewton ? 0 : value;

    /// <summary>
    /// Strand diameters are shown rounded to the hundredth of a millimetre.
    /// </summary>
    public static double StrandDiameterAsShown(double diameter_mm) =>
        Math.Round(diameter_mm, StrandDiameterDecimals);

    /// <summary>
    /// Math.Round without a rounding mode sends midpoints to the even digit.
    /// </summary>
    private const int StrandDiameterDecimals = 2;

    /// <summary>
    /// The decimal count of a per-mille value: two from one per mille upward (and for
    /// near-zero values), otherwise enough for three significant figures.
    /// </summary>
    public static int PerMilleDecimals(double perMille)
    {
        var magnitude = Math.Abs(perMille);
        // For example, 0.0456 gives floor(log10) = −2 and 4 decimals, "0.0456"; 0.5 gives −1 and 3
        // decimals, "0.500". Both show three significant figures.
        return magnitude >= PerMilleTwoDecimalFloor || magnitude < NearZeroThreshold
            ? 2
            : 2 - (int)Math.Floor(Math.Log10(magnitude));
    }

    /// <summary>
    /// Formats a value with the mandatory decimals always written and up to
    /// <paramref name="optional"/> more where needed, in the given culture or the current one.
    /// </summary>
    public static string WithDecimals(double value, int mandatory, int optional = 0, IFormatProvider? culture = null) =>
        value.ToString(Pattern(mandatory, optional, group: false), culture ?? CultureInfo.CurrentCulture);

    /// <summary>
    /// The numeric text of a value inside a LaTeX expression: NaN and infinities as symbols,
    /// near-zero values as "0", and digit grouping from <see cref="ThousandSeparatorThreshold"/>.
    /// </summary>
    public static string WithDecimalsForLatex(double value, int mandatory, int optional, NumberFormatInfo format) =>
        NonFiniteForLatex(value)
        ?? (Math.Abs(value) < NearZeroThreshold
            ? "0"
            : value.ToString(Pattern(mandatory, optional, group: Math.Abs(value) >= ThousandSeparatorThreshold), format));

    /// <summary>
    /// A value a calculation states: the mandatory decimals are always written, also for
    /// a near-zero value, and the optional ones only where the value needs them.
    /// </summary>
    public static string StatedDecimalsForLatex(double value, int mandatory, int optional, NumberFormatInfo format) =>
        Math.Abs(value) < NearZeroThreshold ? 0.0.ToString(Pattern(mandatory, optional, false), format) : WithDecimalsForLatex(value, mandatory, optional, format);

    /// <summary>
    /// Returns null for finite values so callers can chain the finite formatting with ??.
    /// </summary>
    internal static string? NonFiniteForLatex(double value) =>
        double.IsNaN(value) ? @"\mathrm{NaN}" :
        double.IsPositiveInfinity(value) ? @"\infty" :
        double.IsNegativeInfinity(value) ? @"-\infty" : null;

    /// <summary>
    /// Counts must be non-negative, because new string throws on a negative count.
    /// </summary>
    private static string Pattern(int mandatory, int optional, bool group)
    {
        var mandatoryTail = new string('0', mandatory);
        var optionalTail = new string('#', optional);
        // "#,##0" groups with the format's separator every three digits. Callers ask for grouping
        // only from 10000 upward, so 9876.5 prints ungrouped. The "0" keeps a leading digit, so
        // 0.5 shows "0.5" and not ".5".
        var body = group ? "#,##0" : "0";
        // For example, Pattern(2, 1, false) is "0.00#": 3.1 gives "3.10" and 3.14159 gives
        // "3.142".
        return $"{body}.{mandatoryTail}{optionalTail}";
    }
}
