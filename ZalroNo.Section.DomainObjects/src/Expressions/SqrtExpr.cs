/*
 * Square-root node: evaluates Math.Sqrt of its single child and renders the child's symbolic or
 * numeric LaTeX inside \sqrt{}, whose braces already group it.
 */
namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>Square root of inner expression.</summary>
public record SqrtExpr(Expr Inner) : Expr
{
    /// <summary>
    /// A negative inner value gives NaN here rather than an exception.
    /// </summary>
    public override double Evaluate() => Math.Sqrt(Inner.Evaluate());

    public override IReadOnlyList<Expr> Children => [Inner];

    public override string ToSymbol() => @"\sqrt{" + Inner.ToSymbol() + "}";

    public override string ToNumeric(bool showUnits) =>
        @"\sqrt{" + Inner.ToNumeric(showUnits) + "}";

    public override string ToNumeric(UnitPreferences prefs, bool showUnits) =>
        @"\sqrt{" + Inner.ToNumeric(prefs, showUnits) + "}";
}
