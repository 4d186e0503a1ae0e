/*
 * Holds one trial's violation terms as a fixed set of required double properties and lets callers
 * reach them by DesignCheckType. The indexer reads a term and With returns a changed copy.
 * OverTheSameBars, AtLeast, Sum and Largest all loop over EveryCheck and go through those two
 * switches, so a record is never changed in place. ReadsTheStirrups splits the checks into the
 * three whose terms OverTheSameBars keeps and all the others, which it zeroes. ToString and
 * PrintMembers write out every property and then Sum and Largest. Adding a term needs a property,
 * a None entry, an arm in each of the three switches and a line in PrintMembers.
 */
using System.Text;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// How far one trial exceeds each design check's limit, one term per check.
/// </summary>
public sealed record ConstraintViolationTerms
{
    /// <summary>A trial with every term zero.</summary>
    public static readonly ConstraintViolationTerms None = new()
    {
        UlsBending = 0,
        UlsShear = 0,
        UlsTorsion = 0,
        UlsShearTorsionInteraction = 0,
        UlsTorsionLinks = 0,
        SlsConcreteStress = 0,
        SlsConcreteStressQuasiPermanent = 0,
        SlsSteelStress = 0,
        SlsCrackWidth = 0,
        DetailingReinforcement = 0,
        DetailingBarSpacing = 0,
        DetailingCover = 0,
        DetailingStirrups = 0,
        DetailingLinkMandrel = 0,
        PrestressJacking = 0,
        PrestressInitialForce = 0,
        PrestressTransferConcrete = 0,
        SlsPrestressTendonStress = 0,
        PrestressDecompression = 0,
        DetailingSlabMaxSpacing = 0,
        SlsMinReinforcementCrackControl = 0,
        SlsSkinReinforcement = 0,
        SlsRestraintCrackWidth = 0,
        UlsLongitudinalChordAdequacy = 0,
        HollowCoreWebShear = 0,
        HollowCoreFilledCores = 0,
        HollowCoreToppingShearTension = 0,
        HollowCoreSpallingAtRelease = 0,
        ProductStandardNotIdentified = 0,
        DetailingTendonSpacing = 0,
        UlsWebFlangeShear = 0,
        FireSlabThickness = 0,
        FireStrandAxisDistance = 0,
        FireShearAtSupport = 0,
        FireSolidSlabThickness = 0,
        FireAxisDistance = 0,
        FireBeamAxisDistance = 0,
        FireColumn = 0,
        FireWall = 0,
        PrestressBrittleFailure = 0,
        UlsInterfaceShear = 0,
        MemberCrackedState = 0,
        MemberTopFibreTension = 0,
        MemberEndAnchorage = 0,
        MemberBearingLength = 0,
        LedgeSlabBearing = 0,
        LedgeTie = 0,
        LedgeHangers = 0,
        LinksNearASupport = 0,
        LedgeNode = 0,
        BeamSplittingAtRelease = 0,
        BeamBurstingAtRelease = 0,
        BeamSpallingAtRelease = 0,
        BeamLateralStability = 0,
        MemberSag = 0,
        MemberMovementAfterFinishes = 0,
        LedgeNibLinks = 0,
    };

    /// <summary>
    /// Holds every check the engine reports (the enum's values up to MemberMovementAfterFinishes;
    /// the later ones are names other callers use), in the order the enum sorts them. The indexer,
    /// With and ReadsTheStirrups throw SwitchExpressionException for any value that has no arm.
    /// </summary>
    private static readonly DesignCheckType[] EveryCheck = Enum.GetValues<DesignCheckType>().Where(c => c <= DesignCheckType.MemberMovementAfterFinishes).ToArray();

    /// <summary>
    /// Every property is required, so any object initializer, None included, must set all of them
    /// or it will not compile. A term above zero is how far the trial exceeds that check's limit. A
    /// term below zero still lowers Sum, but Largest never picks it.
    /// </summary>
    public required double UlsBending { get; init; }

    public required double UlsShear { get; init; }

    public required double UlsTorsion { get; init; }

    public required double UlsShearTorsionInteraction { get; init; }

