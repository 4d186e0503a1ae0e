using ZalroNo.Section.DesignCodes.Checks.Copy;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// How a check is stated once the selected conditions can rest on a single composite section
/// rather than on an unpropped precast section. On a topped member the slab alone is both the
/// first stage of a propped member and the whole member of an unpropped one, so every rolled-up
/// check run on its own would be doubled by pooling the two; this record carries what the
/// run on the composite section says about each check - whether it stands, or over-states the
/// case - and records the case a composite entry cannot take.
/// </summary>
public abstract record ToppedSlabReading
{
    /// <summary>
    /// The readings are shared instances, so every check type that maps to the same reading gets
    /// the same object and the same note text.
    /// </summary>
    private static readonly ToppedSlabReading Follows = new FollowsTheLoadingConditions();

    private static readonly ToppedSlabReading NoCombination = new ReadsNoCombinationOnAToppedSlab();

    /// <summary>
    /// This note goes only to the longitudinal chord check. The shared note below goes to the
    /// detailing and fire types.
    /// </summary>
    private static readonly ToppedSlabReading TensionOverStatedOnTheSlabAlone = new SlabAlone(
            "Read on the slab alone under the whole combination. This over-states the tension under "
            + "the loads on the composite section (condition II), so it is on the safe side.");

    private static readonly ToppedSlabReading ResistanceOfTheSlabAlone = new SlabAlone(
            "Read on the slab alone, without the resistance the topping adds, which is on the safe side.");

    /// <summary>
    /// The private constructor limits the readings to the nested records, so Disclosed only has to
    /// test for SlabAlone.
    /// </summary>
    private ToppedSlabReading() { }

    /// <summary>
    /// The reading for a check, keyed on its type alone: each check type selects exactly one check
    /// path with no per-element or per-combination fork, so the path - and the
    /// reading it carries - is fixed by the type.
    /// </summary>
    public static ToppedSlabReading Of(DesignCheckType type)
    {
        // There is no discard arm, so a check type left off these lists throws
        // SwitchExpressionException at run time instead of getting a default reading. Each new
        // check type must be added to one of the groups.
        return type switch
        {
            DesignCheckType.UlsBending or
                    DesignCheckType.UlsShear or
                    DesignCheckType.SlsConcreteStress or
                    DesignCheckType.SlsConcreteStressQuasiPermanent or
                    DesignCheckType.SlsSteelStress or
                    DesignCheckType.SlsCrackWidth or
                    DesignCheckType.SlsPrestressTendonStress or
                    DesignCheckType.PrestressDecompression or
                    DesignCheckType.SlsMinReinforcementCrackControl or
                    DesignCheckType.HollowCoreToppingShearTension or
                    DesignCheckType.PrestressBrittleFailure or
                    DesignCheckType.UlsInterfaceShear => Follows,

            DesignCheckType.UlsLongitudinalChordAdequacy => TensionOverStatedOnTheSlabAlone,

            DesignCheckType.DetailingCover or
                    DesignCheckType.DetailingTendonSpacing or
                    DesignCheckType.FireSlabThickness or
                    DesignCheckType.FireStrandAxisDistance or
                    DesignCheckType.FireShearAtSupport or
                    DesignCheckType.FireAxisDistance => ResistanceOfTheSlabAlone,

            DesignCheckType.UlsTorsion or
                    DesignCheckType.UlsShearTorsionInteraction or
                    DesignCheckType.DetailingReinforcement or
                    DesignCheckType.DetailingBarSpacing or
                    DesignCheckType.DetailingStirrups or
                    DesignCheckType.PrestressJacking or
                    DesignCheckType.PrestressInitialForce or
                    DesignCheckType.PrestressTransferConcrete or
                    DesignCheckType.DetailingSlabMaxSpacing or
                    DesignCheckType.SlsRestraintCrackWidth or
                    DesignCheckType.HollowCoreWebShear or
                    DesignCheckType.HollowCoreSpallingAtRelease or
                    DesignCheckType.ProductStandardNotIdentified or
                    DesignCheckType.SlsSkinReinforcement or
                    DesignCheckType.UlsWebFlangeShear or
                    DesignCheckType.FireSolidSlabThickness or
                    DesignCheckType.FireBeamAxisDistance or
                    DesignCheckType.FireColumn or
                    DesignCheckType.FireWall or
                    DesignCheckType.UlsTorsionLinks or
                    DesignCheckType.MemberCrackedState or
                    DesignCheckType.MemberEndAnchorage or
                    DesignCheckType.MemberBearingLength or
                    DesignCheckType.DetailingLinkMandrel or
                    DesignCheckType.MemberTopFibreTension or
                    DesignCheckType.HollowCoreFilledCores or
                    DesignCheckType.LedgeTie or
                    DesignCheckType.LedgeHangers or
                    DesignCheckType.LedgeNode or
                    DesignCheckType.LedgeNibLinks or
                    DesignCheckType.BeamSplittingAtRelease or
                    DesignCheckType.BeamBurstingAtRelease or
                    DesignCheckType.BeamSpallingAtRelease or
                    DesignCheckType.BeamLateralStability or
                    DesignCheckType.LedgeSlabBearing or
                    DesignCheckType.LinksNearASupport or
                    DesignCheckType.MemberSag or
                    DesignCheckType.MemberMovementAfterFinishes => NoCombination
        };
    }

