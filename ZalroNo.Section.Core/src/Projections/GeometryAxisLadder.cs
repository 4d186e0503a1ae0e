using ZalroNo.Section.Core.Models.Design;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
///     Names a geometry axis's tried sizes for the results card.
/// </summary>
public static class GeometryAxisLadder
{
	public const int MaxPrintedSizes = 6;

	/// <summary>
	///     The tried sizes as a short figure-ready run, or null when no axis search was needed or none stepped above the
	///     starting geometry. A run longer than <see cref="MaxPrintedSizes" /> is summarised by its bounds and count - it is
	///     a
	///     record of the search, not a list for a reviewer to read.
	/// </summary>
	public static string? For(GeometryAxisRestriction? restriction)
	{
		if (restriction is null)
			return null;

		return restriction.Match<string?>(
			() => null,
			Ladder);
	}

	private static string Ladder(GeometryAxisRestriction.Searched searched)
	{
		const double step = 50;

		// This is the count of 50 mm steps between the bounds, inclusive. 200 to 450 gives 250 /
		// 50 + 1 = 6 sizes, which are listed; 200 to 500 gives 7, which are summarised.
		var count = (int)Math.Round((searched.Max_mm - searched.Min_mm) / step) + 1;

		if (count > MaxPrintedSizes)
			return $"{count} sizes, {Format(searched.Min_mm)} to {Format(searched.Max_mm)} mm";

		return string.Join(" - ", Sizes(searched, step)) + " mm";
	}

	private static IEnumerable<string> Sizes(GeometryAxisRestriction.Searched searched, double step)
	{
		// The half-step slack keeps floating-point drift from repeated additions from dropping the
		// last size.
		for (var mm = searched.Min_mm; mm <= searched.Max_mm + step / 2; mm += step)
			yield return Format(mm);
	}

	private static string Format(double mm) => mm.ToString("0");
}