    public required double UlsTorsionLinks { get; init; }

    public required double SlsConcreteStress { get; init; }

    public required double SlsConcreteStressQuasiPermanent { get; init; }

    public required double SlsSteelStress { get; init; }

    public required double SlsCrackWidth { get; init; }

    public required double DetailingReinforcement { get; init; }

    public required double DetailingBarSpacing { get; init; }

    public required double DetailingCover { get; init; }

    public required double DetailingStirrups { get; init; }

    public required double DetailingLinkMandrel { get; init; }

    public required double PrestressJacking { get; init; }

    public required double PrestressInitialForce { get; init; }

    public required double PrestressTransferConcrete { get; init; }

    public required double SlsPrestressTendonStress { get; init; }

    public required double PrestressDecompression { get; init; }

    public required double DetailingSlabMaxSpacing { get; init; }

    public required double SlsMinReinforcementCrackControl { get; init; }

    public required double SlsSkinReinforcement { get; init; }

    public required double SlsRestraintCrackWidth { get; init; }

    public required double UlsLongitudinalChordAdequacy { get; init; }

    public required double HollowCoreWebShear { get; init; }

    public required double HollowCoreFilledCores { get; init; }

    public required double HollowCoreToppingShearTension { get; init; }

    public required double HollowCoreSpallingAtRelease { get; init; }

    public required double ProductStandardNotIdentified { get; init; }

    public required double DetailingTendonSpacing { get; init; }

    public required double UlsWebFlangeShear { get; init; }

    public required double FireSlabThickness { get; init; }

    public required double FireStrandAxisDistance { get; init; }

    public required double FireShearAtSupport { get; init; }

    public required double FireSolidSlabThickness { get; init; }

    public required double FireAxisDistance { get; init; }

    public required double FireBeamAxisDistance { get; init; }

    public required double FireColumn { get; init; }

    public required double FireWall { get; init; }

    public required double PrestressBrittleFailure { get; init; }

    public required double UlsInterfaceShear { get; init; }

    public required double MemberCrackedState { get; init; }

    public required double MemberTopFibreTension { get; init; }

    public required double MemberEndAnchorage { get; init; }

    public required double MemberBearingLength { get; init; }

    public required double LedgeSlabBearing { get; init; }

    public required double LedgeTie { get; init; }

    public required double LedgeHangers { get; init; }

    public required double LinksNearASupport { get; init; }

    public required double LedgeNode { get; init; }

    /// <summary>
    /// Has arms in the indexer, With and ReadsTheStirrups, and PrintMembers writes it out. Sum,
    /// Largest, AtLeast and OverTheSameBars see it only if its enum value is no greater than
    /// MemberMovementAfterFinishes, because they loop over EveryCheck.
    /// </summary>
    public required double LedgeNibLinks { get; init; }

    public required double BeamSplittingAtRelease { get; init; }

    /// <summary>
    /// One of three checks, with UlsBending and BeamSpallingAtRelease, for which ReadsTheStirrups
    /// answers false, so OverTheSameBars never zeroes this term.
    /// </summary>
    public required double BeamBurstingAtRelease { get; init; }

    public required double BeamSpallingAtRelease { get; init; }

    public required double BeamLateralStability { get; init; }

    public required double MemberSag { get; init; }

    /// <summary>
    /// The upper bound EveryCheck filters on: any enum value above this one is left out of every
    /// loop in this record.
    /// </summary>
    public required double MemberMovementAfterFinishes { get; init; }

