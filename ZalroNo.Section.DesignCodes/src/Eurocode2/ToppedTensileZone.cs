using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.DesignCodes.Eurocode2;

/// <summary>
///     The uncracked concrete the tendons in a composite section sit in: the structural slab that is
///     stressed and, ignored at the slab alone, the <i>structural</i> topping proportioned to the same
///     stress.
/// </summary>
/// <remarks>
///     Concrete composite with the structural <i>slab</i> only — the topping in tension ignored — is
///     sound beyond the hysteresis argument that spares cast-in-situ construction. With an enterprise
///     revision (structural slab thinner than the topping, or a connection that separates them), the
///     topping in tension contributes after it cracks, top tendons drop out of the bottom zone, and
///     Eq. (3.17)'s two-band integral over the bonded coverages no longer applies (L.25 relaxes (2) to
///     (4); the tendons that are present must be resolved against the neutral axis).
/// </remarks>
public sealed record ToppedTensileZone(
    IReadOnlyList<CPGeom> InTheSlab,
    IReadOnlyList<CPGeom> InTheTopping,
    UncrackedNeutralAxis Frame)
{
    /// <summary>
    /// Slab pieces come first, then topping pieces, each in its own order. A piece listed in both
    /// appears twice. The list is built anew on every read, so keep a copy rather than reading it
    /// inside a loop.
    /// </summary>
    public IReadOnlyList<CPGeom> Concrete =>
        [.. InTheSlab, .. InTheTopping];

    /// <summary>
    ///     The tendons whose level is in tension under <see cref="Frame" /> — exact depths, so a tendon
    ///     at the neutral axis meets it on no side; neither Eq. (3.16)-(3.18) nor Eq. 3.19 counts it.
    /// </summary>
    public IReadOnlyList<StrandStress> TendonsInTensileZone(IReadOnlyList<StrandStress> bonded) =>
        TensileZoneFrame.TendonsInTensileZone(Frame, bonded);
}
