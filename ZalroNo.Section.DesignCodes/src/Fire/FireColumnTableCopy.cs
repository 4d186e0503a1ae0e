/*
 * Holds fixed explanation and citation wording, plus formatters that insert column numbers and row
 * values, so every table reader labels its cells the same way. The wall table reader uses Column
 * and BetweenLoadLevels from here.
 */
namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// Explanation and citation strings written once for the four column tables, so their reads
/// keep naming each table the same way.
/// </summary>
public static class FireColumnTableCopy
{
    public const string LargestOfCells = "The largest of the cells that bracket $\\lambda_{fi}$ and $\\omega$.";

    public const string ReadWithRowBelow =
        "Table C.6 prints 200/50 at R 90, $\\lambda$ = 40, $n$ = 0.15, narrower than at $\\lambda$ = 30, so the " +
        "$\\lambda$ = 30 cell is read with it.";

    public static string Column(int column) => $"Column {column}.";

    public static string LargerOfColumns(int lower, int upper) => $"The larger of columns {lower} and {upper}.";

    public static string BetweenLoadLevels(int lower, int upper) =>
        $"Linear in $\\mu_{{fi}}$ between columns {lower} and {upper}.";

    /// <summary>
    /// Appends the interpolation note after the given cell text, separated by a space.
    /// </summary>
    public static string BetweenCombinations(string cell) => $"{cell} Linear in $b$ between its two combinations.";

    /// <summary>
    /// Invariant formatting keeps a decimal point in every culture. With these formats 0.1 prints
    /// as 0.1, 0.125 keeps three places, and n = 0.15 prints as 0.15.
    /// </summary>
    public static string TableBCell(double omega, double n) =>
        FormattableString.Invariant($"Row $\\omega$ = {omega:0.0##}, column $n$ = {n:0.0#}.");

    public static string AnnexCCell(string table, double lambda, double n) =>
        FormattableString.Invariant($"Table {table}, $\\lambda$ = {lambda:0}, $n$ = {n:0.0#}.");

    public static string WidestOf(string cell) => $"The widest of the cells read: {cell}";
}
