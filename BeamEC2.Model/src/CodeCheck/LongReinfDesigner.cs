/*
 * Turns the section forces of one design section into a longitudinal reinforcement request for the
 * upper or lower edge and passes it to LongReinfDesignEngine in one of three modes: ULS and SLS
 * together, ULS only or SLS only. Each public method first converts the signed moments to
 * non-negative tension moments for its edge. It then asks BarLayout for that edge's bar layout
 * with a freshly computed cover. Finally it gathers material, exposure, creep, shrinkage and
 * calculation settings from the current BeamModel held by ModelService, together with the design
 * checks from EurocodeCodeChecker. The class keeps no mutable state of its own, so each call
 * reflects the model as it stands at that moment.
 */
using FluentResults;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using BeamEC2.Utilities.Helpers;
using BeamEC2.Utilities;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using BeamEC2.Core.Material.Concrete.ExposureClass;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using BeamEC2.Model.CodeCheck.Eurocode;
using BeamEC2.Model.Service;
using Splat;
using UnitsNet;

namespace BeamEC2.Model.CodeCheck;

/// <summary>
/// Entry point that feeds one beam's section forces and material settings into
/// LongReinfDesignEngine, once per edge and per design mode (ULS, SLS or both).
/// </summary>
public class LongReinfDesigner
{
    /// <summary>
    /// Source of the beam model. Every design method and BarLayout read _modelService.BeamModel
    /// afresh on each call rather than caching it, so model changes made between calls are picked
    /// up by the next call.
    /// </summary>
    public readonly ModelService _modelService;
    /// <summary>
    /// Only its DesignChecks collection is used here, and every design method passes it on to the
    /// engine.
    /// </summary>
    public readonly EurocodeCodeChecker _eurocodeCodeChecker;
    /// <summary>
    /// Either dependency may be passed in directly; when left null it is taken from the Splat
    /// locator, so a container must have registered both or the fields end up null.
    /// </summary>
    public LongReinfDesigner(ModelService? modelService = null, EurocodeCodeChecker? eurocodeCodeChecker = null)
    {
        // When the locator has no ModelService, the failure does not show here in the constructor.
        // It shows later as a NullReferenceException from the first design call that reads
        // BeamModel.
        _modelService = modelService ?? Locator.Current.GetService<ModelService>();
        // Likewise, a missing EurocodeCodeChecker only fails once a design method reads its
        // DesignChecks. BarLayout does not touch it, so a cover can still be computed without it.
        _eurocodeCodeChecker = eurocodeCodeChecker ?? Locator.Current.GetService<EurocodeCodeChecker>();
    }

    /// <summary>
    /// Returns a copy of the edge's stored layout with only ActualCover replaced; the stored
    /// parameters on the concrete material are never modified.
    /// </summary>
    private ReinforcementLayoutParameters BarLayout(bool isUpperEdge, Length designShearDiameter)
    {
        // The material is read at call time, so the cover reflects the edge layouts, exposure
        // values and diameters currently in the model.
        var concreteMaterial = _modelService.BeamModel.ConcreteMaterial;

        // The flag picks the stored parameter set of the tensioned edge. Its ReinforcementDiameter
        // is dereferenced with the null-forgiving operator below, so that set must already hold a
        // diameter before any design call is made.
        var innerLayoutParameters = isUpperEdge ? concreteMaterial.UpperEdgeReinforcementLayoutParameters : concreteMaterial.LowerEdgeReinforcementLayoutParameters;
        // The cover depends on the edge, the longitudinal bar diameter and the shear bar diameter,
        // so it is worked out again on every call and labelled with the symbol c_l for reporting.
        var longitudinalRebarSettings = innerLayoutParameters with
        {
            ActualCover = Calculation<Length>.SymbolOnly(concreteMaterial.GetRequiredBarCover(isUpperEdge, innerLayoutParameters.ReinforcementDiameter!, designShearDiameter), $"c{"l".Sub()}", x => x.ToUnitValue())
        };
        // The returned copy goes straight into the engine call. The designShearDiameter argument
        // only affects this cover, while the engine receives its own shear diameter separately,
        // taken from the design section or the material.
        return longitudinalRebarSettings;
    }

