/*
 * Sorts each design check type into one of six families, each a nested sealed record under a
 * closed abstract record. Of maps a check type through a switch expression that builds a new
 * family instance on every call. Callers then test the result by type, as IsFire does with an
 * is-pattern, and record equality makes two instances of the same family compare equal. The switch
 * has no discard arm, so a check type that no arm lists, such as a newly added enum member or an
 * out-of-range cast value, throws a SwitchExpressionException at runtime rather than falling into
 * a default family.
 */
namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// The family a <see cref="DesignCheckType"/> belongs to.
/// </summary>
public abstract record CheckFamily
{
    /// <summary>
    /// Because this constructor is private, only types nested inside CheckFamily can derive from
    /// it, so the six nested records are the only possible families and a type test against them
    /// has no unknown subclass to handle. Adding a family means nesting a new record here and
    /// routing check types to it in Of; a check type moved between families changes what IsFire and
    /// any other family test report for it.
    /// </summary>
    private CheckFamily()
    {
    }

    /// <summary>
    /// Gets a value indicating whether the given check is in the fire family.
    /// </summary>
    /// <param name="type">The check type to classify.</param>
    /// <returns><c>true</c> when the given check is in the fire family.</returns>
    public static bool IsFire(DesignCheckType type) => Of(type) is Fire;

    /// <summary>
    /// Classifies a check.
    /// </summary>
    /// <param name="type">The type to classify.</param>
    /// <returns>The family of the check.</returns>
    public static CheckFamily Of(DesignCheckType type) => type switch
    {
        DesignCheckType.UlsShear or DesignCheckType.UlsTorsion
            or DesignCheckType.UlsShearTorsionInteraction
            or DesignCheckType.UlsLongitudinalChordAdequacy
            or DesignCheckType.HollowCoreWebShear
            or DesignCheckType.HollowCoreToppingShearTension
            or DesignCheckType.UlsWebFlangeShear
            or DesignCheckType.UlsTorsionLinks or DesignCheckType.UlsInterfaceShear
            or DesignCheckType.HollowCoreFilledCores
            or DesignCheckType.LedgeTie or DesignCheckType.LedgeHangers
            or DesignCheckType.LedgeNode or DesignCheckType.LedgeNibLinks
            or DesignCheckType.LinksNearASupport => new Shear(),

        DesignCheckType.HollowCoreSpallingAtRelease
            or DesignCheckType.MemberEndAnchorage
            or DesignCheckType.BeamSplittingAtRelease
            or DesignCheckType.BeamBurstingAtRelease or DesignCheckType.BeamSpallingAtRelease
            => new EndZone(),

        DesignCheckType.UlsBending
            or DesignCheckType.PrestressBrittleFailure => new Bending(),

        DesignCheckType.SlsConcreteStress or DesignCheckType.SlsConcreteStressQuasiPermanent
            or DesignCheckType.SlsSteelStress
            or DesignCheckType.SlsCrackWidth
            or DesignCheckType.PrestressJacking or DesignCheckType.PrestressInitialForce
            or DesignCheckType.PrestressTransferConcrete
            or DesignCheckType.SlsPrestressTendonStress or DesignCheckType.PrestressDecompression
            or DesignCheckType.SlsMinReinforcementCrackControl
            or DesignCheckType.SlsRestraintCrackWidth
            or DesignCheckType.SlsSkinReinforcement
            or DesignCheckType.MemberCrackedState
            or DesignCheckType.MemberTopFibreTension
            or DesignCheckType.MemberSag
            or DesignCheckType.MemberMovementAfterFinishes => new Stresses(),

        DesignCheckType.FireSlabThickness or DesignCheckType.FireStrandAxisDistance
            or DesignCheckType.FireShearAtSupport
            or DesignCheckType.FireSolidSlabThickness
            or DesignCheckType.FireAxisDistance or DesignCheckType.FireBeamAxisDistance
            or DesignCheckType.FireColumn or DesignCheckType.FireWall => new Fire(),

        DesignCheckType.DetailingReinforcement
            or DesignCheckType.DetailingBarSpacing or DesignCheckType.DetailingCover
            or DesignCheckType.DetailingStirrups
            or DesignCheckType.DetailingSlabMaxSpacing
            or DesignCheckType.ProductStandardNotIdentified
            or DesignCheckType.DetailingTendonSpacing
            or DesignCheckType.MemberBearingLength
            or DesignCheckType.DetailingLinkMandrel
            or DesignCheckType.BeamLateralStability
            or DesignCheckType.LedgeSlabBearing => new Detailing(),
    };

    /// <summary>
    /// Shear.
    /// </summary>
    public sealed record Shear : CheckFamily;

    /// <summary>
    /// End zone.
    /// </summary>
    public sealed record EndZone : CheckFamily;

    /// <summary>
    /// Flexural.
    /// </summary>
    public sealed record Bending : CheckFamily;

    /// <summary>
    /// Serviceability stress.
    /// </summary>
    public sealed record Stresses : CheckFamily;

    /// <summary>
    /// Fire.
    /// </summary>
    public sealed record Fire : CheckFamily;

    /// <summary>
    /// Detailing.
    /// </summary>
    public sealed record Detailing : CheckFamily;
}
