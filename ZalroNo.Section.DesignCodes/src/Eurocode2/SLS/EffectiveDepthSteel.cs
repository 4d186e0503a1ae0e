using System.Linq;
using ZalroNo.Section.DomainObjects.Formatting;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// Source of reinforcement / tendon area for rebar-discrete effective tension areas (bars, slab layers,
/// bonded tendons) — carries the bar data the phrase summarises (including the code-notation
/// integer diameter formatting the report shows). Each instance is exactly one case.
/// </summary>
public abstract partial record EffectiveDepthSteel
{
	/// <summary>
	/// The constructor is private so that types outside this record cannot use it to derive new
	/// cases. The nested Bars, SlabLayers and BondedTendons records can still call it. This keeps
	/// Phrase's switch aligned with those three cases, so a new case type must be nested here and
	/// given its own arm in Phrase.
	/// </summary>
	private EffectiveDepthSteel()
	{
	}

	/// <summary>
	/// The code-notation phrase for this input (e.g. "5Ø16 + 2Ø12"), in the form the report
	/// template prints.
	/// </summary>
	public string Phrase =>
		this switch
		{
			Bars bars           => EffectiveTensionAreaCopy.BarsPhrase(BarMarks(bars.Diameters)),
			SlabLayers layers   => EffectiveTensionAreaCopy.LayersPhrase(
				string.Join(" + ", layers.Layers.Select(layer => "Ø" + DisplayFormat.AsBarDiameter(layer.Diameter.Millimeters) +
				                                                   " s" + DisplayFormat.AsBarDiameter(layer.Spacing.Millimeters))),
				layers.Layers.Count),
			BondedTendons tendons => EffectiveTensionAreaCopy.TendonsPhrase(tendons.Count),
			_                     => throw new System.Runtime.CompilerServices.SwitchExpressionException(this),
		};

	/// <summary>Bar diameters → groups: "5Ø16 + 2Ø12" (the diameter formatted in code notation — 16.0 mm
	/// shows as Ø16 — consistent with the report's other bar callouts).</summary>
	private static string BarMarks(System.Collections.Generic.IReadOnlyList<UnitsNet.Length> diameters) =>
		string.Join(" + ", diameters.GroupBy(phi => DisplayFormat.AsBarDiameter(phi.Millimeters))
		                            .OrderByDescending(group => group.Max(phi => phi.Millimeters))
		                            .Select(group => $"{group.Count()}Ø{group.Key}"));
}
