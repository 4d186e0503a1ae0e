/*
 * Checks one longitudinal reinforcement layout of a concrete cross-section. It finds the ULS
 * moment resistance and the compression-zone depth, then the SLS stresses under short- and
 * long-term moments, and then the crack width from those SLS results. All work runs once in the
 * constructor, and the results are stored in read-only fields. When the work cannot go ahead, the
 * results hold error or zero values and the constructor returns early. The `ConcreteMaterial`
 * overload only unpacks concrete quality, reinforcement quality and national annex, then calls the
 * full constructor.
 */
namespace BeamEC2.Model.CodeCheck;

using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Core.Reporting;
using BeamEC2.Model.Calculators;
using BeamEC2.Utilities.Extensions;
using UnitsNet.Units;

public readonly record struct LongReinfCalc {
	/// <summary>
	/// Each field starts as a default or error value. So the parameterless constructor, and
	/// therefore `Error`, yields an instance whose results all report failure.
	/// </summary>
	private readonly Calculation<Length> _d = Calculation<Length>.Default;
	private readonly Area _As = default;
	private readonly Calculation<Length> _x_ULS = Calculation<Length>.Default;
	private readonly Calculation<Torque> _MRd = Calculation<Torque>.Default;
	private readonly SLS_CrossSectionCalculation _SLSCalculations = SLS_CrossSectionCalculation.Error;
	private readonly SLS_Results _SLSResults = SLS_Results.Error;
	private readonly Calculation<Length> _wk = Calculation<Length>.Default;

	public static LongReinfCalc Error { get; } = new();

	public LongReinfCalc() { }

	public LongReinfCalc(
		Torque M_long,
		Torque M_short,
		ConcreteSectionCalculationsBase concreteSectionCalculations,
		CrossSectionReinforcement reinforcement,
		CrossSectionReinforcement oppositeReinforcement,
		Calculation<double> phi_creep,
		Calculation<double> shrinkage,
		ConcreteMaterial concrete,
		double crackSafetyFactor,
		bool considerSectionCracked,
		bool considerShrinkageInStressCalcs,
		bool considerSectionUncracked
		) : this(
			M_long,
			M_short,
			concreteSectionCalculations,
			reinforcement,
			oppositeReinforcement,
			phi_creep,
			shrinkage,
			concrete.ConcreteQuality,
			concrete.LongitudinalReinforcementQuality,
			concrete.NationalAnnex,
			crackSafetyFactor,
			considerSectionCracked,
			considerShrinkageInStressCalcs,
			considerSectionUncracked) { }

	public LongReinfCalc(
		Torque M_long,
		Torque M_short,
		ConcreteSectionCalculationsBase concreteSectionCalculations,
		CrossSectionReinforcement reinforcement,
		CrossSectionReinforcement oppositeReinforcement,
		Calculation<double> phi_creep,
		Calculation<double> shrinkage,
		IConcreteQuality concreteQuality,
		IReinforcementQuality reinforcementQuality,
		INationalAnnex nationalAnnex,
		double crackSafetyFactor,
		bool considerSectionCracked,
		bool considerShrinkageInStressCalcs,
		bool considerSectionUncracked) {

		// Both moments must be zero or positive. A negative value throws before any field is set.
		if(M_long < Torque.Zero) {
			throw new ArgumentOutOfRangeException(nameof(M_long), "Moment must be non-negative.");
		}
		if(M_short < Torque.Zero) {
			throw new ArgumentOutOfRangeException(nameof(M_short), "Moment must be non-negative.");
		}
		this._As = reinforcement.Area;
		this._d = reinforcement.EffectiveHeight;

		// With no bars, the ULS depth and resistance are zero rather than errors, and the crack
		// width is an error. The SLS analysis still runs, so stresses of the plain section stay
		// available.
		if(!reinforcement.Any()) {
			this._x_ULS = Calculation<Length>.Custom(
				Length.Zero.ToUnit(LengthUnit.Millimeter), $"x{"ULS".Sub()}", x => x.ToUnitValue(), $"(Section has no reinforcement)");
			this._MRd = Calculation<Torque>.Custom(
				Torque.Zero.ToUnit(TorqueUnit.KilonewtonMeter), $"M{"Rd".Sub()}", x => x.ToUnitValue(), $"(Section has no reinforcement)");
			this._wk = Calculation<Length>.Error(default, "Section has no reinforcement.");

			this._SLSCalculations = concreteSectionCalculations.CalculateSLS(
				Force.Zero,
				Force.Zero,
				M_short,
				M_long,
				reinforcement,
				oppositeReinforcement,
				concreteQuality,
				reinforcementQuality,
				phi_creep,
				shrinkage,
				nationalAnnex,
				crackSafetyFactor,
				considerSectionCracked,
				considerShrinkageInStressCalcs,
				considerSectionUncracked);

			this._SLSResults = this._SLSCalculations.Results;
			return;
		}

		// This reads the property backed by `_d`, which was set just above. If the effective
		// height failed, its message is copied into every result and the SLS analysis is skipped.
		if(!this.d.WasSuccessful) {
			this._x_ULS = Calculation<Length>.Error(default, this.d.ErrorMessage!);
			this._MRd = Calculation<Torque>.Error(default, this.d.ErrorMessage!);
			this._wk = Calculation<Length>.Error(default, this.d.ErrorMessage!);

			this._SLSCalculations = SLS_CrossSectionCalculation.Error;
			this._SLSResults = SLS_Results.Error;
			return;
		}

		// Design strengths come from the national annex factors. For example, fck = 30 MPa with
		// alpha_cc = 1.0 and gamma_c = 1.5 gives fcd = 20 MPa, and fyk = 500 MPa with gamma_s =
		// 1.15 gives fyd ≈ 434.8 MPa.
		var fck = concreteQuality.fck;
		var fcd = nationalAnnex.alpha_cc * fck / nationalAnnex.gamma_c;
		var fyd = reinforcementQuality.fyk / nationalAnnex.gamma_s;

		(this._MRd, this._x_ULS) = concreteSectionCalculations.Get_MRd(reinforcement, fyd, fcd, fck);

		// Both axial forces are passed as zero, so the section is analysed in pure bending under
		// the short- and long-term moments.
		this._SLSCalculations = concreteSectionCalculations.CalculateSLS(
			Force.Zero,
			Force.Zero,
			M_short,
			M_long,
			reinforcement,
			oppositeReinforcement,
			concreteQuality,
			reinforcementQuality,
			phi_creep,
			shrinkage,
			nationalAnnex,
			crackSafetyFactor,
			considerSectionCracked,
			considerShrinkageInStressCalcs,
			considerSectionUncracked);

		this._SLSResults = this._SLSCalculations.Results;

		// This step needs `SLSResults`, so it must follow the assignment above. It treats the
		// section as bending only, with no opposite reinforcement, the default restraint type and
		// a restraint factor of 0.5.
		this._wk = CrackWidthCalculator.GetCrackWidth(
			concreteSectionCalculations,
			reinforcement,
			concreteQuality.fctm,
			reinforcementQuality.Es,
			concreteQuality.Ecm,
			SLSResults,
			nationalAnnex,
			considerPureTension: false,
			oppositeReinforcement: null,
			restraintType: default,
			restraintFactor: 0.5);
	}

	public Calculation<Length> d { get => this._d; }
	public Area As { get => this._As; }
	public Calculation<Length> x_ULS { get => this._x_ULS; }
	public Calculation<Torque> MRd { get => this._MRd; }
	public SLS_CrossSectionCalculation SLSCalculations { get => this._SLSCalculations; }
	public SLS_Results SLSResults { get => this._SLSResults; }
	public Calculation<Length> wk { get => this._wk; }
}
