using ZalroNo.Section.Core.Services.CoverFix;
using ZalroNo.Section.Core.Validation;

namespace ZalroNo.Section.Core.ViewModels.Slab;

/// <summary>
/// The part of a diagnosis that a layer's dots need in order to be coloured, whatever the pool.
/// A layer's top and bottom pools are the same pool when the layer is a strand; on top of a
/// tendon layer they differ, because the two hug different things and the duct is subtracted
/// from only one of them. Keeping the span here stops the slab from naming a design rule it would
/// then be wrong about.
/// </summary>
public readonly record struct SlabLayerCoverContext(
	double Provided_mm,
	double Footprint_mm,
	ElementKind Kind,
	double Minimum_mm,
	double Specified_mm,
	bool DurabilityModelled)
{
	/// <summary>
	/// An empty context. DurabilityModelled is false, so IsShort is false whatever the zero
	/// measurements say. A layer with no diagnosis therefore never draws a red dot or produces a
	/// shortfall finding.
	/// </summary>
	public static SlabLayerCoverContext None => new(0, 0, ElementKind.Strand, 0, 0, false);

	/// <summary>
	/// Whether this layer's dots should be drawn as shortfalls, and therefore be listed in the
	/// fix catalogue as findings. This also decides which construction a dot lets you make, since
	/// catalogue entries are found by finding message: a dot coloured red and a catalogue row
	/// falsely titled "minimum cover is provided" arrive as the same object.
	/// 
	/// True only in a model whose durability settings drive the cover rule, and only where the
	/// provided cover falls short of the minimum owed. With durability switched off
	/// <see cref="DurabilityModelled"/> is false and no dot is drawn red.
	/// </summary>
	public bool IsShort =>
		DurabilityModelled && new CoverMinimum.Owed(Minimum_mm).IsShortAt(Provided_mm);
}
