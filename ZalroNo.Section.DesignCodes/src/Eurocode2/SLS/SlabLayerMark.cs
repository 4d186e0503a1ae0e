namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// <summary>
/// One group of identical parallel flexural bars in a slab: its diameter <see cref="Diameter"/> and
/// centre-to-centre spacing <see cref="Spacing"/>.
/// </summary>
public readonly record struct SlabLayerMark(UnitsNet.Length Diameter, UnitsNet.Length Spacing);

public abstract partial record EffectiveDepthSteel
{
	/// <summary>
	/// Individual bars, given by their diameters.
	/// </summary>
	/// <param name="Diameters">Bar diameters, one per bar.</param>
	public sealed record Bars(System.Collections.Generic.IReadOnlyList<UnitsNet.Length> Diameters) : EffectiveDepthSteel;

	/// <summary>
	/// Slab flexural layers, each of parallel bars of a single diameter at a single centre
	/// spacing (e.g. Ø16 s150) — the report's code-notation input for slabs.
	/// </summary>
	public sealed record SlabLayers(System.Collections.Generic.IReadOnlyList<SlabLayerMark> Layers) : EffectiveDepthSteel;

	/// <summary>
	/// Bonded tendons — of count <see cref="Count"/>.
	/// </summary>
	/// <param name="Count">Number of tendons.</param>
	public sealed record BondedTendons(int Count) : EffectiveDepthSteel;
}
