/*
 * Builds the two report steps that cap tie-steel design stress in the anchorage zone of a beam
 * end.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.Core.MemberEngine;

internal static class BeamEndTieSteel
{
    public const string Clause = "EN 1992-1-1 8.10.3(4)";

    /// <summary>
    /// The link design strength comes from Fywd and the longitudinal one from Fyd. Both go through
    /// the same cap, and only the symbol and the description differ.
    /// </summary>
    public static StepExpr Limit(Pressure fyk, double gammaSteel) =>
        Cap(new SymbolDef("f", "yd,lim", useMathrm: false),
            MaterialExprs.Fywd(fyk, gammaSteel).Expr,
            "Anchorage-zone tie steel stress limit");

    public static StepExpr LongitudinalLimit(Pressure fyk, double gammaSteel) =>
        Cap(new SymbolDef("f", "yd,lim,l", useMathrm: false),
            MaterialExprs.Fyd(fyk, gammaSteel).Expr,
            "Longitudinal tie steel stress limit");

    /// <summary>
    /// The step takes the smaller of 300 and the design strength and is shown in megapascals. With
    /// fyk = 500 and γs = 1.15, fyd is about 435, so the step gives 300.
    /// </summary>
    private static StepExpr Cap(SymbolDef symbol, Expr designStrength, string description) =>
        Expr.Step(symbol,
            Expr.Min(300.0, designStrength),
            description,
            UnitConversion.Megapascals) with { EurocodeRef = Clause };
}
