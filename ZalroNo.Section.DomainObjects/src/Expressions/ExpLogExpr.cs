/*
 * Provides exponential and natural-log nodes: ExpExpr evaluates Math.Exp of its inner value and
 * renders it as a power of e, while LnExpr evaluates Math.Log and renders \ln with scaled
 * parentheses.
 */
using System;

namespace ZalroNo.Section.DomainObjects.Expressions;

public record ExpExpr(Expr Inner) : Expr
{
    public override double Evaluate() => Math.Exp(Inner.Evaluate());
    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [Inner];
    /// <summary>
    /// The doubled braces emit one LaTeX group, so a multi-character exponent stays entirely in the
    /// superscript.
    /// </summary>
    public override string ToSymbol() => $"e^{{{Inner.ToSymbol()}}}";
    public override string ToNumeric(bool showUnits)=> $"e^{{{Inner.ToNumeric(showUnits)}}}";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $"e^{{{Inner.ToNumeric(prefs, showUnits)}}}";
}
public record LnExpr(Expr Inner) : Expr
{
    /// <summary>
    /// Math.Log returns NaN for a negative inner value and negative infinity for zero.
    /// </summary>
    public override double Evaluate() => Math.Log(Inner.Evaluate());
    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [Inner];
    public override string ToSymbol() => $@"\ln\left({Inner.ToSymbol()}\right)";
    public override string ToNumeric(bool showUnits) => $@"\ln\left({Inner.ToNumeric(showUnits)}\right)";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\ln\left({Inner.ToNumeric(prefs, showUnits)}\right)";
}
