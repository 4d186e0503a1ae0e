using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Which proposal candidates vary the longitudinal reinforcement (§4.4).
/// A longitudinal-resisting check's <c>Failure</c> means more steel; a
/// geometry / concrete-strength / shear / crack-control check's does not —
/// more steel changes neither the resistance gate nor the crack criterion.
/// Exhaustive over <see cref="DesignCheckType"/> so a new check is reviewed
/// here rather than silently defaulted.
/// </summary>
public static class ChecksTheReinforcementResists {
    /// <summary>
    /// True means a failing check can be answered by changing the longitudinal bars, so its
    /// proposals vary that steel; false means they cannot. There is no discard arm. A new enum
    /// member must be placed in one group, or the compiler warns about the switch. An unlisted
    /// value reaching it at run time throws SwitchExpressionException instead of quietly counting
    /// as false.
    /// </summary>
    public static bool Includes(DesignCheckType check) => check switch {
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
