/*
 * A closed set of records naming the geometry that prestress acts on; the private constructor
 * limits subtypes to the nested ones.
 */
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Section;
using ZalroNo.Section.NumericExtensions;



namespace ZalroNo.Section.Analysis;

/// <summary>
/// Which <see cref="ZalroNo.Section.DomainObjects.Geometry.CompoundGeometry">Section</see> the prestress is applied to.
/// </summary>
public abstract record PrestressAppliedTo
{
	private PrestressAppliedTo() { }

	/// <summary>
	/// When a duct configuration is given, the strands count as post-tensioned and the duct-holed
	/// section is built. The factory is only invoked in that case; otherwise ThisSection is
	/// returned.
	/// </summary>
	public static PrestressAppliedTo ForBondedStrandsIn(DuctConfig? postTensioningDucts, Func<CompoundGeometry> ductHoledSection)
		=> PrestressAppliedTo.BondedStrandsArePostTensioned(postTensioningDucts)
			? new ThisSectionWithItsDuctsOpen(DuctHoledSection: ductHoledSection())
			: new ThisSection();

	internal static bool BondedStrandsArePostTensioned(DuctConfig? postTensioningDucts)
		=> postTensioningDucts is not null;

	public sealed record ThisSection : PrestressAppliedTo;

	public sealed record ThisSectionWithItsDuctsOpen(CompoundGeometry DuctHoledSection) : PrestressAppliedTo;

	public sealed record ThePrecastBeforeItsTopping(CompoundGeometry Precast, Point PrecastElasticCentroid) : PrestressAppliedTo;
}