    /// <summary>
    /// Reads one check's term out of the record.
    /// </summary>
    public double this[DesignCheckType check] => check switch
    {
        DesignCheckType.UlsBending => UlsBending,
        DesignCheckType.UlsShear => UlsShear,
        DesignCheckType.UlsTorsion => UlsTorsion,
        DesignCheckType.UlsShearTorsionInteraction => UlsShearTorsionInteraction,
        DesignCheckType.UlsTorsionLinks => UlsTorsionLinks,
        DesignCheckType.SlsConcreteStress => SlsConcreteStress,
        DesignCheckType.SlsConcreteStressQuasiPermanent => SlsConcreteStressQuasiPermanent,
        DesignCheckType.SlsSteelStress => SlsSteelStress,
        DesignCheckType.SlsCrackWidth => SlsCrackWidth,
        DesignCheckType.DetailingReinforcement => DetailingReinforcement,
        DesignCheckType.DetailingBarSpacing => DetailingBarSpacing,
        DesignCheckType.DetailingCover => DetailingCover,
        DesignCheckType.DetailingStirrups => DetailingStirrups,
        DesignCheckType.DetailingLinkMandrel => DetailingLinkMandrel,
        DesignCheckType.PrestressJacking => PrestressJacking,
        DesignCheckType.PrestressInitialForce => PrestressInitialForce,
        DesignCheckType.PrestressTransferConcrete => PrestressTransferConcrete,
        DesignCheckType.SlsPrestressTendonStress => SlsPrestressTendonStress,
        DesignCheckType.PrestressDecompression => PrestressDecompression,
        DesignCheckType.DetailingSlabMaxSpacing => DetailingSlabMaxSpacing,
        DesignCheckType.SlsMinReinforcementCrackControl => SlsMinReinforcementCrackControl,
        DesignCheckType.SlsSkinReinforcement => SlsSkinReinforcement,
        DesignCheckType.SlsRestraintCrackWidth => SlsRestraintCrackWidth,
        DesignCheckType.UlsLongitudinalChordAdequacy => UlsLongitudinalChordAdequacy,
        DesignCheckType.HollowCoreWebShear => HollowCoreWebShear,
        DesignCheckType.HollowCoreFilledCores => HollowCoreFilledCores,
        DesignCheckType.HollowCoreToppingShearTension => HollowCoreToppingShearTension,
        DesignCheckType.HollowCoreSpallingAtRelease => HollowCoreSpallingAtRelease,
        DesignCheckType.ProductStandardNotIdentified => ProductStandardNotIdentified,
        DesignCheckType.DetailingTendonSpacing => DetailingTendonSpacing,
        DesignCheckType.UlsWebFlangeShear => UlsWebFlangeShear,
        DesignCheckType.FireSlabThickness => FireSlabThickness,
        DesignCheckType.FireStrandAxisDistance => FireStrandAxisDistance,
        DesignCheckType.FireShearAtSupport => FireShearAtSupport,
        DesignCheckType.FireSolidSlabThickness => FireSolidSlabThickness,
        DesignCheckType.FireAxisDistance => FireAxisDistance,
        DesignCheckType.FireBeamAxisDistance => FireBeamAxisDistance,
        DesignCheckType.FireColumn => FireColumn,
        DesignCheckType.FireWall => FireWall,
        DesignCheckType.PrestressBrittleFailure => PrestressBrittleFailure,
        DesignCheckType.UlsInterfaceShear => UlsInterfaceShear,
        DesignCheckType.MemberCrackedState => MemberCrackedState,
        DesignCheckType.MemberTopFibreTension => MemberTopFibreTension,
        DesignCheckType.MemberEndAnchorage => MemberEndAnchorage,
        DesignCheckType.MemberBearingLength => MemberBearingLength,
        DesignCheckType.LedgeSlabBearing => LedgeSlabBearing,
        DesignCheckType.LedgeTie => LedgeTie,
        DesignCheckType.LedgeHangers => LedgeHangers,
        DesignCheckType.LinksNearASupport => LinksNearASupport,
        DesignCheckType.LedgeNode => LedgeNode,
        DesignCheckType.BeamSplittingAtRelease => BeamSplittingAtRelease,
        DesignCheckType.BeamBurstingAtRelease => BeamBurstingAtRelease,
        DesignCheckType.BeamSpallingAtRelease => BeamSpallingAtRelease,
        DesignCheckType.BeamLateralStability => BeamLateralStability,
        DesignCheckType.MemberSag => MemberSag,
        DesignCheckType.MemberMovementAfterFinishes => MemberMovementAfterFinishes,
        DesignCheckType.LedgeNibLinks => LedgeNibLinks,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(check),
    };

