using System.Collections.Immutable;

using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DesignCodes.Eurocode2.CreepShrinkage;
using ZalroNo.Section.DesignCodes.Eurocode2.Materials;
using ZalroNo.Section.DesignCodes.Eurocode2.Parameters;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;

using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Versions;

/// <summary>
/// One revision of Eurocode 2, owning the formula reads that the revision redefined.
/// </summary>
public interface IEurocode2Version
{
    /// <summary>The standard this revision implements.</summary>
    string StandardReference { get; }

    /// <summary>The human-readable label.</summary>
    string DisplayName { get; }

    /// <summary>The clause that supplies the minimum eccentricity of an axial force.</summary>
    string MinimumEccentricityClause { get; }

    /// <summary>The clause under which second-order effects may be taken into account.</summary>
    string SecondOrderEffectsClause { get; }

    /// <summary>The factor λ defining the effective height of the compression zone.</summary>
    double GetLambda(UnitsNet.Pressure fck);

    /// <summary>The factor η defining the effective strength of the compression zone.</summary>
    double GetEta(UnitsNet.Pressure fck);

    /// <summary>The strength reduction factor for concrete cracked in shear.</summary>
    double NarrowingZoneReduction { get; }

    /// <summary>The reduction rule applied to fcd.</summary>
    FcdReductionRule FcdReduction { get; }

    /// <summary>The visible per-revision reference string.</summary>
    (string Clause, string Formula) FcdPopupReference { get; }

    /// <summary>
    /// The secant modulus of the concrete for the given grade.
    /// </summary>
    SecantModulus SecantModulus(ConcreteGrade grade);

    /// <summary>
    /// The rule that guards against brittle failure of tendons.
    /// </summary>
    TendonFailureRule BrittleFailureOfTendons { get; }

    /// <summary>
    /// The reading of the lever arm z used in the shear checks.
    /// </summary>
    ShearLeverArmReading ShearLeverArm { get; }

    /// <summary>
    /// The anchorage of the tensile force from shear in the longitudinal reinforcement.
    /// </summary>
    ShearTensionAnchorage ShearTensionAnchorage { get; }

    /// <summary>
    /// The permitted range of the strut inclination θ.
    /// </summary>
    StrutAngleRange StrutAngleRange { get; }

    /// <summary>
    /// The maximum shear resistance VRd,max at lever arm z and strut angle θ.
    /// </summary>
    Force CalculateVRdmax(ShearParameters parameters, Length z, double thetaDeg, IEurocode2NationalAnnex na);

    /// <summary>The ultimate drying shrinkage strain.</summary>
    StepExpr UltimateDryingShrinkage(UltimateDryingShrinkageInputs inputs);

    /// <summary>The ultimate autogenous shrinkage strain.</summary>
    StepExpr UltimateAutogenousShrinkage(UltimateAutogenousShrinkageInputs inputs);

    /// <summary>The creep coefficient.</summary>
    CreepShrinkageOutcome CreepCoefficientExpr(CreepCoefficientInputs inputs);

    /// <summary>The total shrinkage strain.</summary>
    CreepShrinkageOutcome ShrinkageStrainExpr(ShrinkageStrainInputs inputs);

    /// <summary>The drying shrinkage strain.</summary>
    CreepShrinkageOutcome DryingShrinkageExpr(DryingShrinkageInputs inputs);

    /// <summary>The autogenous shrinkage strain.</summary>
    CreepShrinkageOutcome AutogenousShrinkageExpr(AutogenousShrinkageInputs inputs);

    /// <summary>The effective modulus of the concrete for the given creep coefficient.</summary>
    CalcValue<Pressure> EffectiveModulus(CalcValue<Pressure> ecm, CalcExpr phi);

    /// <summary>The clauses cited by the creep panel.</summary>
    CreepPanelClauses CreepPanelClauses { get; }

    /// <summary>
    /// Crushing of the concrete struts under torsion.
    /// </summary>
    TorsionCrushing TorsionCrushing { get; }

    /// <summary>
    /// The torsional reinforcement: stirrup legs and longitudinal bars.
    /// </summary>
    TorsionReinforcement TorsionReinforcement { get; }

    /// <summary>
    /// The conditions under which torsion may be neglected.
    /// </summary>
    TorsionNeglectGate TorsionNeglectGate { get; }

    /// <summary>
    /// The clauses cited by the torsion checks.
    /// </summary>
    TorsionClauses TorsionClauses { get; }

    /// <summary>
    /// The interaction of the torsion and shear utilisations.
    /// </summary>
    CalcExpr ShearTorsionInteraction(Expr torsionUtilization, Expr shearUtilization);

    /// <summary>
    /// The spalling check under torsion.
    /// </summary>
    TorsionSpalling TorsionSpalling { get; }

    /// <summary>
    /// The crack width expression for the given parameters and national annex.
    /// </summary>
    CalcValue<Length> BuildCrackWidthExpression(
        CrackWidthParameters parameters,
        IEurocode2NationalAnnex na);

    /// <summary>
    /// The crack spacing on the tie face of the given band.
    /// </summary>
    TieFaceCrackSpacing BuildTieFaceCrackSpacing(
        CrackWidthNaFrame.TieBand band,
        IEurocode2NationalAnnex na,
        BondCondition bond,
        CrackSpacingK1 k1,
        StrandBond strandBond,
        RhoPEffRule rhoPEff);
}
