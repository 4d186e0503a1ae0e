/*
 * Reads the minimum wall thickness and axis distance of Table 5.4 as traceable step expressions.
 * Each pair of duration and exposure maps to two cells, one at load level 0.35 and one at 0.7.
 * T_min and A_tab share one reader, which picks the quantity through a selector. The reader quotes
 * the lower cell up to 0.35 or where both cells agree, quotes the upper cell at exactly 0.7,
 * interpolates linearly in between, and rejects levels above 0.7.
 */
using System.Globalization;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Minimum wall thickness and minimum axis distance for walls (Table 5.4), from the reading of the
/// load level.
/// </summary>
public static class FireWallTable
{
    public const string Reference = "EN 1992-1-2 Table 5.4";

    /// <summary>The lower load level the table gives cells for.</summary>
    public const double LowLoadLevel = 0.35;

    /// <summary>The highest load level the table gives cells for.</summary>
    public const double HighLoadLevel = 0.7;

    /// <summary>The slenderness limit the last column's prose reads.</summary>
    public const double MaxSlenderness = 40;

    /// <summary>
    /// One table cell: its printed column number, used in symbols and explanations, and its
    /// thickness and axis distance in mm.
    /// </summary>
    private readonly record struct Cell(int Column, double T, double A);

    /// <summary>
    /// One side reads columns 2 and 4, and two sides read columns 3 and 5. A pair with no arm here
    /// makes the switch expression throw.
    /// </summary>
    private static (Cell Low, Cell High) Row(FireDuration duration, WallFireExposure sides) =>
        (duration, sides) switch
        {
            (FireDuration.Minutes30, WallFireExposure.OneSide) => (
                new Cell(2, 100, 10),
                new Cell(4, 120, 10)),
            (FireDuration.Minutes30, WallFireExposure.TwoSides) => (
                new Cell(3, 120, 10),
                new Cell(5, 120, 10)),
            (FireDuration.Minutes60, WallFireExposure.OneSide) => (
                new Cell(2, 110, 10),
                new Cell(4, 130, 10)),
            (FireDuration.Minutes60, WallFireExposure.TwoSides) => (
                new Cell(3, 120, 10),
                new Cell(5, 140, 10)),
            (FireDuration.Minutes90, WallFireExposure.OneSide) => (
                new Cell(2, 120, 20),
                new Cell(4, 140, 25)),
            (FireDuration.Minutes90, WallFireExposure.TwoSides) => (
                new Cell(3, 140, 10),
                new Cell(5, 170, 25)),
            (FireDuration.Minutes120, WallFireExposure.OneSide) => (
                new Cell(2, 150, 25),
                new Cell(4, 160, 35)),
            (FireDuration.Minutes120, WallFireExposure.TwoSides) => (
                new Cell(3, 160, 25),
                new Cell(5, 220, 35)),
            (FireDuration.Minutes180, WallFireExposure.OneSide) => (
                new Cell(2, 180, MaxSlenderness),
                new Cell(4, 210, 50)),
            (FireDuration.Minutes180, WallFireExposure.TwoSides) => (
                new Cell(3, 200, 45),
                new Cell(5, 270, 55)),
        };

    public static StepExpr T_min(FireDuration duration, WallFireExposure sides, Expr mu_fi)
    {
        // Thickness and axis distance take their branches separately. At R 30 one side the
        // thickness interpolates between 100 and 120, while the axis distance stays at 10 from
        // column 2.
        return Read(duration, sides, mu_fi, c => c.T, "t_min", "t", "tabulated wall thickness",
            "Minimum wall thickness for the class");
    }

    public static StepExpr A_tab(FireDuration duration, WallFireExposure sides, Expr mu_fi)
    {
        return Read(duration, sides, mu_fi, c => c.A, "a_tab", "a", "tabulated axis distance",
            "Axis distance for the class");
    }

    private static StepExpr Read(
        FireDuration duration,
        WallFireExposure sides,
        Expr mu_fi,
        Func<Cell, double> value,
        [NaturalNotation] string symbol,
        [NaturalNotation] string cellSymbol,
        string cellLabel,
        string description)
    {
        // The level is evaluated only to choose the branch. The interpolation keeps mu_fi as an
        // expression, so the trace shows it.
        double loadLevel = mu_fi.Evaluate();
        // No column lies beyond 0.7, so higher levels are rejected. Levels at or below 0.35 fall
        // to the lower cell.
        if (loadLevel > HighLoadLevel)
        {
            throw new ArgumentOutOfRangeException(
                nameof(mu_fi),
                loadLevel,
                "Table 5.4 stops at 0,7.");
        }

        var (low, high) = Row(duration, sides);

        Expr CellExpr(Cell cell)
        {
            var symbolDef = SymbolDef.Natural(cellSymbol);
            // The column number is appended as a subscript suffix, formatted with the invariant
            // culture.
            return Expr.Var(
                    symbolDef.WithSubscriptSuffix(cell.Column.ToString(CultureInfo.InvariantCulture)),
                    value(cell),
                    "mm")
                with
                {
                    Label = cellLabel,
                };
        }

        // Equal cells need no interpolation. R 30 two sides gives 120 mm thickness in both columns
        // 3 and 5, so column 3 is quoted for any level up to 0.7.
        if (loadLevel <= LowLoadLevel || value(low) == value(high))
        {
            return Expr.Step(
                    symbol,
                    CellExpr(low),
                    description,
                    UnitConversion.Millimeters)
                with
                {
                    EurocodeRef = Reference,
                    Explanation = FireColumnTableCopy.Column(low.Column),
                };
        }

        // At the upper load level the upper column is quoted as read.
        if (loadLevel == HighLoadLevel)
        {
            return Expr.Step(
                    symbol,
                    CellExpr(high),
                    description,
                    UnitConversion.Millimeters)
                with
                {
                    EurocodeRef = Reference,
                    Explanation = FireColumnTableCopy.Column(high.Column),
                };
        }

        // The tabulated levels become named variables, μ_2 and μ_4 for one side, so the
        // interpolation is written out in the trace.
        var lowerLevel = Expr.Var($"μ_{low.Column}", LowLoadLevel, 2) with
        {
            Label = "lower tabulated load level",
        };

        var upperLevel = Expr.Var($"μ_{high.Column}", HighLoadLevel, 2) with
        {
            Label = "upper tabulated load level",
        };

        // For R 90 one side at mu_fi = 0.5, the thickness is 120 + (140 − 120)·(0.5 − 0.35)/(0.7 −
        // 0.35) ≈ 128.6 mm, and the axis distance is 20 + 5·0.15/0.35 ≈ 22.1 mm.
        var between = CellExpr(low) +
                      (CellExpr(high) - CellExpr(low)) * (mu_fi - lowerLevel) / (upperLevel - lowerLevel);

        return Expr.Step(symbol, between, description, UnitConversion.Millimeters, 1)
            with
            {
                // Only interpolated readings cite §5.2(12) alongside the table, and their
                // explanation names both columns.
                EurocodeRef = "EN 1992-1-2 Table 5.4, §5.2(12)",
                Explanation = FireColumnTableCopy.BetweenLoadLevels(low.Column, high.Column),
            };
    }
}
