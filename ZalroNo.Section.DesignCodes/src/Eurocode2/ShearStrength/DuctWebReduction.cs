namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

using System;
using ZalroNo.Section.DomainObjects.Section;
using UnitsNet;

/// <summary>
/// EC2 — whether a section's concrete web is gone where ducts cross it. Reads the duct
/// configuration declared on the section against the design web width and says whether any
/// residual web remains.
/// </summary>
public static class DuctWebReduction
{
	/// <summary>
	/// The coefficient the design web width is reduced by per unit of total duct diameter:
	/// <c>1.2</c> for ungrouted or plastic ducts; <c>0.5</c> for grouted metal ducts wider than one
	/// eighth of the web at that slice. Null where a grouted metal duct is small enough that it
	/// reduces nothing.
	/// </summary>
	internal static double? EffectiveK(DuctConfig ductConfig, Length widthAtSlice)
	{
		// Only grouted metal is compared with the web. The test is strictly greater, so a 25 mm
		// duct in a 200 mm web reduces nothing.
		return ductConfig switch
		{
			DuctConfig.GroutedMetal metal =>
				metal.DuctDiameter.Meters > widthAtSlice.Meters / 8 ? 0.5 : null,
			DuctConfig.NonGroutedOrPlastic => 1.2,
			_ => throw new ArgumentOutOfRangeException(
				nameof(ductConfig), ductConfig.GetType().Name, "Unknown duct grouting case.")
		};
	}

	/// <summary>
	/// True where <c>b_w − k·Σ b_duct</c> leaves nothing of the web standing. False where the section
	/// declares no duct configuration, carries no ducts, or the ducts reduce nothing.
	/// </summary>
	public static bool WebWidthCollapses(SectionShearGeometry geom)
	{
		var config = geom.DuctConfig;
		if (config is null || geom.SumDuctDiameter <= UnitsNet.Length.Zero)
		{
			return false;
		}

		// The design web width stands in for the width at the slice.
		if (EffectiveK(config, geom.b_w) is not { } k)
		{
			return false;
		}

		// A residual of exactly zero also counts as collapse: 300 mm − 1.2·(2·125 mm) = 0.
		return geom.b_w.Meters - k * geom.SumDuctDiameter.Meters <= 0;
	}
}