    /// <summary>
    /// The check with its slab-alone reading disclosed: a pass, fail or not-required check whose
    /// type is read on the slab alone gets the reading's note after its detail note. Any other
    /// check is returned unchanged.
    /// </summary>
    public static DesignCheckResult Disclosed(DesignCheckResult row)
    {
        // A note is attached only when both tests hold: the type reads on the slab alone, and the
        // status is Pass, Fail or NotRequired. Every other status keeps the row as it is.
        string? note = Of(row.CheckType) is SlabAlone { Note: var slabAloneNote } &&
                row.Status is DesignCheckStatus.Pass or DesignCheckStatus.Fail or DesignCheckStatus.NotRequired
                        ? slabAloneNote
                        : null;

        if (note is null)
            return row;

        // The note is written on a copy, so the row passed in keeps its own disclosure.
        DesignCheckResult disclosed = row with { };

        // The caveat is carried over unchanged. Every trailing full stop is trimmed from the
        // detail note before one is added back, so "Cover met." becomes "Cover met. Read on the
        // slab alone…" with no doubled stop. With no detail note, the slab-alone note stands
        // alone.
        disclosed = disclosed with { Disclosure = DesignCheckDisclosure.For(row.Disclosure?.Caveat, row.Disclosure?.DetailNote is not null ? $"{row.Disclosure.DetailNote.TrimEnd('.')}. {note}" : note) };

        return disclosed;
    }

    /// <summary>
    /// The unpropped gross section is on the composite basis, so the composite-section run stands -
    /// every check whose state is stated in the body: flexure on the curve, shear on the recipe with
    /// the longitudinal-shear transfer surface, stresses and cracking in the staged sections, strand
    /// flexure ratio, prestress assurances, fire at the generic depth.
    /// </summary>
    public sealed record FollowsTheLoadingConditions : ToppedSlabReading;

    /// <param name="Note">
    /// The assurance named beside each expression - the audit steps keep what the run computed on
    /// the composite section, the leading step adds where the state belongs - associated per case
    /// because a topped member's checks read it once where a mixed beam's repeats it on every fail.
    /// </param>
    public sealed record SlabAlone(string Note) : ToppedSlabReading;

    /// <summary>
    /// Check types that resolve no condition - no practiced path forks on the condition, so
    /// Conditions.Design makes no selection and the check is asserted from the contract alone.
    /// </summary>
    public sealed record ReadsNoCombinationOnAToppedSlab : ToppedSlabReading;
}