    /// <summary>A copy with one check's term replaced.</summary>
    /// <param name="check">The check whose term is replaced.</param>
    /// <param name="term">The new term.</param>
    public ConstraintViolationTerms With(DesignCheckType check, double term) => check switch
    {
        DesignCheckType.UlsBending => this with { UlsBending = term },
        DesignCheckType.UlsShear => this with { UlsShear = term },
        DesignCheckType.UlsTorsion => this with { UlsTorsion = term },
        DesignCheckType.UlsShearTorsionInteraction => this with { UlsShearTorsionInteraction = term },
        DesignCheckType.UlsTorsionLinks => this with { UlsTorsionLinks = term },
        DesignCheckType.SlsConcreteStress => this with { SlsConcreteStress = term },
        DesignCheckType.SlsConcreteStressQuasiPermanent => this with { SlsConcreteStressQuasiPermanent = term },
        DesignCheckType.SlsSteelStress => this with { SlsSteelStress = term },
        DesignCheckType.SlsCrackWidth => this with { SlsCrackWidth = term },
        DesignCheckType.DetailingReinforcement => this with { DetailingReinforcement = term },
        DesignCheckType.DetailingBarSpacing => this with { DetailingBarSpacing = term },
        DesignCheckType.DetailingCover => this with { DetailingCover = term },
        DesignCheckType.DetailingStirrups => this with { DetailingStirrups = term },
        DesignCheckType.DetailingLinkMandrel => this with { DetailingLinkMandrel = term },
        DesignCheckType.PrestressJacking => this with { PrestressJacking = term },
        DesignCheckType.PrestressInitialForce => this with { PrestressInitialForce = term },
        DesignCheckType.PrestressTransferConcrete => this with { PrestressTransferConcrete = term },
        DesignCheckType.SlsPrestressTendonStress => this with { SlsPrestressTendonStress = term },
        DesignCheckType.PrestressDecompression => this with { PrestressDecompression = term },
        DesignCheckType.DetailingSlabMaxSpacing => this with { DetailingSlabMaxSpacing = term },
        DesignCheckType.SlsMinReinforcementCrackControl => this with { SlsMinReinforcementCrackControl = term },
        DesignCheckType.SlsSkinReinforcement => this with { SlsSkinReinforcement = term },
        DesignCheckType.SlsRestraintCrackWidth => this with { SlsRestraintCrackWidth = term },
        DesignCheckType.UlsLongitudinalChordAdequacy => this with { UlsLongitudinalChordAdequacy = term },
        DesignCheckType.HollowCoreWebShear => this with { HollowCoreWebShear = term },
        DesignCheckType.HollowCoreFilledCores => this with { HollowCoreFilledCores = term },
        DesignCheckType.HollowCoreToppingShearTension => this with { HollowCoreToppingShearTension = term },
        DesignCheckType.HollowCoreSpallingAtRelease => this with { HollowCoreSpallingAtRelease = term },
        DesignCheckType.ProductStandardNotIdentified => this with { ProductStandardNotIdentified = term },
        DesignCheckType.DetailingTendonSpacing => this with { DetailingTendonSpacing = term },
        DesignCheckType.UlsWebFlangeShear => this with { UlsWebFlangeShear = term },
        DesignCheckType.FireSlabThickness => this with { FireSlabThickness = term },
        DesignCheckType.FireStrandAxisDistance => this with { FireStrandAxisDistance = term },
        DesignCheckType.FireShearAtSupport => this with { FireShearAtSupport = term },
        DesignCheckType.FireSolidSlabThickness => this with { FireSolidSlabThickness = term },
        DesignCheckType.FireAxisDistance => this with { FireAxisDistance = term },
        DesignCheckType.FireBeamAxisDistance => this with { FireBeamAxisDistance = term },
        DesignCheckType.FireColumn => this with { FireColumn = term },
        DesignCheckType.FireWall => this with { FireWall = term },
        DesignCheckType.PrestressBrittleFailure => this with { PrestressBrittleFailure = term },
        DesignCheckType.UlsInterfaceShear => this with { UlsInterfaceShear = term },
        DesignCheckType.MemberCrackedState => this with { MemberCrackedState = term },
        DesignCheckType.MemberTopFibreTension => this with { MemberTopFibreTension = term },
        DesignCheckType.MemberEndAnchorage => this with { MemberEndAnchorage = term },
        DesignCheckType.MemberBearingLength => this with { MemberBearingLength = term },
        DesignCheckType.LedgeSlabBearing => this with { LedgeSlabBearing = term },
        DesignCheckType.LedgeTie => this with { LedgeTie = term },
        DesignCheckType.LedgeHangers => this with { LedgeHangers = term },
        DesignCheckType.LinksNearASupport => this with { LinksNearASupport = term },
        DesignCheckType.LedgeNode => this with { LedgeNode = term },
        DesignCheckType.BeamSplittingAtRelease => this with { BeamSplittingAtRelease = term },
        DesignCheckType.BeamBurstingAtRelease => this with { BeamBurstingAtRelease = term },
        DesignCheckType.BeamSpallingAtRelease => this with { BeamSpallingAtRelease = term },
        DesignCheckType.BeamLateralStability => this with { BeamLateralStability = term },
        DesignCheckType.MemberSag => this with { MemberSag = term },
        DesignCheckType.MemberMovementAfterFinishes => this with { MemberMovementAfterFinishes = term },
        DesignCheckType.LedgeNibLinks => this with { LedgeNibLinks = term },
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(check),
    };

