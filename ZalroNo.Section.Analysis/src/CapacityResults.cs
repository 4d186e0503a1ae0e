using ZalroNo.Section.DomainObjects.Geometry;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// A single plateau of the fully-plastic axial resistance. The material is reported
/// by reference, and the contributed area and design strength are stored as resolved
/// <see cref="UnitsNet"/> values.
/// </summary>
/// <param name="Material">The plateau's defining material reference.</param>
/// <param name="Area">The attributable area of this material.</param>
/// <param name="DesignStrength">The design strength f<sub>d</sub> of this material.</param>
public sealed record AxialPlateauTerm(AxialPlateauMaterial Material, Area Area, Pressure DesignStrength);

/// <summary>
/// The fully plastic axial resistance <c>N_Rd</c> at the maximum-axial-strain extreme,
/// together with the moments that accompany it and its per-material plateau terms.
/// </summary>
/// <param name="N_Rd">The maximum nominal axial resistance.</param>
/// <param name="AccompanyingMx">The moment about x accompanying <c>N_Rd</c>.</param>
/// <param name="AccompanyingMy">The moment about y accompanying <c>N_Rd</c>.</param>
/// <param name="Terms">Per-material plateau terms; surfaced for diagnostic display.</param>
public sealed record FullyPlasticAxialResistance(
	Force N_Rd,
	Torque AccompanyingMx,
	Torque AccompanyingMy,
	IReadOnlyList<AxialPlateauTerm> Terms);

/// <summary>
/// The variant-tagged record family for the pure-axial capacity. Every instance is
/// exactly one of the two nested subtypes: <see cref="AtZeroMoment"/> or
/// <see cref="AtFullyPlasticLimit"/>.
/// </summary>
public abstract record PureAxialResistance
{
	/// <summary>
	/// The private constructor means only the two nested records can derive from this type, so
	/// every instance is one of them. The switch in ReportedResistance relies on that and has no
	/// default arm. A new nested subtype must get its own arm there; otherwise reading
	/// ReportedResistance on it throws a SwitchExpressionException at runtime instead of returning
	/// a force. Reading FullyPlastic.N_Rd is correct for the clamped variant only because it
	/// carries no separate resistance of its own.
	/// </summary>
	private PureAxialResistance()
	{
	}

	/// <summary>
	/// The reported <c>N_Rd</c> regardless of resultant variant.
	/// Pattern-matches the two record subtypes via a switch expression and returns the embedded
	/// <see cref="Force"/> value.
	/// </summary>
	public Force ReportedResistance => this switch
	{
		AtZeroMoment record        => record.N_Rd,
		AtFullyPlasticLimit record => record.FullyPlastic.N_Rd
	};

	/// <summary>
	/// The pure-axial resistance found at zero moment.
	/// </summary>
	/// <param name="N_Rd">The axial resistance at zero moment.</param>
	/// <param name="DepthNA">The neutral-axis depth at which the resistance was found.</param>
	/// <param name="AccompanyingMy">The accompanying moment about y.</param>
	/// <param name="FullyPlastic">The fully-plastic axial resistance record.</param>
	public sealed record AtZeroMoment(
		Force N_Rd,
		Length DepthNA,
		Torque AccompanyingMy,
		FullyPlasticAxialResistance FullyPlastic) : PureAxialResistance;

	/// <summary>
	/// The pure-axial resistance clamped to the fully plastic limit.
	/// </summary>
	/// <param name="FullyPlastic">The fully-plastic axial resistance record.</param>
	public sealed record AtFullyPlasticLimit(FullyPlasticAxialResistance FullyPlastic) : PureAxialResistance;
}
