/*
 * Rounds the inner value to the nearest integer and renders it as an upright round function with
 * scaled parentheses.
 */
using System;

namespace ZalroNo.Section.DomainObjects.Expressions;

public record RoundExpr(Expr Inner) : Expr
{
    /// <summary>
    /// Math.Round without a mode rounds halves to even: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public override double Evaluate() => Math.Round(Inner.Evaluate());
    public override System.Collections.Generic.IReadOnlyList<Expr> Children => [Inner];
    public override string ToSymbol() => $@"\mathrm{{round}}\left({Inner.ToSymbol()}\right)";
    public override string ToNumeric(bool showUnits)=> $@"\mathrm{{round}}\left({Inner.ToNumeric(showUnits)}\right)";
    public override string ToNumeric(UnitPreferences prefs, bool showUnits) => $@"\mathrm{{round}}\left({Inner.ToNumeric(prefs, showUnits)}\right)";
}
