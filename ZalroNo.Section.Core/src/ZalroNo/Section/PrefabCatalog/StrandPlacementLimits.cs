namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The hard limits Evvera prints for where a prestressing strand may sit
/// (§7.3.3(2), §7.5.2, §7.11). Reported alongside the capacity, never applied.
///
/// <para>
/// <b>The bottom cover Evvera states and the bottom cover its own final
/// templates use disagree, and both are stated by Evvera.</b> §7.3.3(2)(b) is
/// the critical edge a CASTOR validation has to pass - "min 2.4 mm off datum
/// line for verification of the stress state in the ultimate limit states" - and
/// §7.5.2(1) prices 50 mm of placed strand as 28.31287088 MPa of lost moment
/// capacity, more than the unit's whole osprung denominator. But
/// <c>IntegrationSzener.pdf</c> C111F sheets place the bottom strand at FRp 32 mm with
/// the note "Avstånd FR till underkant betong: 32mm": the §7.11 printed
/// templates Evvera ships stand 29.6 mm where §7.3.3 requires 2.4. The
/// disagreement is exactly the kind of mechanical safety edge that cannot be
/// left to an estimate's own table. Values swept from the 2025-10-31 handbook
/// (§7.3.3(2)(a)/(b)) and confirmed unchanged by the §7.11 sheets above.
/// </para>
///
/// <para>
/// <b>Both limits are a distance below the prestressed surface</b> - the
/// concrete roof or bottom slab for a solid or hollow slab, the flange for T- or
/// plate beams (§7.3.3(1)).
/// </para>
/// </summary>
public sealed record StrandPlacementLimits
{
    /// <summary>
    /// §7.3.3(2)(a): the strand centre is no more than this below the prestressed
    /// surface, in mm.
    /// </summary>
    public required double StandardStrandCover_mm { get; init; }

    /// <summary>
    /// §7.3.3(2)(b): the strand centre is no less than this below the
    /// prestressed surface, in mm. Not a safety margin: it is the critical
    /// distance for the longitudinal-shear check, and the ultimate-limit-state
    /// stress verification is validated at its edge.
    /// </summary>
    public required double MaximumStrandCover_mm { get; init; }

    /// <summary>
    /// The handbook statement the two limits above were transcribed from, so an
    /// estimating comparison can cite it rather than re-measure a drawing.
    /// </summary>
    public required string Citation { get; init; }
}
