using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// Words for the cracked-zones view.
/// </summary>
public static class CrackZoneCopy
{
    /// <summary>The section heading.</summary>
    public const string Title = "Cracked zones";

    /// <summary>The face word on a row.</summary>
    public const string Face = "Face";

    /// <summary>
    /// Where on the member a badge sits, in the member's own metres.
    /// </summary>
    public const string Extent = "x, m";

    /// <summary>The column a zone's stage sits under.</summary>
    public const string CracksIn = "Cracks in";

    /// <summary>
    /// The note that a zone, once cracked, stays cracked in every later stage.
    /// </summary>
    public const string StaysCracked = "A zone stays cracked in every later stage.";

    /// <summary>What a badge says about its stage, in words a reader makes out in place.</summary>
    public static string Badge(CrackBadge badge) =>
        badge switch
        {
            CrackBadge.None => "",
            CrackBadge.Opens { Opening: var o, Cracked: var n } when n > o =>
                $"{Opening(o)}; {n} cracked",
            CrackBadge.Opens { Opening: var o } => Opening(o),
            CrackBadge.Carried { Cracked: 1 } => "1 zone cracked in an earlier stage, still cracked",
            CrackBadge.Carried { Cracked: var n } => $"{n} zones cracked in earlier stages, still cracked",
        };

    /// <summary>
    /// Singular for exactly one zone, plural otherwise, including zero.
    /// </summary>
    private static string Opening(int opening) => opening == 1 ? "1 zone cracks here" : $"{opening} zones crack here";

    /// <summary>A zone's span as the badges cite it: metres up the member.</summary>
    public static string Span(CrackZone zone) => MemberDrawingCopy.Metres(zone.From_m) + "-" + MemberDrawingCopy.Metres(zone.To_m);

    /// <summary>One section row: where, and the stage it first cracks in.</summary>
    public static string Row(CrackZone zone) =>
        $"{MemberDrawingCopy.Face(zone.Face)}, x {Span(zone)} m, cracks in {ResultText.Stage(zone.FirstIn)}";
}