    /// <summary>Whether a check's term depends on the stirrups.</summary>
    public static bool ReadsTheStirrups(DesignCheckType check) => check switch
    {
        DesignCheckType.UlsBending => false,
        DesignCheckType.UlsShear => true,
        DesignCheckType.UlsTorsion => true,
        DesignCheckType.UlsShearTorsionInteraction => true,
        DesignCheckType.UlsTorsionLinks => true,
        DesignCheckType.SlsConcreteStress => true,
        DesignCheckType.SlsConcreteStressQuasiPermanent => true,
        DesignCheckType.SlsSteelStress => true,
        DesignCheckType.SlsCrackWidth => true,
        DesignCheckType.DetailingReinforcement => true,
        DesignCheckType.DetailingBarSpacing => true,
        DesignCheckType.DetailingCover => true,
        DesignCheckType.DetailingStirrups => true,
        DesignCheckType.DetailingLinkMandrel => true,
        DesignCheckType.PrestressJacking => true,
        DesignCheckType.PrestressInitialForce => true,
        DesignCheckType.PrestressTransferConcrete => true,
        DesignCheckType.SlsPrestressTendonStress => true,
        DesignCheckType.PrestressDecompression => true,
        DesignCheckType.DetailingSlabMaxSpacing => true,
        DesignCheckType.SlsMinReinforcementCrackControl => true,
        DesignCheckType.SlsSkinReinforcement => true,
        DesignCheckType.SlsRestraintCrackWidth => true,
        DesignCheckType.UlsLongitudinalChordAdequacy => true,
        DesignCheckType.HollowCoreWebShear => true,
        DesignCheckType.HollowCoreFilledCores => true,
        DesignCheckType.HollowCoreToppingShearTension => true,
        DesignCheckType.HollowCoreSpallingAtRelease => true,
        DesignCheckType.ProductStandardNotIdentified => true,
        DesignCheckType.DetailingTendonSpacing => true,
        DesignCheckType.UlsWebFlangeShear => true,
        DesignCheckType.FireSlabThickness => true,
        DesignCheckType.FireStrandAxisDistance => true,
        DesignCheckType.FireShearAtSupport => true,
        DesignCheckType.FireSolidSlabThickness => true,
        DesignCheckType.FireAxisDistance => true,
        DesignCheckType.FireBeamAxisDistance => true,
        DesignCheckType.FireColumn => true,
        DesignCheckType.FireWall => true,
        DesignCheckType.PrestressBrittleFailure => true,
        DesignCheckType.UlsInterfaceShear => true,
        DesignCheckType.MemberCrackedState => true,
        DesignCheckType.MemberTopFibreTension => true,
        DesignCheckType.MemberEndAnchorage => true,
        DesignCheckType.MemberBearingLength => true,
        DesignCheckType.LedgeSlabBearing => true,
        DesignCheckType.LedgeTie => true,
        DesignCheckType.LedgeHangers => true,
        DesignCheckType.LinksNearASupport => true,
        DesignCheckType.LedgeNode => true,
        DesignCheckType.BeamSplittingAtRelease => true,
        DesignCheckType.BeamBurstingAtRelease => false,
        DesignCheckType.BeamSpallingAtRelease => false,
        DesignCheckType.BeamLateralStability => true,
        DesignCheckType.MemberSag => true,
        DesignCheckType.MemberMovementAfterFinishes => true,
        DesignCheckType.LedgeNibLinks => true,
        _ => throw new System.Runtime.CompilerServices.SwitchExpressionException(check),
    };

