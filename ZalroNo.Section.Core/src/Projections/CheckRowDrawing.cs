/*
 * Maps each design check type to a yes-or-no flag saying whether its row gets a strain profile and
 * a force block, using one switch expression with no other state. The checks that answer yes are
 * the strain-force check, the ISO cold-formed strength check, the two Ec5 bending checks, the Gost
 * strength check, the Ec5 size-effect check, and the engine's ULS bending, SLS stress and
 * prestress decompression or tendon-stress checks. Every other listed type answers no, and the
 * discard arm makes any type not listed answer no as well. The drawing and the check text can both
 * read this one flag.
 */
namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Whether a ULS check's row is drawn with a strain profile and a force block above its stage bar.
/// Decided once, from the check's type, so the drawing and the check's words cannot disagree about
/// which checks have one.
/// </summary>
public static class CheckRowDrawing
{
    /// <summary>
    /// Returns true only for types named in an arm that yields true. For example, UlsBending falls
    /// in the grouped engine arm and gives true, while UlsShear falls in the long grouped arm and
    /// gives false. Arms joined with "or" share one result, and each type is named once, so moving
    /// a type between arms changes only that type. A newly added enum value matches the discard arm
    /// and gives false, with no strain profile drawn, until an arm for it is added. Because of that
    /// fallback the method never throws for an unlisted value.
    /// </summary>
    public static bool ShowsStrainForce(DesignCheckType type) => type switch
    {
        DesignCheckType.StrainForce => true,
        DesignCheckType.Warnings => false,
        DesignCheckType.MinMaxReinforcement => false,
        DesignCheckType.AnalysisStrategy => false,
        DesignCheckType.ColdFormedStrengthIso => true,
        DesignCheckType.EurocodeBendingEc5Asp => true,
        DesignCheckType.EurocodeBendingEc5Nasp => true,
        DesignCheckType.AxialResistance => false,
        DesignCheckType.BareConcreteCrushing => false,
        DesignCheckType.ColdFormedRestrictionAssessment => false,
        DesignCheckType.ColdFormedSmeasuredOverSeffImpossible => false,
        DesignCheckType.ColdFormedShift => false,
        DesignCheckType.ColdFormedOuterFibreNotInDfwIso => false,
        DesignCheckType.ConcreteCrushing => false,
        DesignCheckType.ColdFormedDistributedUlsIso => false,
        DesignCheckType.GostStrength => true,
        DesignCheckType.Ec5KwgSizeEffect => true,
        DesignCheckType.ColdFormedUlsNeutralAxis => false,
        DesignCheckType.ColdFormedLocalBuckling => false,
        DesignCheckType.ColdFormedModelledConfinement => false,
        DesignCheckType.ColdFormedCanOnA4Versus2016 => false,
        DesignCheckType.ColdFormedActive => false,
        DesignCheckType.ColdFormedOrientation => false,
        DesignCheckType.Rules118162Active => false,
        DesignCheckType.Rules118162Phase => false,
        DesignCheckType.BondStrengthF => false,
        DesignCheckType.BondStrengthH => false,
        DesignCheckType.Snos => false,
        DesignCheckType.LongSpanAccMax => false,
        DesignCheckType.Ec5SlendernessHGradient => false,
        DesignCheckType.Ec5SlendernessStability => false,
        DesignCheckType.Ec5SlendernessPreCrisisBuckling => false,
        DesignCheckType.Ec5KwgBehaviourClass => false,
        DesignCheckType.LinkSpacingMaximum => false,
        DesignCheckType.LinkSpacingMinimum => false,
        DesignCheckType.Rules93651ResistanceApproximation => false,
        DesignCheckType.Gb50010Beff => false,
        DesignCheckType.Rules93651Es => false,
        DesignCheckType.EsLimit => false,
        DesignCheckType.Rules93651TbbiSharp259 => false,
        DesignCheckType.Rules936512016FycPartialFactor110 => false,
        DesignCheckType.BoxWallThickness => false,
        DesignCheckType.BoxWallSlenderness => false,
        DesignCheckType.Gb500100274Ncrco => false,
        DesignCheckType.Rules94da1Resistance or DesignCheckType.Rules94da1Teff => false,
        DesignCheckType.Rules936512016Gamma7 => false,
        DesignCheckType.ShearResistance => false,
        DesignCheckType.SlsCrackWidth => false,
        DesignCheckType.Deflection => false,
        DesignCheckType.ConcreteStressLimit or DesignCheckType.SteelStressLimit or DesignCheckType.ConcreteFatigue
            or DesignCheckType.SteelFatigue or DesignCheckType.TorsionResistance => false,
        DesignCheckType.Punching => false,
        DesignCheckType.Anchorage => false,
        // The engine's own check types (ZalroNo.Section.DesignCodes).
        DesignCheckType.UlsBending or DesignCheckType.UlsLongitudinalChordAdequacy or DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent or DesignCheckType.SlsSteelStress or DesignCheckType.PrestressDecompression or DesignCheckType.SlsPrestressTendonStress
            => true,
        DesignCheckType.UlsShear or DesignCheckType.UlsTorsion or DesignCheckType.UlsShearTorsionInteraction or DesignCheckType.DetailingReinforcement or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingCover or DesignCheckType.DetailingStirrups or DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce or DesignCheckType.PrestressTransferConcrete or DesignCheckType.DetailingSlabMaxSpacing or DesignCheckType.SlsMinReinforcementCrackControl or DesignCheckType.SlsRestraintCrackWidth or DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.HollowCoreSpallingAtRelease or DesignCheckType.ProductStandardNotIdentified or DesignCheckType.DetailingTendonSpacing or DesignCheckType.SlsSkinReinforcement or DesignCheckType.UlsWebFlangeShear or DesignCheckType.FireSlabThickness or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireShearAtSupport or DesignCheckType.FireSolidSlabThickness or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.FireColumn or DesignCheckType.FireWall or DesignCheckType.UlsTorsionLinks or DesignCheckType.PrestressBrittleFailure or DesignCheckType.UlsInterfaceShear or DesignCheckType.MemberCrackedState or DesignCheckType.MemberEndAnchorage or DesignCheckType.MemberBearingLength or DesignCheckType.DetailingLinkMandrel or DesignCheckType.MemberTopFibreTension or DesignCheckType.HollowCoreFilledCores or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease or DesignCheckType.BeamLateralStability or DesignCheckType.LedgeSlabBearing or DesignCheckType.LinksNearASupport or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes or DesignCheckType.LapLength or DesignCheckType.UltimateBondStress or DesignCheckType.GroutedJointShearCapacity or DesignCheckType.MaximumLongitudinalF or DesignCheckType.SlabVEdPunchingShear or DesignCheckType.SlabPunchingShearSet or DesignCheckType.SlabReinforcementDesign
            => false,
        // The names the engine never produces.
        _ => false,
    };
}
