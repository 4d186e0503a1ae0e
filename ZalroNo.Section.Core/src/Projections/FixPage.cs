using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.SLS;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Formatting;
using UnitsNet;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The page on which a failed check's reinforcement can be adjusted to make it pass — or
/// the absence of one: a check with no single page to adjust, or a check that never fails.
/// </summary>
public abstract record FixPage
{
    /// <summary>
    /// The private constructor means only the three nested records can derive from FixPage, so a
    /// switch over On, NoSinglePage and NeverFails covers every case.
    /// </summary>
    private FixPage()
    {
    }

    /// <summary>The check's reinforcement is adjusted on <paramref name="Page"/>.</summary>
    public sealed record On(RailPage Page) : FixPage;

    /// <summary>The check has no single page of its own on which to adjust it.</summary>
    public sealed record NoSinglePage : FixPage;

    /// <summary>The check cannot fail, so there is nothing to adjust.</summary>
    public sealed record NeverFails : FixPage;

    /// <summary>The page on which this check's reinforcement may be adjusted, or the decision
    /// that there is none to adjust. Keyed by <see cref="DesignCheckType"/> because that enum is
    /// the closed set a clause reports itself under. The switch has no default arm, so a check
    /// that is added is not silently given an answer: naming the page it belongs on, or stating
    /// plainly that it has no page of its own to adjust, is a decision made here.</summary>
    public static FixPage For(DesignCheckType type) => type switch
    {
        DesignCheckType.MEd => new On(RailPage.Longitudinal),
        DesignCheckType.VEd => new On(RailPage.Shear),
        DesignCheckType.VRedMax => new NoSinglePage(),
        DesignCheckType.VsAct => new NoSinglePage(),
        DesignCheckType.TRecMax => new NoSinglePage(),
        DesignCheckType.MmitMax => new NoSinglePage(),
        DesignCheckType.AsBend => new On(RailPage.Longitudinal),
        DesignCheckType.SigC => new On(RailPage.Longitudinal),
        DesignCheckType.SigPrestressedAT => new On(RailPage.Longitudinal),
        DesignCheckType.SigPrestressedCom => new On(RailPage.Longitudinal),
        DesignCheckType.AsTension => new On(RailPage.Shear),
        DesignCheckType.AswStirrup => new On(RailPage.Shear),
        DesignCheckType.SigS => new On(RailPage.Prestressing),
        DesignCheckType.RhoPMin => new On(RailPage.Prestressing),
        DesignCheckType.RhoPMax => new On(RailPage.Prestressing),
        DesignCheckType.RhoWMin => new On(RailPage.Shear),
        DesignCheckType.RhoWMax => new On(RailPage.Shear),
        DesignCheckType.ACcRat => new On(RailPage.Longitudinal),
        DesignCheckType.ASer => new On(RailPage.Longitudinal),
        DesignCheckType.AL => new On(RailPage.Longitudinal),
        DesignCheckType.SigSl => new On(RailPage.Longitudinal),
        DesignCheckType.ASurf => new NoSinglePage(),
        DesignCheckType.AsMinCra => new NoSinglePage(),
        DesignCheckType.AsMinDuc => new NoSinglePage(),
        DesignCheckType.AsMinBal => new On(RailPage.Prestressing),
        DesignCheckType.HxMin => new NeverFails(),
        DesignCheckType.PaMin => new On(RailPage.Prestressing),
        DesignCheckType.PlMin => new On(RailPage.Longitudinal),
        DesignCheckType.VRdLMax => new On(RailPage.Shear),
        DesignCheckType.PbuModI => new NoSinglePage(),
        DesignCheckType.PbuModIP => new NoSinglePage(),
        DesignCheckType.IsActive => new NoSinglePage(),
        DesignCheckType.IshMin => new NoSinglePage(),
        DesignCheckType.SigSm => new NoSinglePage(),
        DesignCheckType.SigPrestressedBT => new NoSinglePage(),
        DesignCheckType.SigPrime => new NoSinglePage(),
        DesignCheckType.SigPrestressedBC => new NoSinglePage(),
        DesignCheckType.RhoSigB => new On(RailPage.Shear),
        DesignCheckType.RhoSigT => new On(RailPage.Longitudinal),
        DesignCheckType.CompressionResultant => new NoSinglePage(),
        DesignCheckType.TensionResultant => new NoSinglePage(),
        DesignCheckType.CompressiveMismatch => new NoSinglePage(),
        DesignCheckType.TensileMismatch => new NoSinglePage(),
        DesignCheckType.SlsCrackWidth => new NoSinglePage(),
        DesignCheckType.DeflectionShortTerm or DesignCheckType.DeflectionLongTerm => new NoSinglePage(),
        DesignCheckType.CoverMin => new NoSinglePage(),
        DesignCheckType.BarSpacingMin => new NoSinglePage(),
        DesignCheckType.BarSpacingMax => new NoSinglePage(),
        DesignCheckType.WebCrippling => new NoSinglePage(),
        // The buckling and lateral-thrust checks have no single page of their own to adjust.
        DesignCheckType.LambdaFlange
            or DesignCheckType.LambdaMin
            or DesignCheckType.InstabilityPanel
            or DesignCheckType.InstabilityOverall
            or DesignCheckType.LoFlange => new NoSinglePage(),
        DesignCheckType.VEdi => new On(RailPage.Shear),
        DesignCheckType.TEd => new NoSinglePage(),
        // The engine's own check types (ZalroNo.Section.DesignCodes).
        DesignCheckType.UlsBending or DesignCheckType.UlsLongitudinalChordAdequacy or DesignCheckType.SlsSteelStress or DesignCheckType.SlsMinReinforcementCrackControl or DesignCheckType.SlsSkinReinforcement or DesignCheckType.DetailingReinforcement or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingSlabMaxSpacing or DesignCheckType.DetailingCover or DesignCheckType.LapLength or DesignCheckType.UltimateBondStress or DesignCheckType.MaximumLongitudinalF or DesignCheckType.SlabReinforcementDesign
            => new On(RailPage.Longitudinal),
        DesignCheckType.UlsShear or DesignCheckType.UlsTorsion or DesignCheckType.UlsShearTorsionInteraction or DesignCheckType.UlsTorsionLinks or DesignCheckType.UlsWebFlangeShear or DesignCheckType.UlsInterfaceShear or DesignCheckType.DetailingStirrups or DesignCheckType.DetailingLinkMandrel or DesignCheckType.LinksNearASupport
            => new On(RailPage.Shear),
        DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce or DesignCheckType.PrestressTransferConcrete or DesignCheckType.SlsPrestressTendonStress or DesignCheckType.PrestressDecompression or DesignCheckType.PrestressBrittleFailure or DesignCheckType.DetailingTendonSpacing
            => new On(RailPage.Prestressing),
        DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent
            => new On(RailPage.Concrete),
        DesignCheckType.SlsRestraintCrackWidth
            => new On(RailPage.CreepShrinkage),
        DesignCheckType.HollowCoreWebShear or DesignCheckType.HollowCoreToppingShearTension or DesignCheckType.HollowCoreSpallingAtRelease or DesignCheckType.HollowCoreFilledCores or DesignCheckType.FireSlabThickness or DesignCheckType.FireStrandAxisDistance or DesignCheckType.FireShearAtSupport or DesignCheckType.FireSolidSlabThickness or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance or DesignCheckType.FireColumn or DesignCheckType.FireWall or DesignCheckType.MemberCrackedState or DesignCheckType.MemberEndAnchorage or DesignCheckType.MemberBearingLength or DesignCheckType.MemberTopFibreTension or DesignCheckType.MemberSag or DesignCheckType.MemberMovementAfterFinishes or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks or DesignCheckType.LedgeSlabBearing or DesignCheckType.BeamSplittingAtRelease or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease or DesignCheckType.BeamLateralStability or DesignCheckType.GroutedJointShearCapacity or DesignCheckType.SlabVEdPunchingShear or DesignCheckType.SlabPunchingShearSet
            => new NoSinglePage(),
        DesignCheckType.ProductStandardNotIdentified
            => new NeverFails(),
        // The names the engine never produces.
        _ => new NoSinglePage(),
    };