    /// <summary>
    /// A copy with the term of every check that reads the stirrups set to zero.
    /// </summary>
    public ConstraintViolationTerms OverTheSameBars()
    {
        // Starting from this does not copy anything. With always builds a new record through a
        // with expression, so this instance is left as it was, and if no check passes the filter
        // the same instance is returned.
        var result = this;

        // The filter keeps the checks for which ReadsTheStirrups returns true. UlsBending,
        // BeamBurstingAtRelease and BeamSpallingAtRelease return false, so their terms pass
        // through unchanged.
        foreach (var check in EveryCheck.Where(ReadsTheStirrups))
        {
            // Each pass makes one more copy with one more term at zero. Example: UlsBending 0.2,
            // UlsShear 0.5 and BeamBurstingAtRelease 0.1 come out as 0.2, 0 and 0.1.
            result = result.With(check, 0);
        }

        // The result keeps only the terms of checks that ReadsTheStirrups marks as not depending
        // on the stirrups, plus any terms outside EveryCheck.
        return result;
    }

    /// <summary>
    /// A copy no smaller than <paramref name="other"/> on any check.
    /// </summary>
    public ConstraintViolationTerms AtLeast(ConstraintViolationTerms other)
    {
        // The terms are compared with this, but the changes go into result. Each check is visited
        // once, so reading this gives the same value as reading result would.
        var result = this;

        // Takes the larger term check by check over EveryCheck only. A term whose check is outside
        // EveryCheck keeps this record's value whatever other holds.
        foreach (var check in EveryCheck)
        {
            // The strict comparison leaves equal terms alone and makes no copy for them. A NaN on
            // either side makes the comparison false, so this record's term stays. A null other
            // throws NullReferenceException here on the first read.
            if (other[check] > this[check])
            {
                // Example: this UlsShear 0.1 against other's 0.3 gives 0.3, while this UlsBending
                // 0.4 against other's 0.2 stays 0.4.
                result = result.With(check, other[check]);
            }
        }

        // Neither this nor other is changed. When other never exceeds this on any check, the same
        // instance comes back.
        return result;
    }

    /// <summary>The total of every check's term.</summary>
    public double Sum
    {
        // Computed afresh on every read by walking EveryCheck through the indexer; nothing is
        // cached.
        get
        {
            // Starting at zero means a record whose terms are all zero, such as None, sums to 0.
            var sum = 0d;

            foreach (var check in EveryCheck)
            {
                // Every term is added as it stands, so negative terms cancel positive ones.
                // Example: UlsShear 0.5 and FireWall -0.2 give 0.3. One NaN term makes the total
                // NaN, and an infinite term makes it infinite.
                sum += this[check];
            }

            // Only checks in EveryCheck count toward the total.
            return sum;
        }
    }

    /// <summary>The check with the largest positive term, or null where every term is zero or less.</summary>
    public DesignCheckType? Largest
    {
        // Computed afresh on every read, with one pass over EveryCheck.
        get
        {
            // Stays null unless some term beats the running worst, which gives the null result the
            // summary describes.
            DesignCheckType? largest = null;
            // Seeding the worst at zero means only strictly positive terms can be chosen. A record
            // whose terms are all zero or negative yields null.
            var worst = 0d;

            foreach (var check in EveryCheck)
            {
                // The strict comparison makes the first check in EveryCheck's order win a tie.
                // Example: UlsShear 0.3 and FireWall 0.3 give whichever of the two EveryCheck
                // lists first. A NaN term is never greater, so it is never chosen.
                if (this[check] > worst)
                {
                    // The running worst rises with each new winner, so later checks must beat the
                    // largest term found so far.
                    worst = this[check];
                    largest = check;
                }
            }

            // Returns the check, not its term; callers read the size through the indexer.
            return largest;
        }
    }

