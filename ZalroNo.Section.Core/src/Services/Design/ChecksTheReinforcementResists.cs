/*
 * Sorts each design check kind into those the longitudinal bars answer and those they do not,
 * using a single switch expression. The true arm covers bending, chord, steel stress, crack
 * control, reinforcement limits, bar layout, bond and lap rows, and axial or biaxial flexure rows.
 * The false arm covers shear and links, concrete stress, prestress, hollow-core, fire, member,
 * ledge, cover and tolerance rows, plus the remaining lap, fatigue and seismic variants listed
 * there. The result depends only on the enum value passed in. No section, load or reinforcement
 * state is read, so the same check always gives the same answer.
 */
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Which proposal candidates vary the longitudinal reinforcement.
/// A longitudinal-resisting check's <c>Failure</c> means more steel; a
/// geometry / concrete-strength / shear / crack-control check's does not —
/// more steel changes neither the resistance gate nor the crack criterion.
/// Exhaustive over <see cref="DesignCheckType"/> so a new check is reviewed
/// here rather than silently defaulted.
/// </summary>
public static class ChecksTheReinforcementResists {
    /// <summary>
    /// Returns true for any value named in the first arm and false for any value named in the
    /// second. Both arms list values explicitly and there is no discard arm, so a DesignCheckType
    /// value missing from both lists makes the switch expression throw SwitchExpressionException at
    /// run time rather than fall back to false. That includes a newly added enum member or an
    /// integer cast to the enum. Each new check type therefore has to be placed in one of the two
    /// lists here before it reaches this method. Moving a value between the lists flips whether a
    /// failure of that check counts as something more or different longitudinal steel could
    /// resolve.
    /// </summary>
    public static bool Includes(DesignCheckType check) => check switch {
        // The engine's rows the longitudinal bars answer: bending and its chord, the steel's stress,
        // crack control, the longitudinal reinforcement limits and the bars' own layout.
        DesignCheckType.UlsBending or
        DesignCheckType.UlsLongitudinalChordAdequacy or
        DesignCheckType.SlsSteelStress or
        DesignCheckType.SlsCrackWidth or
        DesignCheckType.SlsMinReinforcementCrackControl or
        DesignCheckType.SlsSkinReinforcement or
        DesignCheckType.DetailingReinforcement or
        DesignCheckType.DetailingBarSpacing or
        DesignCheckType.DetailingSlabMaxSpacing or
        DesignCheckType.DetailingCover or
        DesignCheckType.LapLength or
        DesignCheckType.UltimateBondStress or
        DesignCheckType.MaximumLongitudinalF or
        DesignCheckType.SlabReinforcementDesign or
        DesignCheckType.FlexuralResistance or
        DesignCheckType.BiaxialFlexure or
        DesignCheckType.CombinedBendingAndAxial or
        DesignCheckType.BiaxialCrackControl or
        DesignCheckType.SlenderSecondOrderBiaxial or
        DesignCheckType.MinimumFlexuralReinforcement or
        DesignCheckType.MaximumFlexuralReinforcement or
        DesignCheckType.AxialCompressionResistance or
        DesignCheckType.AxialTensionResistance or
        DesignCheckType.SlenderSecondOrderUniaxial or
        DesignCheckType.MinimumColumnReinforcement or
        DesignCheckType.MaximumColumnReinforcement or
        DesignCheckType.TorsionLongitudinalReinforcement
            => true,

        // The engine's rows the bars do not answer: the links, the concrete, the prestress, the
        // member, the fire tables and the ledges.
        DesignCheckType.UlsShear or
        DesignCheckType.UlsTorsion or
        DesignCheckType.UlsShearTorsionInteraction or
        DesignCheckType.UlsTorsionLinks or
        DesignCheckType.UlsWebFlangeShear or
        DesignCheckType.UlsInterfaceShear or
        DesignCheckType.SlsConcreteStress or
        DesignCheckType.SlsConcreteStressQuasiPermanent or
        DesignCheckType.SlsRestraintCrackWidth or
        DesignCheckType.DetailingStirrups or
        DesignCheckType.DetailingLinkMandrel or
        DesignCheckType.DetailingTendonSpacing or
        DesignCheckType.PrestressJacking or
        DesignCheckType.PrestressInitialForce or
        DesignCheckType.PrestressTransferConcrete or
        DesignCheckType.SlsPrestressTendonStress or
        DesignCheckType.PrestressDecompression or
        DesignCheckType.PrestressBrittleFailure or
        DesignCheckType.HollowCoreWebShear or
        DesignCheckType.HollowCoreToppingShearTension or
        DesignCheckType.HollowCoreSpallingAtRelease or
        DesignCheckType.HollowCoreFilledCores or
        DesignCheckType.ProductStandardNotIdentified or
        DesignCheckType.FireSlabThickness or
        DesignCheckType.FireStrandAxisDistance or
        DesignCheckType.FireShearAtSupport or
        DesignCheckType.FireSolidSlabThickness or
        DesignCheckType.FireAxisDistance or
        DesignCheckType.FireBeamAxisDistance or
        DesignCheckType.FireColumn or
        DesignCheckType.FireWall or
        DesignCheckType.MemberCrackedState or
        DesignCheckType.MemberEndAnchorage or
        DesignCheckType.MemberBearingLength or
        DesignCheckType.MemberTopFibreTension or
        DesignCheckType.MemberSag or
        DesignCheckType.MemberMovementAfterFinishes or
        DesignCheckType.LedgeTie or
        DesignCheckType.LedgeHangers or
        DesignCheckType.LedgeNode or
        DesignCheckType.LedgeNibLinks or
        DesignCheckType.LedgeSlabBearing or
        DesignCheckType.BeamSplittingAtRelease or
        DesignCheckType.BeamBurstingAtRelease or
        DesignCheckType.BeamSpallingAtRelease or
        DesignCheckType.BeamLateralStability or
        DesignCheckType.LinksNearASupport or
        DesignCheckType.GroutedJointShearCapacity or
        DesignCheckType.SlabVEdPunchingShear or
        DesignCheckType.SlabPunchingShearSet or
        DesignCheckType.TopAndBottomLayerSelection or
        DesignCheckType.ReinforcementFitsInSection or
        DesignCheckType.RectangularConcreteMaterialCoverage or
        DesignCheckType.MinimumCoverIncreaseForLargeBars or
        DesignCheckType.MinimumCuringCover or
        DesignCheckType.DesignWorkingLifeCoverIncrease or
        DesignCheckType.ConstructionTolerance or
        DesignCheckType.EffectiveDepthForCurrentLayout or
        DesignCheckType.MinimumBarSpacing or
        DesignCheckType.StrutSlenderness or
        DesignCheckType.ShearResistanceWithoutReinforcement or
        DesignCheckType.ShearResistanceWithReinforcement or
        DesignCheckType.TorsionResistance or
        DesignCheckType.MinimumTransverseShearReinforcement or
        DesignCheckType.MaximumTransverseShearSpacing or
        DesignCheckType.ShearTensionReinforcementAndDetailing or
        DesignCheckType.ShearCompressionChord or
        DesignCheckType.LocalPunchingAndEdgeBeam or
        DesignCheckType.SlsSteelStress or
        DesignCheckType.MinimumCrackReinforcement or
        DesignCheckType.CrackWidths or
        DesignCheckType.StressesAndCracking or
        DesignCheckType.FatigueLimitState or
        DesignCheckType.DeflectionLimitState or
        DesignCheckType.TensileCrackControlState or
        DesignCheckType.CompressiveStressLimitState or
        DesignCheckType.ConcreteStressMinimumCheck or
        DesignCheckType.AnchorageBondAndLapSplices or
        DesignCheckType.AnchorageBondAndLapSplicesBackup or
        DesignCheckType.LapSpliceLongAbutting or
        DesignCheckType.LapSpliceTransverse or
        DesignCheckType.CoupledWallResistanceAndLapSpliceXu or
        DesignCheckType.FrameSupportedLapSpliceXu or
        DesignCheckType.FatigueClassLteK2Xu or
        DesignCheckType.WallSeismicLapIfc or
        DesignCheckType.WallSeismicLapXd or
        DesignCheckType.FrameSupportedLapSpliceSeismicIfc or
        DesignCheckType.FrameSupportedLapSpliceSeismicXd or
        DesignCheckType.FatigueClassLteK2Ifc or
        DesignCheckType.FatigueClassLteK2Xd or
        DesignCheckType.SpreadSettlementPlacement or
        DesignCheckType.UnsupportedMoreThan25PctExtraction or
        DesignCheckType.QuayJointRequirement or
        DesignCheckType.AltAlternativesAllFail
            => false,
    };
}
