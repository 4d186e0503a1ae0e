using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
namespace ZalroNo.Section.Core.Services.Popups;

/// <summary>
/// User-facing copy shared by the shear and torsion pop-overs, such as
/// the <c>A_sw/s</c> value descriptions, the minimum-stirrup title
/// and the stirrup-disabled statement.
/// </summary>
internal static class ShearReinforcementCopy
{
	/// <summary>Detail/popup title for the maximum torsional resistance.</summary>
	public const string MaxTorsionTitle = "Maximum Torsional Resistance";

	/// <summary>Popup title for the <c>A_sw/s</c> value.</summary>
	public const string AswPerSTitle = "Stirrup Area per Unit Length";

	/// <summary>Source tag for the computed <c>A_sw/s</c> rows — the value
	/// is derived from the stirrup geometry, not named by a clause.</summary>
	public const string AswPerSReference = "Geometry";

	/// <summary>Title for the minimum stirrup reinforcement.</summary>
	public const string MinStirrupTitle = "Minimum Stirrup Reinforcement";

	/// <summary>Title for the web width the stirrups are detailed against.</summary>
	public const string WebWidthTitle = "Web Width";

	/// <summary>Source tag for the web-width rows.</summary>
	public const string WebWidthReference = "EC2 §6.2.2(1)";

	/// <summary>Popup description when duct subtraction is off.</summary>
	public const string WebWidthDescription = "Narrowest width of the section.";

	/// <summary>Popup description when duct subtraction is on.</summary>
	public const string WebWidthDuctedDescription
		= "Narrowest width of the section, reduced for the prestressing ducts crossing it.";

	/// <summary>Indicator/popup statement when stirrups are not enabled.</summary>
	public const string StirrupsDisabled = "Stirrups not enabled. Enable them for this calculation.";

	/// <summary>Popup description of the leg set of a beam <c>A_sw/s</c>
	/// row — the geometry the value is computed from.</summary>
	public static string AswPerSDescription(int legCount, double diameter_mm, double spacing_mm)
		=> $"{legCount}-leg Ø{diameter_mm:F0} stirrups at {spacing_mm:F0} mm spacing.";

	/// <summary>Popup description of a slab <c>A_sw/s</c> row, naming both
	/// link spacings.</summary>
	public static string SlabAswPerSDescription(double diameter_mm, double spacing_mm, double transverseSpacing_mm)
		=> $"Ø{diameter_mm:F0} links at {spacing_mm:F0} mm along the span, {transverseSpacing_mm:F0} mm apart across the strip.";
}
