using ZalroNo.DesignCodes;
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

/// <summary>
/// What a T/L check reads off a beam's flange rectangle the web does not cover –
/// <b>by position</b>, for the CONCRETE check and the NON-CONCRETE one alike.
/// </summary>
/// <remarks>
/// Read together with <see cref="LinkCageReading" />, because the two constrain one
/// another: a link cage that holds the flange's <b>transverse</b> rectangle
/// (6.4.4.2(1) Figure 6.28(b)) is put back with the flexure, while
/// <see cref="TorsionUncoveredSubSection.OpenAtBottom">open on its underside</see>
/// means the cage's outer bend never reaches under the flange at all – so such a cage
/// cannot be the one holding it.
/// </remarks>
public sealed record WebFlangeReading
{
    /// <summary>
    /// Where the web's horizontal bars line up with the flange's, surrounded at those
    /// junctions – <b>concrete</b> beams only, since a stud or a bolt cannot be
    /// surrounded (EC2 Figure 6.28(c)).
    /// </summary>
    public required FlangeJunctions Junctions { get; init; }

    /// <summary>
    /// Where the click fits the bars it has the room for – <b>every</b> beam, concrete
    /// or not (EC2 Figure 6.28(b)).
    /// </summary>
    public required FlangeTransverseBars TransverseBars { get; init; }
}
