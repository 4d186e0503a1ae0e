/*
 * Applies absolute value to one sub-expression: evaluation takes Math.Abs of the inner result, and
 * each rendering wraps the inner LaTeX in scaled vertical bars.
 */
using System;

namespace ZalroNo.Section.DomainObjects.Expressions;

public record AbsExpr(Expr Inner) : Expr
{
    public override double Evaluate() => Math.Abs(Inner.Evaluate());

    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [Inner];

    public override string ToSymbol() => $@"\left| {Inner.ToSymbol()} \right|";
    public override string ToNumeric(bool showUnits) => $@"\left| {Inner.ToNumeric(showUnits)} \right|";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\left| {Inner.ToNumeric(prefs, showUnits)} \right|";
    /// <summary>
    /// Gives null when the inner expression has no widened form; otherwise it applies Math.Abs to
    /// the inner Reads value, so the number matches the bars drawn around the LaTeX.
    /// </summary>
    public override WidenedNumeric? ToNumericWidened(int extraDecimals)
        => Inner.ToNumericWidened(extraDecimals) is { } inner
            ? new WidenedNumeric($@"\left| {inner.Latex} \right|", Math.Abs(inner.Reads))
            : null;
}