    /// <summary>
    /// Upper edge: hogging moments are negative, so Min(0, M) keeps only the negative part and the
    /// minus sign turns it into a positive design moment. Example: MminULS = -120 kNm gives 120
    /// kNm, and MminULS = +30 kNm gives 0, meaning no top tension from bending.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignULSandSLS_UpperEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, CrossSectionReinforcement? oppositeReinforcement = null, Length designShearDiameter = default)
    {
        // Both SLS moments are clipped the same way as the ULS moment. The long-term one is used
        // for bar spacing and the short-term one for bar diameter.
        return LongReinfDesignEngine.DesignULSandSLS(M_ULS: -MathHelper.Min(0.Nm(), designSection.MminULS),
                                                 M_long: -MathHelper.Min(0.Nm(), designSection.Mmin_SLSCrackWidth_long),
                                                 M_short: -MathHelper.Min(0.Nm(), designSection.Mmin_SLSCrackWidth_short),
                                                 desiredUtilizationRatio: desiredUtilizationRatio,
                                                 concreteSectionCalculations: _modelService.BeamModel.CrossSection.UpperEdgeTensionCalculations,
                                                 reinforcementLayoutParameters: BarLayout(true, designShearDiameter),
                                                 concreteQuality: _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                                 reinforcementQuality: _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                                 nationalAnnex: _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                                 phi_creep: _modelService.BeamModel.Creep,
                                                 shrinkage: _modelService.BeamModel.Shrinkage,
                                                 w_max: _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth ?? Length.FromMeters(double.MaxValue),
                                                 crackSafetyFactor: _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.CrackSafetyFactor,
                                                 sideCover: _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                                 shearDiameter: (designSection.ShearReinforcementGroup as ReinforcementGroupBase)?.Diameter ?? _modelService.BeamModel.ConcreteMaterial.Shear_Diameter,
                                                 isSlabStripSection: _modelService.BeamModel.CrossSection is SlabStripSection,
                                                 As_min_732: designSection.As_min732_ue,
                                                 considerShrinkageInStressCalcs: _modelService.BeamModel.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                                 designChecks: _eurocodeCodeChecker.DesignChecks,
                                                 addMinimumReinforcementWithoutTension: addMinimumReinforcementWithoutTension,
                                                 oppositeReinforcement: oppositeReinforcement);
    }

    /// <summary>
    /// Lower edge: sagging moments are positive, so Max(0, M) keeps only the positive part.
    /// Example: MmaxULS = 200 kNm gives 200 kNm, and MmaxULS = -15 kNm gives 0.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignULSandSLS_LowerEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, CrossSectionReinforcement? oppositeReinforcement = null, Length designShearDiameter = default)
    {
        // Named arguments make this call independent of the engine's parameter order, unlike the
        // positional calls below. It differs from the upper-edge variant only in the sign
        // handling, the lower-edge tension calculations, the lower-edge bar layout, the lower-edge
        // exposure output and As_min732_le. Example for the SLS moments: Mmax_SLSCrackWidth_long =
        // 80 kNm passes 80 kNm, while Mmax_SLSCrackWidth_short = -5 kNm passes 0. When the
        // section's shear group is absent or does not cast to ReinforcementGroupBase, the
        // material's Shear_Diameter is used instead.
        return LongReinfDesignEngine.DesignULSandSLS(M_ULS: MathHelper.Max(0.Nm(), designSection.MmaxULS),
                                                 M_long: MathHelper.Max(0.Nm(), designSection.Mmax_SLSCrackWidth_long),
                                                 M_short: MathHelper.Max(0.Nm(), designSection.Mmax_SLSCrackWidth_short),
                                                 desiredUtilizationRatio: desiredUtilizationRatio,
                                                 concreteSectionCalculations: _modelService.BeamModel.CrossSection.LowerEdgeTensionCalculations,
                                                 reinforcementLayoutParameters: BarLayout(false, designShearDiameter),
                                                 concreteQuality: _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                                 reinforcementQuality: _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                                 nationalAnnex: _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                                 phi_creep: _modelService.BeamModel.Creep,
                                                 shrinkage: _modelService.BeamModel.Shrinkage,
                                                 w_max: _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth ?? Length.FromMeters(double.MaxValue),
                                                 crackSafetyFactor: _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor,
                                                 sideCover: _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                                 shearDiameter: (designSection.ShearReinforcementGroup as ReinforcementGroupBase)?.Diameter ?? _modelService.BeamModel.ConcreteMaterial.Shear_Diameter,
                                                 isSlabStripSection: _modelService.BeamModel.CrossSection is SlabStripSection,
                                                 As_min_732: designSection.As_min732_le,
                                                 considerShrinkageInStressCalcs: _modelService.BeamModel.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                                 designChecks: _eurocodeCodeChecker.DesignChecks,
                                                 addMinimumReinforcementWithoutTension: addMinimumReinforcementWithoutTension,
                                                 oppositeReinforcement: oppositeReinforcement);
    }

