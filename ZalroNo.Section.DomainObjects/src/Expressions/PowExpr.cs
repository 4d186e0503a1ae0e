using System.Globalization;

namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>Power: Base^Exponent.</summary>
public record PowExpr(Expr Base, double Exponent) : Expr
{
    private const double NearZeroThreshold = 1e-10;

    // Three-digit trim used by the exponent rendering.
    private static string F(double v) => v.ToString("G3", CultureInfo.InvariantCulture);

    /// <summary>True when raising <paramref name="base"/> to a power needs its own
    /// brackets, that is, when the operand is a quotient, sum, difference, product
    /// or negation.</summary>
    internal static bool NeedsParens(Expr @base) => @base is Div or Add or Sub or Mul or Neg;

    /// <summary>As <see cref="NeedsParens"/>, for the numeric rendering: a substituted operand
    /// that prints a leading minus sign needs brackets as well.</summary>
    internal static bool NeedsNumericParens(Expr @base, string substitutedBase) =>
        NeedsParens(@base) || substitutedBase.StartsWith('-');

    /// <summary>
    /// G3 trims the exponent to three significant digits with the invariant culture: 2.5 prints
    /// "2.5" and 1.23456 prints "1.23".
    /// </summary>
    private static string Format(bool bracket, string rendered, double exponent) => bracket
        ? $@"\left( {rendered} \right)^{{{F(exponent)}}}"
        : $"{{{rendered}}}^{{{F(exponent)}}}";

    /// <summary>
    /// Math.Pow gives NaN for a negative base with a non-integer exponent, the cube-root case
    /// included: (-8)^(1/3) evaluates to NaN.
    /// </summary>
    public override double Evaluate() => Math.Pow(Base.Evaluate(), Exponent);

    public override IReadOnlyList<Expr> Children => [Base];

    /// <summary>
    /// Radicals are used only for exactly 0.5 and exactly the double 1.0/3.0. An exponent of 0.333
    /// prints as a power.
    /// </summary>
    public override string ToSymbol() => Exponent switch
    {
        0.5 => @"\sqrt{" + Base.ToSymbol() + "}",
        _ when 1.0 / 3.0 is var third && Exponent == third => @"\sqrt[3]{" + Base.ToSymbol() + "}",
        _ => Format(NeedsParens(Base), Base.ToSymbol(), Exponent)
    };

    public override string ToNumeric(bool showUnits)
    {
        var baseNumeric = Base.ToNumeric(showUnits);
        // Only the exact text "0" collapses the whole power to "0". A base printed as "0.0" or
        // with a unit still renders as a power.
        if (baseNumeric == "0")
            return "0";

        return Exponent switch
        {
            0.5 => @"\sqrt{" + baseNumeric + "}",
            _ when 1.0 / 3.0 is var third && Exponent == third => @"\sqrt[3]{" + baseNumeric + "}",
            _ => Format(NeedsNumericParens(Base, baseNumeric), baseNumeric, Exponent)
        };
    }

    public override string ToNumeric(UnitPreferences prefs, bool showUnits)
    {
        // Same zero collapse as the overload without preferences, applied to the base rendered
        // under the given preferences.
        var baseNumeric = Base.ToNumeric(prefs, showUnits);
        if (baseNumeric == "0")
            return "0";

        return Exponent switch
        {
            0.5 => @"\sqrt{" + baseNumeric + "}",
            _ when 1.0 / 3.0 is var third && Exponent == third => @"\sqrt[3]{" + baseNumeric + "}",
            _ => Format(NeedsNumericParens(Base, baseNumeric), baseNumeric, Exponent)
        };
    }
}
