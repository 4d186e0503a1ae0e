/*
 * Records, for every verification row of a section, how closely that row can be estimated, and
 * picks the record that applies to a geometry. OnARectangle is a single static record built once.
 * For hands it back for a rectangular geometry and otherwise returns a with-copy in which four SLS
 * rows become NoEstimate. The indexer maps a DesignCheckType to its row through a switch.
 * BlindSpotsAmong runs a list of activated checks through that indexer to report which carry no
 * estimate and why. Every row is init-only, so a record is never altered after it is built; a
 * change always means a new copy.
 */
namespace ZalroNo.Section.Core.Services.Design;

using ZalroNo.Section.Core.State;

using ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// How closely each verification row of a section might be estimated: <b>not at all</b>, <b>with a
/// margin</b>, or <b>exactly</b> (see <see cref="EstimateKind"/>).
/// </summary>
/// <remarks>
/// <para>The rows of <see cref="OnARectangle"/> say how each row might be estimated on a
/// <b>rectangular</b> cross-section. <see cref="For"/> returns that coverage for a rectangular
/// geometry; for any other geometry it gives <i>no estimate</i> for the SLS concrete-stress,
/// steel-stress and crack-width rows and keeps the rest.</para>
/// </remarks>
public sealed record EstimateCoverage
{
    /// <summary>
    /// Every row is required and init-only, so each object initializer, OnARectangle included, must
    /// set all of them. Later changes come only through a with-copy, as in For. On a rectangle this
    /// row has margin 0.15, the widest margin OnARectangle uses.
    /// </summary>
    public required EstimateKind UlsBending { get; init; }

    /// <summary>
    /// On a rectangle this row has margin 0.12, as do the torsion, interaction and torsion-links
    /// rows. For leaves all four unchanged for other geometries, so they keep their margins on any
    /// section.
    /// </summary>
    public required EstimateKind UlsShear { get; init; }

    public required EstimateKind UlsTorsion { get; init; }

    public required EstimateKind UlsShearTorsionInteraction { get; init; }

    public required EstimateKind UlsTorsionLinks { get; init; }

    /// <summary>
    /// This is one of the rows For replaces with NoEstimate for a non-rectangular geometry. On a
    /// rectangle it has margin 0.05.
    /// </summary>
    public required EstimateKind SlsConcreteStress { get; init; }

    /// <summary>
    /// This row is Exact on a rectangle. For still sets it to NoEstimate for any non-rectangular
    /// geometry, alongside the three rows that carry 0.05 margins.
    /// </summary>
    public required EstimateKind SlsConcreteStressQuasiPermanent { get; init; }

    /// <summary>
    /// On a rectangle this row has margin 0.05. Off a rectangle For replaces it with NoEstimate.
    /// </summary>
    public required EstimateKind SlsSteelStress { get; init; }

    /// <summary>
    /// On a rectangle this row has margin 0.05. Off a rectangle For replaces it with NoEstimate.
    /// </summary>
    public required EstimateKind SlsCrackWidth { get; init; }

    /// <summary>
    /// The detailing rows are Exact in OnARectangle: this one and the bar-spacing, cover, stirrup,
    /// link-mandrel, slab-spacing and tendon-spacing rows. For never touches them, so they stay
    /// Exact for every geometry.
    /// </summary>
    public required EstimateKind DetailingReinforcement { get; init; }

    public required EstimateKind DetailingBarSpacing { get; init; }

    public required EstimateKind DetailingCover { get; init; }

    public required EstimateKind DetailingStirrups { get; init; }

    public required EstimateKind DetailingLinkMandrel { get; init; }

    /// <summary>
    /// The prestress rows already carry NoEstimate in OnARectangle. BlindSpotsAmong therefore lists
    /// them with the prestressed-section reason whenever they are activated, whatever the geometry.
    /// </summary>
    public required EstimateKind PrestressJacking { get; init; }

    public required EstimateKind PrestressInitialForce { get; init; }

    public required EstimateKind PrestressTransferConcrete { get; init; }

