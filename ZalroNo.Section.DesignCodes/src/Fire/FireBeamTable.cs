using ZalroNo.Section.DesignCodes.Common;
using ZalroNo.Section.DomainObjects.Expressions;
using static ZalroNo.Section.DomainObjects.Expressions.Expr;
namespace ZalroNo.Section.DesignCodes.Fire;
/// <summary>
/// Reads the minimum beam width and the axis distance of the reinforcement for a fire resistance
/// class from EN 1992-1-2 tables 5.5 (simply supported) and 5.6 (continuous).
/// </summary>
public static class FireBeamTable
{
    /// <summary>
    /// One table column: its number, its smallest beam width in mm and its axis distance in mm.
    /// </summary>
    private readonly record struct Pair(int Column, double B_min, double A);

    /// <summary>
    /// Each row lists its columns by rising width, and the lookups below rely on that order. The
    /// continuous R 30 to R 90 rows stop at column 3.
    /// </summary>
    private static Pair[] Row(FireDuration duration, SupportCondition support) => (support, duration) switch
    {
        (SupportCondition.SimplySupported, FireDuration.Minutes30) => [new(2, 80, 25), new(3, 120, 20), new(4, 160, 15), new(5, 200, 15)],
        (SupportCondition.SimplySupported, FireDuration.Minutes60) => [new(2, 120, 40), new(3, 160, 35), new(4, 200, 30), new(5, 300, 25)],
        (SupportCondition.SimplySupported, FireDuration.Minutes90) => [new(2, 150, 55), new(3, 200, 45), new(4, 300, 40), new(5, 400, 35)],
        (SupportCondition.SimplySupported, FireDuration.Minutes120) => [new(2, 200, 65), new(3, 240, 60), new(4, 300, 55), new(5, 500, 50)],
        (SupportCondition.SimplySupported, FireDuration.Minutes180) => [new(2, 240, 80), new(3, 300, 70), new(4, 400, 65), new(5, 600, 60)],
        (SupportCondition.Continuous, FireDuration.Minutes30) => [new(2, 80, 15), new(3, 160, 12)],
        (SupportCondition.Continuous, FireDuration.Minutes60) => [new(2, 120, 25), new(3, 200, 12)],
        (SupportCondition.Continuous, FireDuration.Minutes90) => [new(2, 150, 35), new(3, 250, 25)],
        (SupportCondition.Continuous, FireDuration.Minutes120) => [new(2, 200, 45), new(3, 300, 35), new(4, 450, 35), new(5, 500, 30)],
        (SupportCondition.Continuous, FireDuration.Minutes180) => [new(2, 240, 60), new(3, 400, 50), new(4, 550, 50), new(5, 600, 40)],
    };

    /// <summary>The table's identification, for the reference of each derived value.</summary>
    public static string Reference(SupportCondition support) => support switch
    {
        SupportCondition.SimplySupported => "EN 1992-1-2 Table 5.5",
        SupportCondition.Continuous => "EN 1992-1-2 Table 5.6",
    };

    /// <summary>The smallest width the table offers for the given class.</summary>
    public static StepExpr B_min(FireDuration duration, SupportCondition support)
    {
        // Because widths rise along the row, the first column holds the smallest width.
        var first = Row(duration, support)[0];
        return Step($"b_min,{first.Column}", new Const(first.B_min), "Smallest beam width for the class", UnitConversion.Millimeters)
            with { EurocodeRef = Reference(support) };
    }

    /// <summary>
    /// The axis distance the table gives for the width <paramref name="b"/>. Where <paramref name="b"/>
    /// falls between two tabulated widths it is interpolated linearly, as EN 1992-1-2 §5.2(12) allows;
    /// a width below every tabulated width gives null.
    /// </summary>
    public static StepExpr? A_tab(FireDuration duration, SupportCondition support, Expr b)
        => A_at(Row(duration, support), b, symbol: "a_tab", description: "Axis distance for the class", reference: Reference(support));

