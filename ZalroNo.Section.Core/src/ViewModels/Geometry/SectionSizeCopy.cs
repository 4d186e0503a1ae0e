using System;
using System.Collections.Generic;
using System.Linq;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.ViewModels.Geometry;

/// <summary>
/// The picker panel's copy: the controls say what a production section's dimensions
/// mean. Voice: British spelling, sentence
/// case, Australian.
/// </summary>
/// <remarks>
/// Deliberately no 'which direction' vocabulary: a Y-section's flange runs the other
/// way, and warnings that name the direction misstate it for half the sections.
/// Dimension names and the threshold alone, whatever the section's orientation.
/// </remarks>
public static class SectionSizeCopy
{
	/// <summary>
	/// No production section is this large: far bigger than the deepest
	/// asymmetric I rung (430mm), so any such value is a unit slip, not a design.
	/// The wide magnitude's sizes reach 450mm, well inside the limit.
	/// </summary>
	public const double PlausibleLimit_mm = 5000;

	/// <summary>
	/// The names of the supplied section's dimensions standing at least
	/// <see cref="PlausibleLimit_mm"/>, in editing order, as one sentence when read
	/// aloud or displayed; null when nothing looks wrong.
	/// </summary>
	/// <remarks>
	/// Joins with ", " and "and", never "." or ";", the picker's sentence
	/// separators (<c>PickerStatus</c>). Holds for any supplied geometry,
	/// including one loaded from a file no sheet would pick. Still only warns.
	/// </remarks>
	public static string? For(GeometryState geometry)
	{
		ArgumentNullException.ThrowIfNull(geometry);
		// A null width fails the comparison, so dimensions the geometry lacks never warn. The
		// order follows EditableFor.
		List<string> suspects = Dimension.EditableFor(geometry.Shape)
			.Select(d => (Name: d.DisplayName, Width: d.Get(geometry)))
			.Where(d => d.Width >= PlausibleLimit_mm)
			.Select(d => $"{d.Name} {PickedProfileSheet.Number(d.Width!.Value)} mm")
			.ToList();
		// With two suspects "A 6000 mm" and "B 7000 mm", the message reads "A 6000 mm and b 7000
		// mm are unusually large...". Only the last name is lowercased, so the sentence still
		// opens with a capital.
		return suspects.Count switch
		{
			0 => null,
			1 => $"{suspects[0]} is unusually large for a section. Check the unit: "
				+ "dimensions are in millimetres.",
			_ => string.Join(", ", suspects.Slice(0, suspects.Count - 1))
				+ $" and {Lower(suspects[^1])} are unusually large for a section. "
				+ "Check the units: dimensions are in millimetres.",
		};
	}

	/// <summary>
	/// Why a dimension was raised or lowered to <paramref name="to_mm"/>: a web
	/// lowered to the flange width, a flange raised to the web width, a height
	/// raised to its flange plus 50 mm of web, or else the smallest (raised) or
	/// largest (lowered) size Section takes.
	/// </summary>
	public static string Clamped(
		Dimension dimension, double to_mm, bool raised, GeometryState geometry)
	{
		ArgumentNullException.ThrowIfNull(dimension);
		ArgumentNullException.ThrowIfNull(geometry);
		string opening =
			$"{dimension.DisplayName} {(raised ? "raised" : "lowered")} to "
			+ $"{PickedProfileSheet.Number(to_mm)} mm";
		// Lowering is explained by the flange only when the web landed on the flange width. Any
		// other lowering is taken as the upper limit, and the message adds the unit hint.
		if (!raised)
			return dimension == Dimension.WebWidth
				&& Near(Dimension.FlangeWidth.Get(geometry), to_mm)
				? $"{opening}, the flange width: a web is never wider than its "
					+ "flange."
				: $"{opening}, the largest dimension Section takes. Check the unit: "
					+ "dimensions are in millimetres.";
		// A flange depth of 150 and a height raised to 200 match the "flange plus 50 mm of web"
		// rule. Otherwise a flange width matching the web width is explained, and anything else is
		// called the minimum.
		return dimension == Dimension.TotalHeight
			&& Dimension.FlangeDepth.Get(geometry) is { } flange
			&& Near(flange + 50, to_mm)
			? $"{opening}: the {PickedProfileSheet.Number(flange)} mm flange and at least "
				+ $"{PickedProfileSheet.Number(50)} mm of "
				+ "web."
			: dimension == Dimension.FlangeWidth
			&& Near(Dimension.WebWidth.Get(geometry), to_mm)
			? $"{opening}, the web width: a flange is never narrower than its web."
			: $"{opening}, the smallest {Lower(dimension.DisplayName)} Section "
				+ "takes.";
	}

	/// <summary>
	/// The clamped value is compared with the stored geometry, which may differ by rounding. Null
	/// never counts as near.
	/// </summary>
	private const double guard_tolerance_mm = 0.0001;

	/// <summary>Equal up to floating-point rounding.</summary>
	private static bool Near(double? value, double to_mm)
		=> value is { } width && Math.Abs(width - to_mm) <= guard_tolerance_mm;

	/// <summary>The phrase with its first letter lowercased.</summary>
	/// <remarks>Names from <see cref="Dimension.EditableFor"/> always have a first letter.</remarks>
	private static string Lower(string phrase)
		=> char.ToLowerInvariant(phrase[0]) + phrase[1..];
}
