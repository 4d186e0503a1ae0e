using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Materials;

/// <summary>
/// EC2 secant modulus of elasticity from resolved grade - mean modulus from each edition.
/// </summary>
public sealed record SecantModulus
{
	private readonly CalcValue<Pressure> _calc;
	private readonly MaterialValue<double> _resolved;
	private readonly string? _clause;

	/// <summary>
	/// Every factory passes a non-null clause, which is what lets CitedIn apply the null-forgiving
	/// operator to Clause.
	/// </summary>
	private SecantModulus(CalcValue<Pressure> calc, MaterialValueSource source, string? reference, string clause)
	{
		_calc = calc;
		// Resolved holds the magnitude in GPa, the unit of Table 3.1, whatever unit Calc was built
		// in.
		_resolved = new MaterialValue<double>(calc.Value.Gigapascals, source, reference);
		_clause = clause;
	}

	/// <summary>Mean
	/// modulus evaluated on <see cref="Pressure"/>. EC2 Table 3.1 is in GPa, so <see cref="Value"/> is
	/// its acceptance magnitude in GPa - run it through <see cref="MaterialExprs.AcceptanceIn(ICalcValue)"/>
	/// before matching a stated figure.</summary>
	public CalcValue<Pressure> Calc => _calc;

	/// <summary>
	/// The resolved-modulus view the design expressions substitute: magnitude in GPa, with the
	/// provenance of the grade row it came from and the EC2 clause cited.
	/// </summary>
	public MaterialValue<double> Resolved => _resolved;

	/// <summary>EC2 clause the modulus comes from	- table 3.1 (2004) / 5.1.4(2) Formula 5.1 (2023).</summary>
	public string? Clause => _clause;

	/// <summary>Mean value of secant modulus of elasticity.</summary>
	public Pressure Value => Calc.Value;

	/// <summary>
	/// Where the modulus is fixed by a source, that clause - e.g. "EC2 Table 3.1, UK NA 2.17".
	/// A direct stated modulus (not derived from strength) is always fixed.
	/// </summary>
	public string? CitedIn => Resolved.CitedIn(Clause!);

	/// <summary>EC2 2004 - <i>E<sub>cm</sub></i> from Table 3.1, the NA note otherwise (mean value).</summary>
	public static SecantModulus Ec2004(ConcreteGrade grade) => new(
		MaterialExprs.Ecm(grade), grade.Ecm_GPa.Source, grade.Ecm_GPa.Reference, "EC2 Table 3.1");

	/// <summary>
	/// EC2 2023 - §5.1.4(2) Formula 5.1, E<sub>cm</sub> = 22·[(f<sub>cm</sub>+8)/10]<sup>0.3</sup>·k<sub>E</sub>.
	/// A manufacturer's stated modulus (3c (1)P) outranks the formula. Otherwise the formula
	/// is the computed expression, substituted at <paramref name="kE"/>.
	/// </summary>
	public static SecantModulus Ec2023(ConcreteGrade grade, double kE)
	{
		// A stated modulus takes Ecm(grade) with the stated provenance and ignores kE; the formula
		// applies only when none is stated.
		var stated = grade.EcmOverride.Stated;
		// Example: fcm = 38 MPa and kE = 1 give 22 × (46/10)^0.3 ≈ 22 × 1.581 ≈ 34.8 GPa.
		return stated is null
			? new SecantModulus(
				MaterialExprs.EcmFormula51(Pressure.FromMegapascals(grade.Fcm_MPa.Value), kE),
				MaterialValueSource.Expression, null, "EC2 §5.1.4(2)")
			: new SecantModulus(MaterialExprs.Ecm(grade), stated.Source, stated.Reference, "EC2 §5.1.4(2)");
	}
}
