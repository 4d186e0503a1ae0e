using System.Runtime.CompilerServices;

using ZalroNo.Section.DesignCodes.Eurocode2.SLS;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Parameters;

/// <summary>
/// The reinforcement that controls the tension band when EN 1992-1-1 crack widths are taken across it:
/// either mild bars, or bonded prestressing tendons that stand in for them. It is the parameter set of
/// the EC2 steel crack-width calculators. <see cref="Bars"/> carries the mild bars read at their own
/// depth; <see cref="BondedTendons"/> carries the tendons, whose concrete strain is read at the neutral
/// axis (EC2 7.4.3(2), Note 2) as their own stress change Δσ_p above their stress at zero concrete
/// strain at their level.
/// </summary>
public abstract record CrackControllingSteel : IEquatable<CrackControllingSteel>
{
	/// <summary>
	/// Only records nested in this one can derive, because this constructor is private, so Bars,
	/// BarsReadAtTendon and BondedTendons are the only concrete cases and Match can name each one.
	/// A fourth nested record needs its own Match parameter and switch arm; otherwise every call on
	/// it falls through to the SwitchExpressionException. Both tendon arms, and the Bars arm
	/// through its SteelStress initializer, reject invalid stress while the record is being built, so no
	/// instance carries a non-positive stress into Eq. 7.9.
	/// </summary>
	private CrackControllingSteel()
	{
	}

	/// <summary>
	/// Cover to the reinforcement governing this band.
	/// </summary>
	public required Length Cover { get; init; }

	/// <summary>
	/// Where the bars read in the §7.4.4 spacing expression sit in the cross-section - whether their row
	/// is the crack control course and what cover they are read at. State it explicitly: no scope defaults.
	/// </summary>
	public required CrackControlSteelScope Scope { get; init; }

	/// <summary>
	/// Stress of the crack-controlling steel in the cracked state: the bar (or tendon) stress under the
	/// governing load case, σ_s in EN 1992-1-1 Eq. 7.9.
	/// </summary>
	public abstract Pressure Stress { get; }

	/// <summary>
	/// Modulus <c>E_s</c> or <c>E_p</c> of the crack-controlling steel (EC2 7.4.3, Note 1).
	/// </summary>
	public abstract Pressure ElasticModulus { get; }

	/// <summary>
	/// Diameter <c>φ_s</c> (or, for a tendon, the equivalent diameter <c>φ_p,eq</c>) of the crack-controlling steel.
	/// </summary>
	public abstract Length Diameter { get; }

	/// <summary>
	/// Coefficient <c>k₁</c> for <em>this</em> element's own bond condition and reinforcement arrangement, per EN 1992-1-1
	/// §7.3.4 (3) for bars and §7.4.4 (3) for bonded tendons. It is never a context constant.
	/// </summary>
	public abstract double K1 { get; }

	/// <summary>
	/// Which spacing-maximum branch of EN 1992-1-1 §7.3.4 (3) (bars against bonded tendons) this element's
	/// steel selects. The other spacing inputs - the bar or tendon diameter, and whether a mild-steel
	/// <c>(h_cr − d)/3</c> branch applies - are already in <see cref="Diameter"/> and <see cref="Scope"/>.
	/// </summary>
	public abstract CrackSpacingBarSet SpacingBarSet { get; }

	/// <summary>
	/// Dispatches on the concrete case, so a construction pipeline can switch on whether there are tendons
	/// and, when there are, on whether they sit in the tension band governing the crack width.
	/// </summary>
	public T Match<T>(
		Func<Bars, T> bars,
		Func<BarsReadAtTendon, T> barsReadAtTendon,
		Func<BondedTendons, T> bondedTendons) =>
		this switch
		{
			Bars s => bars(s),
			BarsReadAtTendon s => barsReadAtTendon(s),
			BondedTendons s => bondedTendons(s),
			_ => throw new SwitchExpressionException(this)
		};