    public required EstimateKind SlsPrestressTendonStress { get; init; }

    public required EstimateKind PrestressDecompression { get; init; }

    public required EstimateKind DetailingSlabMaxSpacing { get; init; }

    /// <summary>
    /// This row is NoEstimate even on a rectangle. For keeps its own reason about the tension zone
    /// rather than the rectangular-only one, because the with-copy carries it over unchanged.
    /// </summary>
    public required EstimateKind SlsMinReinforcementCrackControl { get; init; }

    public required EstimateKind SlsSkinReinforcement { get; init; }

    /// <summary>
    /// This row is NoEstimate for every geometry. Its reason points to the pour and its restraint
    /// rather than to the section shape.
    /// </summary>
    public required EstimateKind SlsRestraintCrackWidth { get; init; }

    /// <summary>
    /// The other ULS rows carry margins, but this one is Exact in OnARectangle, and For keeps it
    /// Exact for every geometry.
    /// </summary>
    public required EstimateKind UlsLongitudinalChordAdequacy { get; init; }

    /// <summary>
    /// The hollow-core rows carry the rectangular-only reason even in OnARectangle. A rectangular
    /// section that activates one of them still gets it back from BlindSpotsAmong.
    /// </summary>
    public required EstimateKind HollowCoreWebShear { get; init; }

    public required EstimateKind HollowCoreFilledCores { get; init; }

    public required EstimateKind HollowCoreToppingShearTension { get; init; }

    public required EstimateKind HollowCoreSpallingAtRelease { get; init; }

    /// <summary>
    /// This row is NoEstimate so that, whenever the check is activated, BlindSpotsAmong lists it
    /// with a reason saying it has no utilisation to estimate.
    /// </summary>
    public required EstimateKind ProductStandardNotIdentified { get; init; }

    public required EstimateKind DetailingTendonSpacing { get; init; }

    /// <summary>
    /// This row is NoEstimate with the rectangular-only reason for every geometry.
    /// </summary>
    public required EstimateKind UlsWebFlangeShear { get; init; }

    /// <summary>
    /// Five fire rows carry the rectangular-only reason: slab thickness, strand axis distance,
    /// shear at support, solid slab thickness and axis distance.
    /// </summary>
    public required EstimateKind FireSlabThickness { get; init; }

    public required EstimateKind FireStrandAxisDistance { get; init; }

    public required EstimateKind FireShearAtSupport { get; init; }

    public required EstimateKind FireSolidSlabThickness { get; init; }

    public required EstimateKind FireAxisDistance { get; init; }

    /// <summary>
    /// This row, FireColumn and FireWall share a separate reason naming the fire tables' width and
    /// axis distance. BlindSpotsAmong reports that text for them instead of the rectangular-only
    /// one.
    /// </summary>
    public required EstimateKind FireBeamAxisDistance { get; init; }

    public required EstimateKind FireColumn { get; init; }

    public required EstimateKind FireWall { get; init; }

    /// <summary>
    /// The brittle-failure, interface-shear and member rows carry the prestressed-section reason,
    /// like the prestress rows.
    /// </summary>
    public required EstimateKind PrestressBrittleFailure { get; init; }

    public required EstimateKind UlsInterfaceShear { get; init; }

    public required EstimateKind MemberCrackedState { get; init; }

    public required EstimateKind MemberTopFibreTension { get; init; }

    public required EstimateKind MemberEndAnchorage { get; init; }

    public required EstimateKind MemberBearingLength { get; init; }

    /// <summary>
    /// The ledge rows, ledge nib links among them, and LinksNearASupport carry the rectangular-only
    /// reason for every geometry.
    /// </summary>
    public required EstimateKind LedgeSlabBearing { get; init; }

    public required EstimateKind LedgeTie { get; init; }

    public required EstimateKind LedgeHangers { get; init; }

    public required EstimateKind LinksNearASupport { get; init; }

    public required EstimateKind LedgeNode { get; init; }

