using BeamEC2.Utilities;

namespace BeamEC2.Core.Reporting;

public partial class Calculation<T>
{
    /// <summary>
    /// A result shown only as its symbol and formatted value.
    /// </summary>
    public static Calculation<T> Success(T value, string symbol, Func<T, UnitValue> resFormat)
    {
        return new(symbol, true, value, [new(symbol, resFormat(value))], string.Empty);
    }

    /// <summary>
    /// A result with its symbolic and numeric expressions. The report lines of the calculations it
    /// was built from come first, in the order given, so its own line stays last.
    /// </summary>
    public static Calculation<T> Success(T value, string symbol, string symbolicExpression, string numericExpression,
        Func<T, UnitValue> resFormat, params IEnumerable<LatexEquationLine>[] previousLatexEquationLines)
    {
        return new(symbol, true, value,
            [.. previousLatexEquationLines.SelectMany(lines => lines), new(symbol, resFormat(value), symbolicExpression, numericExpression)],
            string.Empty);
    }
}