	// EC2 7.4.3(3): the mean strain difference (ε_sm − ε_cm) means tension in the tendons acting BEYOND the
	// stress they carry at zero concrete strain - a positive tendon concrete strain at their level.
	private static Pressure PositiveDeltaSigmaP(Pressure sigmaPCracked, Pressure stressAtZeroConcreteStrain)
	{
		// The test is written as "not greater than zero" rather than "less than or equal to zero".
		// A NaN difference fails every comparison, so it is rejected here too instead of slipping
		// through as a valid stress. Zero is rejected as well: a tendon stress exactly equal to
		// its stress at zero concrete strain means no crack is opening at the tendon. For example,
		// σ_p = 1000 MPa against 1000 MPa at zero strain throws, and so does 980 MPa against 1000
		// MPa. The exception names sigmaPCracked because the cracked-state value is the input
		// under test. BondedTendons and BarsReadAtTendon call this from their SigmaPCracked initializers
		// and DeltaSigmaP getters, so either record throws while it is being constructed.
		if (!(sigmaPCracked - stressAtZeroConcreteStrain > Pressure.Zero))
			throw new ArgumentException($"Δσ_p must be positive: the tendon stress in the cracked state "
				+ $"({sigmaPCracked}) is not above its stress at zero concrete strain at its level "
				+ $"({stressAtZeroConcreteStrain}), so no crack is opening at this tendon and EC2 Eq. 7.9 "
				+ "has no strain to report.", nameof(sigmaPCracked));

		// The difference is computed again rather than kept from the guard, and it keeps
		// UnitsNet's unit handling, so mixed units are converted before subtracting. For example,
		// σ_p = 1100 MPa with a stress at zero concrete strain of 1000 MPa gives Δσ_p = 100 MPa.
		// The tendon arms report this value as Stress, so Eq. 7.9 receives the stress change,
		// never the full tendon stress.
		return sigmaPCracked - stressAtZeroConcreteStrain;
	}

	// The cracked tendon stress, once PositiveDeltaSigmaP has accepted it.
	private static Pressure GuardedSigmaPCracked(Pressure sigmaPCracked, Pressure stressAtZeroConcreteStrain)
	{
		_ = PositiveDeltaSigmaP(sigmaPCracked, stressAtZeroConcreteStrain);
		return sigmaPCracked;
	}

	/// <summary>
	/// Mild (or plain prestressed) bars crossing the tension band, read at <c>h − d</c> (EC2 7.3.4 (2),
	/// 7.3.5 (1)(2)). Their stress is their own bar stress under the governing load case. Use
	/// <see cref="BondedTendons"/> instead when the tendons are the crack-controlling steel.
	/// </summary>
	public sealed record Bars(Pressure SteelStress, Pressure Es, Area SteelArea, Length BarDiameter,
		BondCondition Bond, BondedTendonCredit? TendonCredit = null) : CrackControllingSteel
	{
		/// <summary>
		/// Modulus <c>E_s</c> of the bars (EC2 7.4.3, Note 1).
		/// </summary>
		public Pressure Es { get; init; } = Es;

		/// <summary>
		/// Total area <c>A_s</c> of the bars crossing the tension band (EC2 7.3.2 Eq. 7.1).
		/// </summary>
		public Area SteelArea { get; init; } = SteelArea;

		/// <summary>
		/// Diameter <c>φ_s</c> of the bars (EC2 7.3.4, 7.3.5 (1)).
		/// </summary>
		public Length BarDiameter { get; init; } = BarDiameter;

		/// <summary>
		/// Bond condition <c>good</c> or <c>poor</c>; selects <c>k₁ = 0.8</c> or <c>1.6</c> (EC2 7.3.4 (3)).
		/// </summary>
		public BondCondition Bond { get; init; } = Bond;

		/// <summary>
		/// Fib Bulletin No. 10 §4.2.3: every adjacent bonded tendon "should be considered as ordinary reinforcement
		/// with a diameter" <c>Ø_p,eq</c>, crediting <c>φ_p,eq · √n_w</c> (sum over the modelled tendons) to the
		/// <c>Σ n·φ²</c> of crack control class 2. <c>null</c> when no tendon is credited.
		/// </summary>
		public BondedTendonCredit? TendonCredit { get; init; } = TendonCredit;

		/// <summary>Stress of the bars <c>σ_s</c> under the governing load case (EC2 Eq. 7.9); it must be tensile.</summary>
		public Pressure SteelStress { get => _steelStress; init => _steelStress = TensileSteelStress(value); }

		private readonly Pressure _steelStress = TensileSteelStress(SteelStress);

		/// <summary>Stress of the bars <c>σ_s</c> under the governing load case (EC2 Eq. 7.9).</summary>
		public override Pressure Stress => SteelStress;

		private static Pressure TensileSteelStress(Pressure steelStress) => steelStress > Pressure.Zero
			? steelStress
			: throw new ArgumentException($"σ_s must be positive (tensile) but was {steelStress}. Crack width "
				+ "is undefined for compressed bars; when the tension band is controlled by bonded tendons "
				+ "instead, build a BondedTendons rather than this arm.", nameof(SteelStress));

		/// <summary>Where the bar stress <see cref="Stress"/> came from.</summary>
		public required SteelStressOrigin StressOrigin { get; init; }

		/// <summary>
		/// <c>A_s</c> in mm².
		/// </summary>
		public double SteelArea_mm2 => SteelArea.SquareMillimeters;

		/// <summary>Modulus <c>E_s</c> of the bars (EC2 7.4.3, Note 1).</summary>
		public override Pressure ElasticModulus => Es;

		/// <summary>Diameter <c>φ_s</c> of the bars.</summary>
		public override Length Diameter => BarDiameter;

		/// <summary>
		/// <c>k₁</c> for this arm, derived from its own <see cref="Bond"/>: 0.8 good, 1.6 poor (EC2 7.3.4(3)).
		/// Never taken from a context constant.
		/// </summary>
		public override double K1 => EC2CrackWidthCalculator.k1_bond(Bond);

		/// <summary>
		/// The tension band keeps its own spacing branches (EC2 7.3.4 (3)).
		/// </summary>
		public override CrackSpacingBarSet SpacingBarSet => Scope.Bars;
	}