    public required EstimateKind LedgeNibLinks { get; init; }

    /// <summary>
    /// The splitting, bursting and spalling rows at release, lateral stability, sag and movement
    /// after finishes all carry the prestressed-section reason.
    /// </summary>
    public required EstimateKind BeamSplittingAtRelease { get; init; }

    public required EstimateKind BeamBurstingAtRelease { get; init; }

    public required EstimateKind BeamSpallingAtRelease { get; init; }

    public required EstimateKind BeamLateralStability { get; init; }

    public required EstimateKind MemberSag { get; init; }

    /// <summary>
    /// A new row needs three things: a property here, an entry in OnARectangle and an arm in the
    /// indexer switch. The switch has no discard arm, so a DesignCheckType value without an arm
    /// makes the indexer throw a SwitchExpressionException when that value is asked for.
    /// </summary>
    public required EstimateKind MemberMovementAfterFinishes { get; init; }

    /// <summary>
    /// The coverage of a rectangular cross-section: the ULS bending row within 15 per cent, the
    /// shear, torsion, interaction and torsion-links rows within 12 per cent, the detailing rows
    /// exact, the SLS concrete-stress, steel-stress and crack-width rows within 5 per cent and the
    /// quasi-permanent concrete-stress row exact; every other row carries no estimate.
    /// </summary>
    public static readonly EstimateCoverage OnARectangle = new()
    {
        UlsBending = new EstimateKind.EstimateWithMargin(0.15),
        UlsShear = new EstimateKind.EstimateWithMargin(0.12),
        UlsTorsion = new EstimateKind.EstimateWithMargin(0.12),
        UlsShearTorsionInteraction = new EstimateKind.EstimateWithMargin(0.12),
        UlsTorsionLinks = new EstimateKind.EstimateWithMargin(0.12),
        DetailingReinforcement = new EstimateKind.Exact(),
        DetailingBarSpacing = new EstimateKind.Exact(),
        DetailingCover = new EstimateKind.Exact(),
        DetailingStirrups = new EstimateKind.Exact(),
        DetailingLinkMandrel = new EstimateKind.Exact(),
        DetailingSlabMaxSpacing = new EstimateKind.Exact(),
        DetailingTendonSpacing = new EstimateKind.Exact(),
        SlsConcreteStress = new EstimateKind.EstimateWithMargin(0.05),
        SlsConcreteStressQuasiPermanent = new EstimateKind.Exact(),
        SlsSteelStress = new EstimateKind.EstimateWithMargin(0.05),
        SlsCrackWidth = new EstimateKind.EstimateWithMargin(0.05),
        SlsMinReinforcementCrackControl = new EstimateKind.NoEstimate("Minimum crack-control steel needs the tension zone just before cracking, which the search does not work out."),
        SlsRestraintCrackWidth = new EstimateKind.NoEstimate("Restraint cracking follows the pour and what restrains it, not the section, so the search does not score it."),
        SlsSkinReinforcement = new EstimateKind.NoEstimate("Side reinforcement needs the tension zone just before cracking, which the search does not work out."),
        PrestressJacking = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        PrestressInitialForce = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        PrestressTransferConcrete = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        PrestressDecompression = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        SlsPrestressTendonStress = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        UlsLongitudinalChordAdequacy = new EstimateKind.Exact(),
        HollowCoreWebShear = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        HollowCoreFilledCores = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        HollowCoreToppingShearTension = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        HollowCoreSpallingAtRelease = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        ProductStandardNotIdentified = new EstimateKind.NoEstimate("This row states which product standard was identified; it carries no utilisation to estimate."),
        UlsWebFlangeShear = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireSlabThickness = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireStrandAxisDistance = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireShearAtSupport = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireSolidSlabThickness = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireAxisDistance = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        FireBeamAxisDistance = new EstimateKind.NoEstimate("The fire tables' width and axis distance are not part of the search's score."),
        FireColumn = new EstimateKind.NoEstimate("The fire tables' width and axis distance are not part of the search's score."),
        FireWall = new EstimateKind.NoEstimate("The fire tables' width and axis distance are not part of the search's score."),
        PrestressBrittleFailure = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        UlsInterfaceShear = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberCrackedState = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberTopFibreTension = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberEndAnchorage = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberBearingLength = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        LedgeSlabBearing = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        LedgeTie = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        LedgeHangers = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        LinksNearASupport = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        LedgeNode = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
        BeamSplittingAtRelease = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        BeamBurstingAtRelease = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        BeamSpallingAtRelease = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        BeamLateralStability = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberSag = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        MemberMovementAfterFinishes = new EstimateKind.NoEstimate("Reinforcement proposals are not available for prestressed sections."),
        LedgeNibLinks = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only."),
    };

