using System;
using System.Collections.Generic;
using System.Linq;
using UnitsNet;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// How the fire-condition axis distance is adjusted before the minimum check
/// (EN 1992-1-2 §4.2.2).
/// </summary>
public abstract record FireAxisAdjustment {
    /// <summary>
    /// The private constructor means only the nested records can derive, which fixes the adjustment
    /// kinds at None, Increment and ByCriticalTemperature.
    /// </summary>
    private FireAxisAdjustment() { }

    /// <summary>No adjustment.</summary>
    public sealed record None : FireAxisAdjustment;

    /// <summary>
    /// An increment Δa added to the axis distance.
    /// </summary>
    public sealed record Increment(StepExpr Delta_a) : FireAxisAdjustment;

    /// <summary>Δa from the critical temperature θ<sub>cr,d</sub> and the R 30 axis distance.</summary>
    /// <param name="Theta_cr">θ<sub>cr,d</sub> in °C.</param>
    /// <param name="A_R30">a<sub>R30</sub> in mm.</param>
    public sealed record ByCriticalTemperature(StepExpr Theta_cr, StepExpr A_R30) : FireAxisAdjustment;
}

/// <summary>
/// One steel group's EN 1992-1-2 §4.2.2 axis-distance verdict — the common
/// <c>A_s</c>/<c>A_p</c> result shape.
/// </summary>
/// <param name="Utilization">η = required / provided axis distance.</param>
/// <param name="A_req">The minimum axis distance (mm); echoed on the lines.</param>
/// <param name="LimitChecks">The lines echoed onto this row's verdict.</param>
/// <param name="Line">The row's line label.</param>
public sealed record FireAxisDistanceResult(
    RatioCheck Utilization, CalcValue<Length> A_req, IReadOnlyList<LimitCheck> LimitChecks, string Line 
) : IPopupDesignResult
{
    /// <summary>The η expression.</summary>
    public Expr UtilizationExpr => Utilization.Eta;

    /// <summary>The governing check's η, against 1.</summary>
    public double UtilizationRatio => Utilization.Ratio;

    /// <summary>
    /// The common built shape: <paramref name="required"/> wrapped as η = <paramref name="required"/> / <paramref name="provided"/> and as <c>A_req</c>.
    /// </summary>
    public static FireAxisDistanceResult Of(StepExpr required, Expr provided, string line) => new(
        RatioCheck.For(required, provided), required.AsCalcValue<Length>(), [], line
    );

    /// <summary>
    /// Rolls the steel rows' checks into one front <see cref="FireAxisDistanceResult"/>,
    /// the allocation's own <paramref name="lines"/> then joining their lines.
    /// </summary>
    public static FireAxisDistanceResult Front(IReadOnlyList<FireAxisDistanceResult> checks,
        IEnumerable<LimitCheck> lines) {
        // MaxBy returns null for an empty list of records, so the throw is what rejects an empty
        // row. The highest η governs, and on a tie the first such row wins.
        var front = checks.MaxBy(c => c.UtilizationRatio) ??
            throw new ArgumentException("A row fronts at least one verdict.", nameof(checks));

        // The order is the front row's own lines, then each other row's header and lines, then the
        // allocation's lines. ReferenceEquals skips only the front instance itself, so a
        // value-equal duplicate row is still listed.
        return front with {
            LimitChecks = [.. front.LimitChecks,
                .. checks.Where(c => !ReferenceEquals(c, front)).SelectMany(c => c.AsLimitLines()), .. lines]
        };
    }
    /// <summary>
    /// This row's verdict plus its own echoes: the η line headed by <see cref="Line"/>,
    /// then the carried lines as-is.
    /// </summary>
    public IEnumerable<LimitCheck> AsLimitLines() {
        // The operands are the η fraction's denominator and numerator, in that order: the provided
        // value must be at least the required one. The Eurocode reference is null whenever the
        // numerator is not a StepExpr.
        var header = new LimitCheck(Line, Utilization.Denominator, LimitOperator.GreaterOrEqual,
            Utilization.Numerator, ((Utilization.Numerator as StepExpr)?.EurocodeRef));
        // The header comes before the carried lines, so in Front each non-front row reads as its η
        // line followed by its own lines.
        return [header, .. LimitChecks];
    }
}

/// <summary>One steel group's notation: its area symbol, its qualifier and its axis-distance line labels.</summary>
public sealed record FireSteelNotation(
    string AreaSymbol, string Qualifier, string MeanLine, string LowestLine, string LowestOwes
) {
    // The Qualifier is appended to the symbol's subscript run — A_{s,t}, not A_{s}^{t}.
    public SymbolDef Q([NaturalNotation] string symbol) =>
        Qualifier is { } qualifier
            ? SymbolDef.Natural(symbol).WithSubscriptSuffix(qualifier)
            : SymbolDef.Natural(symbol);
    /// <summary>The notation of one reinforcing-bar family (<c>A_s</c>) with the given qualifier.</summary>
    public static FireSteelNotation Bars(string qualifier) => new(
        AreaSymbol: 
            "A_s",
        qualifier,
        MeanLine: "Axis distance of the bars",
        LowestLine: "Axis distance of the lowest bar layer",
        LowestOwes: "Axis distance owed by the lowest bar layer"
    );

    /// <summary>The notation of one strand family (<c>A_p</c>) with the given qualifier.</summary>
    public static FireSteelNotation Strands(string qualifier) => new(
        AreaSymbol: 
            "A_p",
        qualifier,
        MeanLine: "Axis distance of the strands",
        LowestLine: "Axis distance of the lowest strand",
        LowestOwes: "Axis distance owed by the lowest strand"
    );
}