	/// <summary>
	/// Bonded prestressing tendons as the crack-controlling steel, read at the NEUTRAL AXIS depth
	/// (EC2 7.4.3 (2)). <see cref="ElasticModulus"/> is taken from the recorded
	/// <see cref="AtZeroConcreteStrain"/> (the cold elastic modulus <c>E_p</c>, Note 1) and
	/// <see cref="Diameter"/> from the tendon's equivalent diameter <c>φ_p,eq = √(n·φ²)</c> (Note 3).
	/// The mean strain uses <see cref="DeltaSigmaP"/> <c>= Δσ_p</c>, the tendon stress beyond its stress
	/// at zero concrete strain. Use <see cref="Bars"/> when genuine bars (or plain prestressed bars)
	/// control the tension band.
	/// </summary>
	public sealed record BondedTendons(Pressure SigmaPCracked, TendonStressAtZeroConcreteStrain AtZeroConcreteStrain,
		BondedTendonCredit Tendons) : CrackControllingSteel
	{
		/// <summary>
		/// Tendon stress <c>σ_p</c> in the cracked state after long-term prestress loss (EC2 Eq. 7.9).
		/// </summary>
		public Pressure SigmaPCracked { get; init; } = GuardedSigmaPCracked(SigmaPCracked, AtZeroConcreteStrain.Stress);

		/// <summary>
		/// The recorded stress at zero concrete strain at the tendon level and the cold modulus
		/// <c>E_p</c> (EC2 7.4.3, Note 1).
		/// </summary>
		public TendonStressAtZeroConcreteStrain AtZeroConcreteStrain { get; init; } = AtZeroConcreteStrain;

		/// <summary>
		/// The governing tendon as a bar of diameter <c>φ_p,eq = √(n·φ²)</c> (EC2 7.4.3, Note 3).
		/// </summary>
		public BondedTendonCredit Tendons { get; init; } = Tendons;

		/// <summary>
		/// The positive tendon stress change <c>Δσ_p</c>: the cracked-state tendon stress beyond its stress
		/// at zero concrete strain at its level, derived from the current inputs and guarded to be positive. This is
		/// the <c>(σ_s − k_t·f_ct,eff/ρ_p,eff)</c> minuend of EC2 Eq. 7.9.
		/// </summary>
		public Pressure DeltaSigmaP => CrackControllingSteel.PositiveDeltaSigmaP(SigmaPCracked, AtZeroConcreteStrain.Stress);

		/// <summary>Stress of the crack-controlling steel in the cracked state: <c>Δσ_p</c> (EC2 Eq. 7.9).</summary>
		public override Pressure Stress => DeltaSigmaP;

		/// <summary>Modulus <c>E_p</c> from the recorded cold modulus (EC2 7.4.3, Note 1).</summary>
		public override Pressure ElasticModulus => AtZeroConcreteStrain.Ep;

		/// <summary>
		/// Diameter <c>φ_p,eq</c>, equivalent to the tendon group's <c>Σ n·φ²</c> (EC2 7.4.3, Note 3).
		/// </summary>
		public override Length Diameter => Length.FromMillimeters(Tendons.EquivalentDiameter_mm);

		/// <summary>
		/// <c>k₁</c> of a bonded tendon, always: no bond condition reaches this arm, so no
		/// <c>Bond</c> member appears next to it.
		/// </summary>
		public override double K1 => CrackSpacingExprs.K1_BondedTendon;

		/// <summary>
		/// Always the tendon spacing branch, never the bar branch (EC2 7.4.3 (2)).
		/// </summary>
		public override CrackSpacingBarSet SpacingBarSet => Scope.Tendons;
	}

