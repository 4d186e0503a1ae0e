namespace BeamEC2.Model.Service;

public partial class ReinforcementService
{
	/// <summary>
	/// Bars in a new auto-placed group: the two corner bars of a beam, or one bar per
	/// <see cref="SlabStripBarSpacing"/> across the width of a slab strip.
	/// </summary>
	private double NewGroupNumberOfBars => IsSlabStrip
		? Beam.CrossSection.WebWidth / SlabStripBarSpacing
		: BeamNumberOfBars;
}