    /// <summary>
    /// ULS-only design of the upper edge, using the same sign conversion as
    /// DesignULSandSLS_UpperEdge. The arguments are passed by position, so their order has to match
    /// the DesignULS signature.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignULS_UpperEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, Length designShearDiameter = default)
    {
        // Only the ULS moment is passed; the SLS moments, creep, shrinkage, crack limits and
        // oppositeReinforcement play no part here. When the section's shear group is absent or is
        // not a ReinforcementGroupBase, the shear diameter falls back to 0 m rather than to the
        // material's Shear_Diameter as in DesignULSandSLS_UpperEdge. Example: MminULS = -85 kNm is
        // passed as 85 kNm together with As_min732_ue.
        return LongReinfDesignEngine.DesignULS(desiredUtilizationRatio,
                                              -MathHelper.Min(0.Nm(), designSection.MminULS),
                                              designSection.As_min732_ue,
                                              (designSection.ShearReinforcementGroup as ReinforcementGroupBase)?.Diameter ?? 0.m(),
                                              _modelService.BeamModel.CrossSection.UpperEdgeTensionCalculations,
                                              BarLayout(true, designShearDiameter),
                                              _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                              _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                              _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                              _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                              _modelService.BeamModel.CrossSection is SlabStripSection,
                                              _eurocodeCodeChecker.DesignChecks,
                                              addMinimumReinforcementWithoutTension);
    }

    /// <summary>
    /// ULS-only design of the lower edge; the arguments are positional and in the same order as
    /// DesignULS_UpperEdge.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignULS_LowerEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, Length designShearDiameter = default)
    {
        // Mirror of DesignULS_UpperEdge for sagging moments. MmaxULS = 200 kNm is passed as 200
        // kNm and a hogging -40 kNm as 0, together with the lower-edge tension calculations, the
        // lower-edge bar layout and As_min732_le. The shear-diameter fallback is again 0 m.
        return LongReinfDesignEngine.DesignULS(desiredUtilizationRatio,
                                              MathHelper.Max(0.Nm(), designSection.MmaxULS),
                                              designSection.As_min732_le,
                                              (designSection.ShearReinforcementGroup as ReinforcementGroupBase)?.Diameter ?? 0.m(),
                                              _modelService.BeamModel.CrossSection.LowerEdgeTensionCalculations,
                                              BarLayout(false, designShearDiameter),
                                              _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                              _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                              _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                              _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                              _modelService.BeamModel.CrossSection is SlabStripSection,
                                              _eurocodeCodeChecker.DesignChecks,
                                              addMinimumReinforcementWithoutTension);
    }

