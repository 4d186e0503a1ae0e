using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The demand-vs-limit pairs of a check's two views. One is the results popup's
/// unit-bearing divisions. The other is the same quantities re-expressed
/// as plain numbers. The label line and the figures page therefore state the
/// same comparison at the same precision.
/// </summary>
public static class DemandLimitProjection
{
    /// <summary>
    /// Floating-point slack on comparing a division's ratio with the popup's
    /// utilization ratio.
    /// </summary>
    private const double SameEta = 1e-9;

    /// <summary>Head suffix: demand sign limit in the popup's unit.</summary>
    public static string? Of(DesignCheckResult check)
    {
        var figure = Line(check);
        // The limit side already begins with its sign, so joining with a space reads as one
        // comparison.
        return figure is null ? null : $"{figure.Demand} {figure.Limit}";
    }

    /// <summary>
    /// The demand-vs-limit comparison in the popup's printed unit.
    /// <c>null</c> when the check names no pair that agrees with it.
    /// </summary>
    public static DemandLimitLine? Line(DesignCheckResult check)
    {
        if (Judged(check) is not { } judged)
            return null;

        var (demand, limit, ratio, unit) = judged;

        var (demandValue, limitValue, places) = Printed(demand, limit, ratio);

        // A passing comparison always reads as \leq, whatever sign the ratio parsed. A failing one
        // shows the ratio's own comparison sign.
        return new DemandLimitLine(
            $"{demand.ToSymbol()} = {Figure(demandValue, places)} \\, {unit}",
            $"{Sign(ratio)} {limit.ToSymbol()} = {Figure(limitValue, places)} \\, {unit}");
    }

    /// <summary>
    /// <c>Of</c> for the checks whose head pairs one demand with one limit.
    /// <c>null</c> for the checks that don't, and for information rows.
    /// </summary>
    public static string? Head(DesignCheckResult check) => check.Standing switch
    {
        RowStanding.Information => null,

        _ => HeadPair.For(check.CheckType) switch
        {
            HeadPair.Pair => Of(check),

            HeadPair.NoPair => null,
        },
    };

    /// <summary>
    /// The judged pair as the figures page's columns read it, in the popup's
    /// unit. <c>null</c> when the check names no pair.
    /// </summary>
    public static DemandLimitFigures? Figures(DesignCheckResult check)
    {
        if (Judged(check) is not { } pair)
            return null;

        return FiguresOf(pair);
    }

    /// <summary>
    /// The figures of every pair the popup carries for the check. Staircased
    /// demands (axial interaction, shear) carry one pair per stair.
    /// </summary>
    public static IEnumerable<DemandLimitFigures> EveryPair(DesignCheckResult check)
        => Pairs(check).Select(FiguresOf);

    private static DemandLimitFigures FiguresOf(
        (Expr Demand, Expr Limit, RatioCheck Ratio, string Unit) pair)
    {
        var (demand, limit, ratio, unit) = pair;
        var (demandValue, limitValue, places) = Printed(demand, limit, ratio);

        // Exceeds is the negation of the judged division's verdict.
        return new DemandLimitFigures(
            new PrintedOperand(demand.ToSymbol(), demandValue, PlainFigure(demandValue, places)),
            new PrintedOperand(limit.ToSymbol(), limitValue, PlainFigure(limitValue, places)),
            unit,
            !ratio.IsPassing);
    }

    /// <summary>
    /// The demand and limit, evaluated, and the places to print them in.
    /// There are enough places for the printed comparison to read as the
    /// ratio judges it. A nonzero figure that would print as zero gets more
    /// places instead.
    /// </summary>
    private static (double Demand, double Limit, int Places) Printed(
        Expr demand, Expr limit, RatioCheck ratio)
    {
        // Each side is evaluated once, and the same value feeds both the precision and the printed
        // figure.
        var demandValue = demand.Evaluate();
        var limitValue = limit.Evaluate();

        // The starting precision is the most decimals either side already prints. For the demand,
        // the count comes from the quantity inside any absolute value.
        var places = ratio.PlacesThatReadTrue(demandValue, limitValue,
            Math.Max(Decimals(Operand(demand).ResultValue), Decimals(limit.ResultValue)));

        // Places only grow here. Each NotZero returns places unchanged unless that operand would
        // print as zero, so both figures share the widest precision either needs.
        return (demandValue, limitValue,
            Math.Max(places, Math.Max(NotZero(demandValue, places), NotZero(limitValue, places))));
    }

    /// <summary>
    /// Adds just enough places for a nonzero value to show two significant digits. For example,
    /// 0.0004 at 3 places rounds to zero, and 1 - floor(log10 0.0004) = 1 - (-4) = 5, so it prints
    /// 0.00040. Zero and values that already show keep places.
    /// </summary>
    private static int NotZero(double value, int places) =>
        value != 0 && !(Math.Round(Math.Abs(value), places) > 0)
            ? 1 - (int)Math.Floor(Math.Log10(Math.Abs(value)))
            : places;

    /// <summary>
    /// The figure as plain digits at <c>places</c> decimal places. The
    /// braces are left to the templates.
    /// </summary>
    private static string PlainFigure(double value, int places) =>
        DisplayDecimals.WithDecimalsForLatex(value, places, optional: 0,
            format: DisplayDecimals.TextNumberFormat);

    /// <summary>The demand expression of the judged pair.</summary>
    public static Expr? Demand(DesignCheckResult check) => Judged(check)?.Demand;

