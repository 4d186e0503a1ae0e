namespace BeamEC2.Core.Reporting;

public partial class Calculation<T>
{
    /// <summary>
    /// A successful result reported by the given lines, in the order given.
    /// </summary>
    public static Calculation<T> FromEquations(T value, IEnumerable<LatexEquationLine> latexEquationLines)
    {
        return new(string.Empty, true, value, latexEquationLines.ToList(), string.Empty);
    }
}