    /// <summary>
    /// The axis distance for R 30 on a simply supported member, interpolated in the same way;
    /// a width below every tabulated width is rejected.
    /// </summary>
    public static StepExpr A_R30(Expr b)
        => A_at(Row(FireDuration.Minutes30, SupportCondition.SimplySupported), b, symbol: "a_R30",
            description: "Axis distance for R 30", reference: Reference(SupportCondition.SimplySupported))
        ?? throw new ArgumentOutOfRangeException(nameof(b), b.Evaluate(), "Below every combination of R 30.");

    private static StepExpr? A_at(Pair[] row, Expr b, [NaturalNotation] string symbol, string description, string reference)
    {
        // Each tabulated cell becomes a named variable, so the step shows the table values it
        // used.
        Expr Cell(Pair p) => Var($"a_tab,{p.Column}", p.A, "mm") with { Label = "tabulated axis distance" };
        var width = b.Evaluate();
        // Null marks a width below the first column; A_R30 turns that into an exception.
        if (width < row[0].B_min) return null;

        // The check above ensures width ≥ row[0].B_min, so upper is never 0 and upper - 1 is a
        // valid index.
        var upper = Array.FindIndex(row, p => p.B_min > width);
        if (upper < 0)
        {
            // At or above the last tabulated width.
            var last = row[^1];
            return Step(symbol, Cell(last), description, UnitConversion.Millimeters)
                with { EurocodeRef = reference, Explanation = FireBeamTableCopy.AtOrAboveLastColumn(last.Column) };
        }

        var lower = row[upper - 1];
        var upperRow = row[upper];
        // Equal axis distances would interpolate to that same value, so the column is read
        // directly.
        if (width == lower.B_min || lower.A == upperRow.A)
            // On a tabulated width, or where the two columns agree.
            return Step(symbol, Cell(lower), description, UnitConversion.Millimeters)
                with { EurocodeRef = reference, Explanation = FireBeamTableCopy.ReadInColumn(lower.Column) };

        var blo = Var($"b_min,{lower.Column}", lower.B_min, "mm") with { Label = "lower tabulated width" };
        var bhi = Var($"b_min,{upperRow.Column}", upperRow.B_min, "mm") with { Label = "upper tabulated width" };
        // For example, simply supported R 60 with b = 140 gives 40 + (35 − 40)·(140 − 120)/(160 −
        // 120) = 37.5 mm.
        return Step(symbol, Cell(lower) + (Cell(upperRow) - Cell(lower)) * (b - blo) / (bhi - blo),
                description, UnitConversion.Millimeters, mandatoryDecimals: 1)
            with { EurocodeRef = reference + ", §5.2(12)", Explanation = FireBeamTableCopy.Interpolated(lower.Column, upperRow.Column) };
    }

    /// <summary>
    /// The width up to which the corner bars keep a further 10 mm: the <c>b_min</c> of column
    /// <c>4</c> for a simply supported member and of column <c>3</c> for a continuous one (§5.6.1(8)).
    /// </summary>
    public static StepExpr CornerWidth(FireDuration duration, SupportCondition support)
    {
        var column = support switch
        {
            SupportCondition.SimplySupported => 4,
            SupportCondition.Continuous => 3,
        };
        // Every simply supported row has a column 4 and every continuous row a column 3, so Single
        // finds exactly one.
        var width = Row(duration, support).Single(p => p.Column == column).B_min;
        return Step($"b_min,{column}", new Const(width), "Width up to which corner bars keep 10 mm more", UnitConversion.Millimeters)
            with { EurocodeRef = "EN 1992-1-2 §5.6.1(8)" };
    }

    /// <summary>The minimum web thickness for a class, class WB.</summary>
    public static StepExpr B_w_min(FireDuration duration, SupportCondition support)
    {
        // The thickness depends only on duration; the support changes only the reference.
        var width = duration switch
        {
            FireDuration.Minutes30 => 80,
            FireDuration.Minutes60 => 80,
            FireDuration.Minutes90 => 100,
            FireDuration.Minutes120 => 120,
            FireDuration.Minutes180 => 150,
        };
        return Step("b_w,min", new Const(width), "Web thickness for the class", UnitConversion.Millimeters)
            with { EurocodeRef = Reference(support) + " class WB, NA 5.6.1(1)" };
    }
}
