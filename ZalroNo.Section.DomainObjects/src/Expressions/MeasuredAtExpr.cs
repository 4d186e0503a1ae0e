/*
 * Shows a measure applied to an argument expression, such as a function call in LaTeX, but
 * evaluates and formats from its stored Value and optional Unit, not from the argument.
 */
using System.Collections.Generic;

namespace ZalroNo.Section.DomainObjects.Expressions;

public record MeasuredAtExpr
    (SymbolDef Measure, Expr Argument, double Value, string? Unit = null) : Expr
{
    /// <summary>
    /// The argument appears only in the notation and as a child; its own value never feeds Evaluate
    /// or Result.
    /// </summary>
    public override double Evaluate() => Value;
    public override string ToSymbol() => $@"{Measure.ToLaTeX()}\left({Argument.ToSymbol()}\right)";
    public override IReadOnlyList<Expr> Children => [Argument];
    public override string ToNumeric(bool showUnits) => $@"{Measure.ToLaTeX()}\left({Argument.ToNumeric(showUnits)}\right)";

    public override string Result => FormatResult(Value, Unit);
    public override string ResultPlainText => FormatResultPlainText(Value, Unit);
    public override string? ResultUnit => Unit == null ? null : FormatUnitForLatex(Unit);
}