    /// <summary>
    /// The coverage for a geometry: <see cref="OnARectangle"/> for a rectangular one; otherwise the
    /// same with no estimate for the SLS concrete-stress, steel-stress and crack-width rows.
    /// </summary>
    public static EstimateCoverage For(GeometryState geometry)
    {
        // This is a type pattern, so a subclass of RectangularGeometryState also gets
        // OnARectangle. A null geometry fails the test and falls through to the non-rectangular
        // copy rather than throwing. The same static instance comes back on every rectangular
        // call.
        if (geometry is RectangularGeometryState)
            return OnARectangle;

        // One instance serves all four replaced rows. Its reason is the same text several rows
        // already carry, such as the hollow-core, ledge and five fire rows. BlindSpotsAmong then
        // reports one identical reason for all of them off a rectangle.
        var none = new EstimateKind.NoEstimate("Reinforcement proposals are available for rectangular sections only.");
        // The with-expression copies every other row from OnARectangle and builds a new record on
        // each call. For example, SlsCrackWidth goes from margin 0.05 to NoEstimate and
        // SlsConcreteStressQuasiPermanent goes from Exact to NoEstimate, while UlsBending stays at
        // 0.15 and DetailingCover stays Exact.
        return OnARectangle with
        {
            SlsConcreteStress = none,
            SlsConcreteStressQuasiPermanent = none,
            SlsSteelStress = none,
            SlsCrackWidth = none,
        };
    }

