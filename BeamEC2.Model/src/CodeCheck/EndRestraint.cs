/*
 * Decides whether each end of a beam is moment-restrained. It counts an end as restrained when
 * design sections lie within twice 0.9 × the beam's minimum height of that end support, and every
 * one of them has a non-positive ULS maximum moment.
 */
namespace BeamEC2.Model.CodeCheck;

using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Utilities.Extensions;

public readonly record struct EndRestraint(bool First, bool Last) {
	public static EndRestraint Of(BeamModel beam, IEnumerable<ConcreteDesignSection> designSections) {
		var minDepth_ULS = 0.9 * beam.MinHeight;

		var sections = designSections.ToList();

		var restraintFirst = IsMomentRestrained(beam.Supports.First(), sections, minDepth_ULS);
		var restraintLast = IsMomentRestrained(beam.Supports.Last(), sections, minDepth_ULS);
		return new EndRestraint(restraintFirst, restraintLast);
	}
	/// <summary>
	/// If no section lies in the window, the support counts as unrestrained. For example, d = 450
	/// mm widens the support by 900 mm on each side.
	/// </summary>
	public static bool IsMomentRestrained(Support support, IEnumerable<ConcreteDesignSection> designSections, Length d) {
		var designSectionsAtSupport = designSections
			.Where(ds
				=> ds.XKey.IsWithin((support.X0 - 2 * d), (support.X1 + 2 * d))
			).ToList();

		if(designSectionsAtSupport.Count > 0) {
			return designSectionsAtSupport.All(ds => ds.MmaxULS <= Torque.Zero);
		}

		return false;
	}
}