    /// <summary>What reinforcement area, if any, this check needs in order to pass; <c>null</c>
    /// when the utilization already states its cause. Only three checks have a single dimension
    /// to adjust: the crack-control reinforcement minimum, the skin (surface) reinforcement, and
    /// the longitudinal-reinforcement minimum area. <see cref="RequiredAreaText"/> reads through
    /// this rather than being asked by every caller, so the answer lives in one place.</summary>
    public static CalcValue<Area>? RequiredArea(DesignCheckResult result)
    {
        // This test runs before the popup is inspected, so when the utilization already states its
        // cause no area is given, even for a popup type that carries one.
        if (DesignCheckNarrativeProjection.StatesItsCause(result.Utilization)) return null;

        // The popup's runtime type decides the answer. A limits result counts only when
        // MinimumArea is the governing limit; any other governing limit falls through to null. The
        // cast gives both Match arms the same nullable type, and an Unknown minimum yields null
        // rather than a number.
        return result.Popup switch
        {
            SlsMinReinforcementCrackControlResult r => r.As_min,
            SkinReinforcementResult r => r.As_surf_req,
            ReinforcementLimitsResult { GoverningLimit: LongitudinalReinforcementLimit.MinimumArea } r =>
                r.MinArm.Minimum.Match(
                    area => (CalcValue<Area>?)area,
                    static (MinimumArea.Unknown _) => null),
            _ => null,
        };
    }

    /// <summary>The reinforcement area, for a check <see cref="RequiredArea"/> can return
    /// one for, as a display-ready string in whole square millimetres; <c>null</c> for every
    /// other check.</summary>
    public static string? RequiredAreaText(DesignCheckResult result)
    {
        // Every null from RequiredArea becomes null here, so a caller cannot tell "cause already
        // stated" apart from "check has no single area".
        if (RequiredArea(result) is not { } area) return null;

        // The area is converted to square millimetres before it is shaped, so any unit the value
        // holds comes out in mm². For example, 0.000452 m² becomes 452 mm² before it is formatted
        // as a whole dimension.
        return DisplayFormat.WithUnit(
            DisplayFormat.AsWholeDimension(area.Value.SquareMillimeters), "mm²");
    }
}