    /// <summary>
    /// The row for one verification check (<see cref="DesignCheckType"/>).
    /// </summary>
    public EstimateKind this[DesignCheckType check] => check switch
    {
        DesignCheckType.UlsBending => this.UlsBending,
        DesignCheckType.UlsShear => this.UlsShear,
        DesignCheckType.UlsTorsion => this.UlsTorsion,
        DesignCheckType.UlsShearTorsionInteraction => this.UlsShearTorsionInteraction,
        DesignCheckType.UlsTorsionLinks => this.UlsTorsionLinks,
        DesignCheckType.SlsConcreteStress => this.SlsConcreteStress,
        DesignCheckType.SlsConcreteStressQuasiPermanent => this.SlsConcreteStressQuasiPermanent,
        DesignCheckType.SlsSteelStress => this.SlsSteelStress,
        DesignCheckType.SlsCrackWidth => this.SlsCrackWidth,
        DesignCheckType.DetailingReinforcement => this.DetailingReinforcement,
        DesignCheckType.DetailingBarSpacing => this.DetailingBarSpacing,
        DesignCheckType.DetailingCover => this.DetailingCover,
        DesignCheckType.DetailingStirrups => this.DetailingStirrups,
        DesignCheckType.DetailingLinkMandrel => this.DetailingLinkMandrel,
        DesignCheckType.PrestressJacking => this.PrestressJacking,
        DesignCheckType.PrestressInitialForce => this.PrestressInitialForce,
        DesignCheckType.PrestressTransferConcrete => this.PrestressTransferConcrete,
        DesignCheckType.SlsPrestressTendonStress => this.SlsPrestressTendonStress,
        DesignCheckType.PrestressDecompression => this.PrestressDecompression,
        DesignCheckType.DetailingSlabMaxSpacing => this.DetailingSlabMaxSpacing,
        DesignCheckType.SlsMinReinforcementCrackControl => this.SlsMinReinforcementCrackControl,
        DesignCheckType.SlsSkinReinforcement => this.SlsSkinReinforcement,
        DesignCheckType.SlsRestraintCrackWidth => this.SlsRestraintCrackWidth,
        DesignCheckType.UlsLongitudinalChordAdequacy => this.UlsLongitudinalChordAdequacy,
        DesignCheckType.HollowCoreWebShear => this.HollowCoreWebShear,
        DesignCheckType.HollowCoreFilledCores => this.HollowCoreFilledCores,
        DesignCheckType.HollowCoreToppingShearTension => this.HollowCoreToppingShearTension,
        DesignCheckType.HollowCoreSpallingAtRelease => this.HollowCoreSpallingAtRelease,
        DesignCheckType.ProductStandardNotIdentified => this.ProductStandardNotIdentified,
        DesignCheckType.DetailingTendonSpacing => this.DetailingTendonSpacing,
        DesignCheckType.UlsWebFlangeShear => this.UlsWebFlangeShear,
        DesignCheckType.FireSlabThickness => this.FireSlabThickness,
        DesignCheckType.FireStrandAxisDistance => this.FireStrandAxisDistance,
        DesignCheckType.FireShearAtSupport => this.FireShearAtSupport,
        DesignCheckType.FireSolidSlabThickness => this.FireSolidSlabThickness,
        DesignCheckType.FireAxisDistance => this.FireAxisDistance,
        DesignCheckType.FireBeamAxisDistance => this.FireBeamAxisDistance,
        DesignCheckType.FireColumn => this.FireColumn,
        DesignCheckType.FireWall => this.FireWall,
        DesignCheckType.PrestressBrittleFailure => this.PrestressBrittleFailure,
        DesignCheckType.UlsInterfaceShear => this.UlsInterfaceShear,
        DesignCheckType.MemberCrackedState => this.MemberCrackedState,
        DesignCheckType.MemberTopFibreTension => this.MemberTopFibreTension,
        DesignCheckType.MemberEndAnchorage => this.MemberEndAnchorage,
        DesignCheckType.MemberBearingLength => this.MemberBearingLength,
        DesignCheckType.LedgeSlabBearing => this.LedgeSlabBearing,
        DesignCheckType.LedgeTie => this.LedgeTie,
        DesignCheckType.LedgeHangers => this.LedgeHangers,
        DesignCheckType.LinksNearASupport => this.LinksNearASupport,
        DesignCheckType.LedgeNode => this.LedgeNode,
        DesignCheckType.BeamSplittingAtRelease => this.BeamSplittingAtRelease,
        DesignCheckType.BeamBurstingAtRelease => this.BeamBurstingAtRelease,
        DesignCheckType.BeamSpallingAtRelease => this.BeamSpallingAtRelease,
        DesignCheckType.BeamLateralStability => this.BeamLateralStability,
        DesignCheckType.MemberSag => this.MemberSag,
        DesignCheckType.MemberMovementAfterFinishes => this.MemberMovementAfterFinishes,
        DesignCheckType.LedgeNibLinks => this.LedgeNibLinks,
    };

    /// <summary>
    /// The activated checks whose row carries no estimate, each once, with the reason given for it.
    /// </summary>
    public IEnumerable<(DesignCheckType Check, string Reason)> BlindSpotsAmong(IEnumerable<DesignCheckType> activated)
    {
        // Distinct keeps the first occurrence of each check in input order. For example, the input
        // UlsShear, FireWall, FireWall skips UlsShear because it has a margin and yields FireWall
        // once with its fire-table reason. An empty input yields nothing. Because this is an
        // iterator, nothing here runs until the result is enumerated, not even Distinct's null
        // check on activated; a check with no indexer arm throws only at that point.
        foreach (var check in activated.Distinct())
            if (this[check] is EstimateKind.NoEstimate none)
                yield return (check, none.Reason);
    }
}