	/// <summary>
	/// Mild bars that stand in for tendons while those tendons remain in the effective area. Same
	/// concrete shape as <see cref="Bars"/> - deliberately a distinct record: "tendons stood in for
	/// by bars" is a different §7.3.2 case, and <see cref="GetHashCode"/> folds the runtime type.
	/// </summary>
	public sealed record BarsReadAtTendon(Pressure SigmaPCracked, TendonStressAtZeroConcreteStrain AtZeroConcreteStrain,
		Area SteelArea, Length BarDiameter, BondCondition Bond, BondedTendonCredit TendonCredit) : CrackControllingSteel
	{
		/// <summary>
		/// Tendon stress <c>σ_p</c> in the cracked state that this mild steel stands in for
		/// (EC2 7.4.3, Note 2), and which <c>ρ_p,eff</c> sits beside in Eq. 7.9.
		/// </summary>
		public Pressure SigmaPCracked { get; init; } = GuardedSigmaPCracked(SigmaPCracked, AtZeroConcreteStrain.Stress);

		/// <summary>
		/// The tendons' stress at zero concrete strain and cold modulus <c>E_p</c>, read at the tendon depth.
		/// </summary>
		public TendonStressAtZeroConcreteStrain AtZeroConcreteStrain { get; init; } = AtZeroConcreteStrain;

		/// <summary>Total area <c>A_s</c> of the bars.</summary>
		public Area SteelArea { get; init; } = SteelArea;

		/// <summary>Diameter <c>φ_s</c> of the bars (EC2 7.4.3, Note 3).</summary>
		public Length BarDiameter { get; init; } = BarDiameter;

		/// <summary>
		/// Bond condition <c>good</c> or <c>poor</c>; the bars govern the tension band and so keep their own
		/// <c>k₁ = 0.8</c> / <c>1.6</c> (EC2 7.3.4 (3), 7.4.3(3)).
		/// </summary>
		public BondCondition Bond { get; init; } = Bond;

		/// <summary>
		/// Reads the tendons as class-2 ordinary reinforcement of diameter <c>φ_p,eq</c> (fib Bulletin 10
		/// §4.2.3).
		/// </summary>
		public BondedTendonCredit TendonCredit { get; init; } = TendonCredit;

		/// <summary>
		/// Δσ_p = <see cref="SigmaPCracked"/> − <see cref="AtZeroConcreteStrain"/>'s stress, the positive
		/// tendon stress beyond its stress at zero concrete strain at its level, derived from the current inputs and
		/// guarded to be positive: the same <c>(σ_s − k_t·f_ct,eff/ρ_p,eff)</c> minuend as for tendons.
		/// </summary>
		public Pressure DeltaSigmaP => CrackControllingSteel.PositiveDeltaSigmaP(SigmaPCracked, AtZeroConcreteStrain.Stress);

		/// <summary>Stress of the crack-controlling steel in the cracked state: <c>Δσ_p</c> (EC2 Eq. 7.9).</summary>
		public override Pressure Stress => DeltaSigmaP;

		/// <summary>Modulus <c>E_p</c> of the tendons from the recorded cold modulus.</summary>
		public override Pressure ElasticModulus => AtZeroConcreteStrain.Ep;

		/// <summary>Diameter <c>φ_s</c> of the bars.</summary>
		public override Length Diameter => BarDiameter;

		/// <summary>
		/// <c>k₁</c> for this arm, derived from its OWN <see cref="Bond"/>: 0.8 good, 1.6 poor (EC2 7.3.4(3)).
		/// These are bars governing the tension band, so the tendon constant is never used. Never
		/// taken from a context constant.
		/// </summary>
		public override double K1 => EC2CrackWidthCalculator.k1_bond(Bond);

		/// <summary>
		/// The tension band keeps its own spacing branches (EC2 7.3.4 (3)).
		/// </summary>
		public override CrackSpacingBarSet SpacingBarSet => Scope.Bars;
	}
}