    /// <summary>
    /// SLS-only design of the upper edge. The arguments are positional, so the long-term moment
    /// must come before the short-term one.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignSLS_UpperEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, CrossSectionReinforcement? oppositeReinforcement = null, Length designShearDiameter = default)
    {
        // The positional order is: utilization ratio, long-term moment, short-term moment, minimum
        // area, shear diameter, tension calculations, bar layout, concrete, steel, national annex,
        // crack safety factor, maximum crack width, creep, shrinkage, side cover, slab-strip flag,
        // shrinkage setting, design checks, minimum-reinforcement flag and opposite reinforcement.
        // The shear diameter is read from ShearReinforcementGroup directly, without the cast used
        // by the ULS methods, and defaults to 0 m. With no maximum crack width from the upper-edge
        // exposure, double.MaxValue millimetres is passed, a limit no finite crack width reaches.
        return LongReinfDesignEngine.DesignSLS(desiredUtilizationRatio,
                                              -MathHelper.Min(0.Nm(), designSection.Mmin_SLSCrackWidth_long),
                                              -MathHelper.Min(0.Nm(), designSection.Mmin_SLSCrackWidth_short),
                                              designSection.As_min732_ue,
                                              designSection.ShearReinforcementGroup?.Diameter ?? 0.m(),
                                              _modelService.BeamModel.CrossSection.UpperEdgeTensionCalculations,
                                              BarLayout(true, designShearDiameter),
                                              _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                              _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                              _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                              _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.CrackSafetyFactor,
                                              _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_UpperEdge.MaximumCrackWidth ?? double.MaxValue.Millimeters(),
                                              _modelService.BeamModel.Creep,
                                              _modelService.BeamModel.Shrinkage,
                                              _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                              _modelService.BeamModel.CrossSection is SlabStripSection,
                                              _modelService.BeamModel.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                              _eurocodeCodeChecker.DesignChecks,
                                              addMinimumReinforcementWithoutTension,
                                              oppositeReinforcement);
    }

    /// <summary>
    /// SLS-only design of the lower edge, built the same way as the upper-edge version apart from
    /// the sign handling and the lower-edge exposure values.
    /// </summary>
    public Result<CrossSectionReinforcement> DesignSLS_LowerEdge(ConcreteDesignSection designSection, double desiredUtilizationRatio, bool addMinimumReinforcementWithoutTension = false, CrossSectionReinforcement? oppositeReinforcement = null, Length designShearDiameter = default)
    {
        // Same positional layout as DesignSLS_UpperEdge, with the moments clipped by Max(0, M) and
        // the crack safety factor and maximum crack width taken from the lower-edge exposure
        // output. Example: a long-term 90 kNm and a short-term 110 kNm pass unchanged, while -10
        // kNm in either would pass as 0. oppositeReinforcement is handed through unchanged.
        return LongReinfDesignEngine.DesignSLS(desiredUtilizationRatio,
                                              MathHelper.Max(0.Nm(), designSection.Mmax_SLSCrackWidth_long),
                                              MathHelper.Max(0.Nm(), designSection.Mmax_SLSCrackWidth_short),
                                              designSection.As_min732_le,
                                              designSection.ShearReinforcementGroup?.Diameter ?? 0.m(),
                                              _modelService.BeamModel.CrossSection.LowerEdgeTensionCalculations,
                                              BarLayout(false, designShearDiameter),
                                              _modelService.BeamModel.ConcreteMaterial.ConcreteQuality,
                                              _modelService.BeamModel.ConcreteMaterial.LongitudinalReinforcementQuality,
                                              _modelService.BeamModel.ConcreteMaterial.NationalAnnex,
                                              _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.CrackSafetyFactor,
                                              _modelService.BeamModel.ConcreteMaterial.ExposureClassOutputParameters_LowerEdge.MaximumCrackWidth ?? double.MaxValue.Millimeters(),
                                              _modelService.BeamModel.Creep,
                                              _modelService.BeamModel.Shrinkage,
                                              _modelService.BeamModel.ConcreteMaterial.Side_ActualCover,
                                              _modelService.BeamModel.CrossSection is SlabStripSection,
                                              _modelService.BeamModel.CalculationSettings.ConsiderShrinkageInStressCalculations,
                                              _eurocodeCodeChecker.DesignChecks,
                                              addMinimumReinforcementWithoutTension,
                                              oppositeReinforcement);
    }
}
