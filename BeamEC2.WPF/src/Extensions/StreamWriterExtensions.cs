/*
 * Writes one LaTeX \eqlin{description}{equation} line that ends in a 0.5ex line break.
 */
namespace BeamEC2.WPF.Extensions;

public static class StreamWriterExtensions
{
	public static void WriteLatexEquationWithDescription(this StreamWriter sw, string description, string equation, string heightExpression)
	{
		sw.WriteLine($"\\eqlin{{{description}}}{{{equation}}}\\\\[0.5ex]");
	}
}
