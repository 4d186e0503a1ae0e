/*
 * Records which method sets the long-term crack spacing basis, and supplies early-age cracking
 * checks built from fixed coefficients. In these checks, restrained strain is free strain times a
 * coefficient and a restraint factor, and it is compared with a tensile strain capacity taken as a
 * multiple of strength over modulus.
 */
using UnitsNet;
using UnitsNet.Units;
using static UnitsNet.Units.AreaUnit;
using static UnitsNet.Units.LengthUnit;
using static UnitsNet.Units.MassUnit;
using static UnitsNet.Units.PressureUnit;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Restraint;

public abstract record LongTermSpacingBasis
{
	/// <summary>
	/// The private constructor keeps the hierarchy closed: only the nested En and Ciria records can
	/// derive from it, and the Ciria case carries its early-age outcome.
	/// </summary>
	private LongTermSpacingBasis()
	{
	}

	public abstract RestraintMethodology Methodology { get; }

	public sealed record En : LongTermSpacingBasis
	{
		public override RestraintMethodology Methodology => RestraintMethodology.En1992_3;
	}

	public sealed record Ciria(EarlyAgeCrackingOutcome EarlyAgeOutcome) : LongTermSpacingBasis
	{
		public override RestraintMethodology Methodology => RestraintMethodology.CiriaC766;
	}
}

public static class CiriaOnsetCriterion
{
	public const double K_c1 = 0.65;
	public const double InternalRestraintFactor = 0.42;
	public const double EpsCtuEarlyAgeCoefficient = 1.54;
	public const double EpsCtuLongTermCoefficient = 2.0;

	public static double RestrainedStrainEarlyAge(double freeStrainEarlyAge, double R)
	{
		return K_c1 * freeStrainEarlyAge * R;
	}

	public static double TensileStrainCapacityEarlyAge(double fctR3_MPa, double Ecm3_MPa)
	{
		return EpsCtuEarlyAgeCoefficient * fctR3_MPa / Ecm3_MPa;
	}

	public static double TensileStrainCapacityLongTerm(double fctR28_MPa, double Ecm28_MPa)
	{
		return EpsCtuLongTermCoefficient * fctR28_MPa / Ecm28_MPa;
	}

	/// <summary>
	/// Returns the restraint at which restrained strain equals capacity. A free strain of zero or
	/// less gives infinity, while NaN passes the test and reaches the division.
	/// </summary>
	public static double CriticalRestraint(double freeStrainEarlyAge, double epsCtuEarlyAge)
	{
		return !(freeStrainEarlyAge <= 0)
			? epsCtuEarlyAge / (K_c1 * freeStrainEarlyAge)
			: double.PositiveInfinity;
	}

	/// <summary>
	/// Solves K_c1 x alpha x ΔT x R1 = capacity for ΔT. For example, a capacity of 1e-4, alpha of
	/// 1e-5 and R1 of 0.65 give about 23.7.
	/// </summary>
	public static double MaxDeltaTForNoCracking(double epsCtuEarlyAge, double alphaC_perDegC, double r1)
	{
		var effectiveCoefficient = K_c1 * alphaC_perDegC * r1;
		return !(effectiveCoefficient <= 0)
			? epsCtuEarlyAge / effectiveCoefficient
			: double.PositiveInfinity;
	}
}
