namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>Power with an expression exponent: Base^Exponent, both operands
/// expressions of their own. <see cref="PowExpr"/>'s sibling: it shares
/// <see cref="PowExpr"/>'s bracket rules but prints no radical special cases, since
/// its exponent is not a constant.</summary>
public record PowByExpr(Expr Base, Expr Exponent) : Expr
{
    /// <summary>Renders the base raised to the exponent, bracketing the base when
    /// <paramref name="bracket"/> is set.</summary>
    private static string Format(bool bracket, string renderedBase, string renderedExponent) => bracket
        ? $@"\left( {renderedBase} \right)^{{{renderedExponent}}}"
        : $"{{{renderedBase}}}^{{{renderedExponent}}}";

    /// <summary>
    /// Brackets are decided on the substituted base text as well as its type, so a negative value
    /// is bracketed.
    /// </summary>
    private string FormatNumeric(string renderedBase, string renderedExponent) =>
        Format(PowExpr.NeedsNumericParens(Base, renderedBase), renderedBase, renderedExponent);

    /// <summary>
    /// Both operands are evaluated on every call, and Math.Pow's NaN rules apply to their values.
    /// </summary>
    public override double Evaluate() => Math.Pow(Base.Evaluate(), Exponent.Evaluate());

    public override IReadOnlyList<Expr> Children => [Base, Exponent];

    /// <summary>
    /// The exponent sits inside braces, so it needs no brackets of its own whatever its shape.
    /// </summary>
    public override string ToSymbol() => Format(PowExpr.NeedsParens(Base), Base.ToSymbol(), Exponent.ToSymbol());

    /// <summary>
    /// The exponent is rendered without units, so showUnits affects only the base. Unlike PowExpr,
    /// there is no shortcut for a "0" base.
    /// </summary>
    public override string ToNumeric(bool showUnits) => FormatNumeric(
        Base.ToNumeric(showUnits), Exponent.ToNumeric(false));

    /// <summary>
    /// As above, the exponent gets the same preferences but still no units.
    /// </summary>
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => FormatNumeric(
        Base.ToNumeric(prefs, showUnits), Exponent.ToNumeric(prefs, false));
}