    /// <summary>
    /// Renders the record the way a record's ordinary rendering does, with the sum and the largest check added.
    /// </summary>
    public override string ToString()
    {
        // The output has the form "ConstraintViolationTerms { UlsBending = 0, ... , Sum = 0,
        // Largest =  }".
        var builder = new StringBuilder();
        // The type name is written as fixed text.
        builder.Append("ConstraintViolationTerms");
        builder.Append(" { ");

        // PrintMembers writes all the property pairs and then Sum and Largest into the same
        // builder.
        if (PrintMembers(builder))
        {
            // PrintMembers always returns true, so a space always goes in before the closing
            // brace.
            builder.Append(' ');
        }

        builder.Append('}');

        // Every call builds a new string and recomputes Sum and Largest through PrintMembers.
        return builder.ToString();
    }

    /// <summary>
    /// Writes the properties in the order they are declared, which differs in places from the
    /// enum's order in the switches. It then adds Sum and Largest, and returns true to say that
    /// something was written.
    /// </summary>
    private bool PrintMembers(StringBuilder builder)
    {
        // Throws InsufficientExecutionStackException when too little stack is left, which stops
        // the printing before it would overflow the stack.
        System.Runtime.CompilerServices.RuntimeHelpers.EnsureSufficientExecutionStack();
        builder.Append("UlsBending = ");
        // StringBuilder.Append(double) formats the number with the current culture, so the decimal
        // separator in the text can differ between machines.
        builder.Append(UlsBending);
        builder.Append(", UlsShear = ");
        builder.Append(UlsShear);
        builder.Append(", UlsTorsion = ");
        builder.Append(UlsTorsion);
        builder.Append(", UlsShearTorsionInteraction = ");
        builder.Append(UlsShearTorsionInteraction);
        builder.Append(", UlsTorsionLinks = ");
        builder.Append(UlsTorsionLinks);
        builder.Append(", SlsConcreteStress = ");
        builder.Append(SlsConcreteStress);
        builder.Append(", SlsConcreteStressQuasiPermanent = ");
        builder.Append(SlsConcreteStressQuasiPermanent);
        builder.Append(", SlsSteelStress = ");
        builder.Append(SlsSteelStress);
        builder.Append(", SlsCrackWidth = ");
        builder.Append(SlsCrackWidth);
        builder.Append(", DetailingReinforcement = ");
        builder.Append(DetailingReinforcement);
        builder.Append(", DetailingBarSpacing = ");
        builder.Append(DetailingBarSpacing);
        builder.Append(", DetailingCover = ");
        builder.Append(DetailingCover);
        builder.Append(", DetailingStirrups = ");
        builder.Append(DetailingStirrups);
        builder.Append(", DetailingLinkMandrel = ");
        builder.Append(DetailingLinkMandrel);
        builder.Append(", PrestressJacking = ");
        builder.Append(PrestressJacking);
        builder.Append(", PrestressInitialForce = ");
        builder.Append(PrestressInitialForce);
        builder.Append(", PrestressTransferConcrete = ");
        builder.Append(PrestressTransferConcrete);
        builder.Append(", SlsPrestressTendonStress = ");
        builder.Append(SlsPrestressTendonStress);
        builder.Append(", PrestressDecompression = ");
        builder.Append(PrestressDecompression);
        builder.Append(", DetailingSlabMaxSpacing = ");
        builder.Append(DetailingSlabMaxSpacing);
        builder.Append(", SlsMinReinforcementCrackControl = ");
        builder.Append(SlsMinReinforcementCrackControl);
        builder.Append(", SlsSkinReinforcement = ");
        builder.Append(SlsSkinReinforcement);
        builder.Append(", SlsRestraintCrackWidth = ");
        builder.Append(SlsRestraintCrackWidth);
        builder.Append(", UlsLongitudinalChordAdequacy = ");
        builder.Append(UlsLongitudinalChordAdequacy);
        builder.Append(", HollowCoreWebShear = ");
        builder.Append(HollowCoreWebShear);
        builder.Append(", HollowCoreFilledCores = ");
        builder.Append(HollowCoreFilledCores);
        builder.Append(", HollowCoreToppingShearTension = ");
        builder.Append(HollowCoreToppingShearTension);
        builder.Append(", HollowCoreSpallingAtRelease = ");
        builder.Append(HollowCoreSpallingAtRelease);
        builder.Append(", ProductStandardNotIdentified = ");
        builder.Append(ProductStandardNotIdentified);
        builder.Append(", DetailingTendonSpacing = ");
        builder.Append(DetailingTendonSpacing);
        builder.Append(", UlsWebFlangeShear = ");
        builder.Append(UlsWebFlangeShear);
        builder.Append(", FireSlabThickness = ");
        builder.Append(FireSlabThickness);
        builder.Append(", FireStrandAxisDistance = ");
        builder.Append(FireStrandAxisDistance);
        builder.Append(", FireShearAtSupport = ");
        builder.Append(FireShearAtSupport);
        builder.Append(", FireSolidSlabThickness = ");
        builder.Append(FireSolidSlabThickness);
        builder.Append(", FireAxisDistance = ");
        builder.Append(FireAxisDistance);
        builder.Append(", FireBeamAxisDistance = ");
        builder.Append(FireBeamAxisDistance);
        builder.Append(", FireColumn = ");
        builder.Append(FireColumn);
        builder.Append(", FireWall = ");
        builder.Append(FireWall);
        builder.Append(", PrestressBrittleFailure = ");
        builder.Append(PrestressBrittleFailure);
        builder.Append(", UlsInterfaceShear = ");
        builder.Append(UlsInterfaceShear);
        builder.Append(", MemberCrackedState = ");
        builder.Append(MemberCrackedState);
        builder.Append(", MemberTopFibreTension = ");
        builder.Append(MemberTopFibreTension);
        builder.Append(", MemberEndAnchorage = ");
        builder.Append(MemberEndAnchorage);
        builder.Append(", MemberBearingLength = ");
        builder.Append(MemberBearingLength);
        builder.Append(", LedgeSlabBearing = ");
        builder.Append(LedgeSlabBearing);
        builder.Append(", LedgeTie = ");
        builder.Append(LedgeTie);
        builder.Append(", LedgeHangers = ");
        builder.Append(LedgeHangers);
        builder.Append(", LinksNearASupport = ");
        builder.Append(LinksNearASupport);
        builder.Append(", LedgeNode = ");
        builder.Append(LedgeNode);
        // Appears here between LedgeNode and BeamSplittingAtRelease, following the property order
        // rather than the switches' order.
        builder.Append(", LedgeNibLinks = ");
        builder.Append(LedgeNibLinks);
        builder.Append(", BeamSplittingAtRelease = ");
        builder.Append(BeamSplittingAtRelease);
        builder.Append(", BeamBurstingAtRelease = ");
        builder.Append(BeamBurstingAtRelease);
        builder.Append(", BeamSpallingAtRelease = ");
        builder.Append(BeamSpallingAtRelease);
        builder.Append(", BeamLateralStability = ");
        builder.Append(BeamLateralStability);
        builder.Append(", MemberSag = ");
        builder.Append(MemberSag);
        builder.Append(", MemberMovementAfterFinishes = ");
        builder.Append(MemberMovementAfterFinishes);
        // Sum is not a stored property; writing it here runs the full loop over EveryCheck again.
        builder.Append(", Sum = ");
        builder.Append(Sum);
        // Largest is also recomputed here, with one more loop over EveryCheck.
        builder.Append(", Largest = ");
        // When Largest is null nothing is appended, so the text ends "Largest =  }" with two
        // spaces. Otherwise the enum member's name is written.
        builder.Append(Largest);
        // Always true, which makes ToString add the space before the closing brace.
        return true;
    }
}
