using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.SLS;

/// Age-adjusted concrete, either bonded to the reinforcement or shrinking free of it.
public abstract record AgeAdjustedConcrete { private AgeAdjustedConcrete() { }

	/// Concrete that shrinks free of the steel.
	/// @param Modulus the age-adjusted $E_{c,eff}$
	/// @param FreeStrain the free shrinkage strain $\varepsilon_{cs}$
	public sealed record Shrinking(CalcValue<Pressure> Modulus, Expr FreeStrain) : AgeAdjustedConcrete;

	/// Concrete bonded to the reinforcement.
	/// @param Modulus the age-adjusted $E_{c,eff}$
	public sealed record Bonded(CalcValue<Pressure> Modulus) : AgeAdjustedConcrete;

	/// <summary>
	/// The private constructor limits subtypes to the two nested records. A new case needs an arm
	/// here, or this throws at run time.
	/// </summary>
	internal CalcValue<Pressure> E => this switch {
		Bonded bonded => bonded.Modulus,
		Shrinking shrinking  => shrinking.Modulus,
	};
}