    /// <summary>
    /// The division the results popup judged the check by. Its ratio is the
    /// popup's utilization ratio, and its verdict is the check's status. The
    /// demand, limit, parsed comparison and unit come with it.
    /// </summary>
    private static (Expr Demand, Expr Limit, RatioCheck Ratio, string Unit)?
        Judged(DesignCheckResult check)
    {
        foreach (var pair in Pairs(check))
        {
            // The first division wins whose ratio matches the popup's within SameEta and whose
            // verdict agrees with the status. OK needs a passing division, and Warning needs a
            // failing one. Any two infinite ratios match, whatever their sign.
            if (IsTheResultsEta(pair.Ratio.Ratio, check.Popup.UtilizationRatio) &&
                pair.Ratio.IsPassing == (check.Status == DesignCheckStatus.Pass))
                return pair;
        }

        return null;
    }

    /// <summary>
    /// Every demand-over-limit division in the popup's ratio-display utilization
    /// expression, for checks whose status takes part in the pairing. Each
    /// division comes parsed into the comparison it is judged by, in the
    /// unit the popup prints it in. Only divisions whose arms are named and
    /// share a unit count.
    /// </summary>
    private static IEnumerable<(Expr Demand, Expr Limit, RatioCheck Ratio, string Unit)> Pairs(
        DesignCheckResult check)
    {
        ArgumentNullException.ThrowIfNull(check);

        // The switch has no default arm, so a status not listed here throws
        // SwitchExpressionException. Only OK and Warning checks are paired at all.
        var eta = check.Status switch
        {
            DesignCheckStatus.Pass
            or DesignCheckStatus.Warning => true,
            DesignCheckStatus.Fail
            or DesignCheckStatus.MinSpacing
            or DesignCheckStatus.MaxSpacing
            or DesignCheckStatus.NotCalculated
            or DesignCheckStatus.NotApplicable or DesignCheckStatus.NotRequired or DesignCheckStatus.NotImplemented => false,
        };

        // A missing popup, an expression that isn't named, or one not displayed as a percentage
        // yields no pairs.
        if (!eta || check.Popup?.UtilizationExpr is not NamedExpr
            {
                Display: RatioDisplay.Percent,
                Inner: { } eta2,
            })
            return [];

        // The unit is taken from the demand's operand inside any absolute value. A division counts
        // only when that unit is non-null and equal to the limit's.
        return Divisions(eta2)
            .Where(d => IsNamed(Operand(d.Num)) && IsNamed(d.Den) &&
                        Operand(d.Num).ResultUnit is { } unit &&
                        d.Den.ResultUnit == unit)
            .Select(d => (d.Num, d.Den, RatioCheck.For(d.Num, d.Den),
                Operand(d.Num).ResultUnit!));
    }

    /// <summary>
    /// Every demand-over-limit division the eta expression carries. This is
    /// the expression itself when it is a division, or the divisions in each
    /// arm of a maximum.
    /// </summary>
    private static IEnumerable<Div> Divisions(Expr eta) => eta switch
    {
        Div name => [name],
        MaxExpr(var a, var b) => Arm(a).Concat(Arm(b)),
        _ => [],
    };

    /// <summary>
    /// A named division is taken only as an arm of a maximum. A named expression passed straight to
    /// Divisions falls to its empty case. Nested maxima recurse.
    /// </summary>
    private static IEnumerable<Div> Arm(Expr arm) =>
        arm is NamedExpr { Inner: Div name } ? [name] : Divisions(arm);

    /// <summary>Whether the popup's printed result is the check's figure.</summary>
    private static bool IsTheResultsEta(double ours, double theirs) =>
        double.IsInfinity(ours)
            ? double.IsInfinity(theirs)
            : Math.Abs(ours - theirs) <= SameEta;

    /// <summary>
    /// Whether the operand is a quantity of its own. Arithmetic composed
    /// from other quantities does not count.
    /// </summary>
    private static bool IsNamed(Expr operand) => operand is Var or NamedExpr;

    /// <summary>The operand the demand inside an absolute value wraps.</summary>
    private static Expr Operand(Expr demand) => demand is AbsExpr(var inner)
        ? inner
        : demand;

    /// <summary>
    /// The figure as it sits inside the braces the templates supply, at
    /// <c>places</c> decimal places.
    /// </summary>
    private static string Figure(double value, int places) =>
        DisplayDecimals.WithDecimalsForLatex(value, places, optional: 0,
            format: DisplayDecimals.LatexNumberFormat);

    /// <summary>
    /// The decimals a formatted quantity prints: the digits that follow its
    /// first decimal point.
    /// </summary>
    private static int Decimals(string formatted)
    {
        // Only digits right after the first dot count, so "12.50 kN" gives 2 and "12" gives 0.
        var dot = formatted.IndexOf('.', StringComparison.Ordinal);

        return dot < 0
            ? 0
            : formatted[(dot + 1)..].TakeWhile(char.IsAsciiDigit).Count();
    }

    /// <summary>Whether the quantity passes, as the sentence reads it.</summary>
    private static string Sign(RatioCheck ratio) =>
        ratio.IsPassing ? "\\leq" : ratio.ComparisonSign;
}

/// <summary>
/// A check's demand-vs-limit comparison as the unit-bearing LaTeX the
/// results popup shows. Each side is a symbol, a figure and a unit.
/// </summary>
public sealed record DemandLimitLine(string Demand, string Limit);

/// <summary>
/// One operand of a comparison. It holds the operand's symbol, its value in
/// the popup's unit, and the plain figure it is quoted at. The braces are left
/// to the templates.
/// </summary>
public sealed record PrintedOperand(string SymbolLatex, double Value, string Figure);

/// <summary>
/// A demand-vs-limit comparison as the figures page's columns read it, on one
/// unit. <c>Exceeds</c> marks a comparison that does not pass.
/// </summary>
public sealed record DemandLimitFigures(
    PrintedOperand Demand,
    PrintedOperand Limit,
    string Unit,
    bool Exceeds);
