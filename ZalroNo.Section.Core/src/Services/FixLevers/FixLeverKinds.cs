/*
 * Maps each design check row to the ordered kinds of change that could clear it. The For method
 * sends three groups of rows to the three lists: bending rows get Bending, shear rows get Shear,
 * and crack-width rows get CrackWidth. Each group has one older row name and one engine row name.
 * Every other listed row, and any value the switch does not name, falls to null through the
 * discard arm. That null means the question does not apply, not that the list is empty. Table is
 * the one shared instance that holds the fixed lists, and a caller reads the answer for a row
 * through its For method.
 */
namespace ZalroNo.Section.Core.Services.FixLevers;

using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Which levers stand between a failing check and a design that passes it.
///
/// <see cref="Table"/> is the answer to "what could you change here" for each
/// check row.
/// </summary>
public sealed record FixLeverKinds
{
    /// <summary>what bending may change, in the order the designer would try it</summary>
    public required ImmutableArray<LeverKind> Bending { get; init; }

    /// <summary>
    /// The levers served for both Shear_plain and UlsShear rows. In Table this list opens with the
    /// two link levers, changing existing links and then adding links, before the height, width and
    /// concrete class changes. Bending and crack width never offer links, so this list is the only
    /// place link changes come from.
    /// </summary>
    public required ImmutableArray<LeverKind> Shear { get; init; }

    /// <summary>
    /// The levers served for both CrackWidth_w_s_max and SlsCrackWidth rows. In Table it is the
    /// bending list without the concrete class lever: bar count, bar diameter, height, then width.
    /// So a failing crack-width row is never offered a stronger concrete grade.
    /// </summary>
    public required ImmutableArray<LeverKind> CrackWidth { get; init; }

    /// <summary>
    /// What may change to clear a row, or null when that row has no answer the
    /// designer could act on.
    ///
    /// A null here is not "no levers were found". It is the statement that the
    /// question does not apply.
    /// </summary>
    public ImmutableArray<LeverKind>? For(DesignCheckType row) => row switch
    {
        DesignCheckType.Bending_uls => Bending,
        DesignCheckType.Shear_plain => Shear,
        DesignCheckType.CrackWidth_w_s_max => CrackWidth,

        DesignCheckType.Section_width or DesignCheckType.Clear_spacing
            or DesignCheckType.DetailingCover or DesignCheckType.Prestress_cross_section or DesignCheckType.Prestress_not_overdone
            or DesignCheckType.Lmin or DesignCheckType.M0_cracking or DesignCheckType.CrackWidth_min_steel
            or DesignCheckType.SLS_qp_stress or DesignCheckType.Fatigue_general or DesignCheckType.Fatigue_shear
            or DesignCheckType.Fire_width or DesignCheckType.Fire_asdreq_410 or DesignCheckType.Fire_crack_REI120
            or DesignCheckType.Fire_crack_bcu or DesignCheckType.Fire_crack_two_short or DesignCheckType.Fire_shear
            or DesignCheckType.Fire_bar_diameter or DesignCheckType.Fire_prestress_ap or DesignCheckType.Case_000_im55
            or DesignCheckType.Case_102_im55 or DesignCheckType.Case_103_im55 or DesignCheckType.Case_104_im55
            or DesignCheckType.Case_105_im55 or DesignCheckType.Case_106_im55 or DesignCheckType.Case_107_im55
            or DesignCheckType.Case_108_im55 or DesignCheckType.Case_612_im55 or DesignCheckType.Case_622_im55
            or DesignCheckType.Case_232_im55 or DesignCheckType.Case_242_im55 or DesignCheckType.Case_252_im55
            or DesignCheckType.Case_662_im55 or DesignCheckType.Case_672_im55 or DesignCheckType.Case_252_im55_old
            or DesignCheckType.Case_612_im55_old or DesignCheckType.Case_622_im55_old or DesignCheckType.NA_613_im55
            or DesignCheckType.NA_623_im55 or DesignCheckType.NA_624_im55 or DesignCheckType.NA_634_im55
            or DesignCheckType.NA_644_im55 or DesignCheckType.CrackWidth_s_r_max or DesignCheckType.CrackWidth_s_max_sls
            => null,
        // The engine's own check types (ZalroNo.Section.DesignCodes).
        DesignCheckType.UlsBending
            => Bending,
        DesignCheckType.UlsShear
            => Shear,
        DesignCheckType.SlsCrackWidth
            => CrackWidth,
        DesignCheckType.UlsTorsion or DesignCheckType.UlsShearTorsionInteraction or DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent or DesignCheckType.SlsSteelStress or DesignCheckType.DetailingReinforcement or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingStirrups or DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce or DesignCheckType.PrestressTransferConcrete or DesignCheckType.SlsPrestressTendonStress or DesignCheckType.PrestressDecompression or DesignCheckType.DetailingSlabMaxSpacing or DesignCheckType.SlsMinReinforcementCrackControl or DesignCheckType.SlsRestraintCrackWidth or DesignCheckType.UlsLongitudinalChordAdequacy or DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.HollowCoreSpallingAtRelease or DesignCheckType.ProductStandardNotIdentified or DesignCheckType.DetailingTendonSpacing or DesignCheckType.SlsSkinReinforcement or DesignCheckType.UlsWebFlangeShear or DesignCheckType.FireSlabThickness or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireShearAtSupport or DesignCheckType.FireSolidSlabThickness or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.FireColumn or DesignCheckType.FireWall or DesignCheckType.UlsTorsionLinks or DesignCheckType.PrestressBrittleFailure or DesignCheckType.UlsInterfaceShear or DesignCheckType.MemberCrackedState or DesignCheckType.MemberEndAnchorage or DesignCheckType.MemberBearingLength or DesignCheckType.DetailingLinkMandrel or DesignCheckType.MemberTopFibreTension or DesignCheckType.HollowCoreFilledCores or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease or DesignCheckType.BeamLateralStability or DesignCheckType.LedgeSlabBearing or DesignCheckType.LinksNearASupport or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes or DesignCheckType.LapLength or DesignCheckType.UltimateBondStress or DesignCheckType.GroutedJointShearCapacity or DesignCheckType.MaximumLongitudinalF or DesignCheckType.SlabVEdPunchingShear or DesignCheckType.SlabPunchingShearSet or DesignCheckType.SlabReinforcementDesign
            => null,
        // The names the engine never produces.
        _ => null,
    };

    /// <summary>
    /// The single instance built once by the static property initializer, with fixed contents for
    /// all three lists. The order inside each array follows the bending summary's "order the
    /// designer would try it", so reordering these entries changes which lever comes first. For
    /// example, Table.For(DesignCheckType.UlsShear) returns five kinds starting with Links.
    /// Table.For(DesignCheckType.Fire_shear) returns null, even though that row is also about
    /// shear.
    /// </summary>
    public static FixLeverKinds Table { get; } = new()
    {
        Bending = [LeverKind.BarCount.Instance, LeverKind.BarDiameter.Instance, LeverKind.SectionHeight.Instance, LeverKind.SectionWidth.Instance, LeverKind.ConcreteClass.Instance],
        Shear = [LeverKind.Links.Instance, LeverKind.LinksAdded.Instance, LeverKind.SectionHeight.Instance, LeverKind.SectionWidth.Instance, LeverKind.ConcreteClass.Instance],
        CrackWidth = [LeverKind.BarCount.Instance, LeverKind.BarDiameter.Instance, LeverKind.SectionHeight.Instance, LeverKind.SectionWidth.Instance],
    };
}
