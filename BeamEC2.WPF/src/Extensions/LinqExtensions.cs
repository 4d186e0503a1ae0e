/*
 * Max and Min over a selector, returning null for an empty sequence instead of throwing.
 */
namespace BeamEC2.WPF.Extensions;

public static class LinqExtensions
{
	public static double? MaxOrNull<T>(this IEnumerable<T> seq, Func<T, double> selector) =>
		seq.Any() ? seq.Max(selector) : null;

	public static double? MinOrNull<T>(this IEnumerable<T> seq, Func<T, double> selector) =>
		seq.Any() ? seq.Min(selector) : null;
}
