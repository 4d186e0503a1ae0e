using System.Collections.Immutable;
using System.Globalization;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// The link-zones editor's words: the names its rows wear, the chip that stands for the group,
/// and what a row's fields say when its numbers cannot stand together (an overlap, a zone past
/// the beam's end) - so the page writes nothing and the copy stays here.
/// </summary>
public static class LinkZonesCopy
{
    /// <summary>What the editor's section is called wherever it is named: its expander, its inspector.</summary>
    public const string Heading = "Link zones";

    public const string FirstLink = "First link";
    public const string RemoveRow = "Remove this link zone";
    public const string CopyRow = "Copy this link zone after it";
    public const string Mirror = "Mirror";
    public const string MirrorTip = "Mirror the zones of the left half onto the right half, replacing the zones there.";

    public const string Design = "Design";
    public const string DesignTip = "Design link zones using the beam’s checks.";
    public const string DesignNeedsRun = "Run the beam before designing its link zones.";

    public const string Designing = "Designing link zones.";
    public const string DesignStopped = "Link design stopped";
    internal static string DesignRunFailed(string member) =>
        $"The link checks for {member} could not finish. Review the beam’s results, then run the beam again.";

    /// <summary>
    /// What comes back when the link design could not reach a clean sweep, in the beam's voice.
    /// </summary>
    internal static string DesignRefusal(string member, LinkDesignFailure failure)
    {
        // Without a station, the whole run is reported as unfinished, in the same words as
        // DesignRunFailed.
        if (failure.Station_m is not { } at) return DesignRunFailed(member);

        var place = PrecastElementCopy.Position(at);
        var row = failure.Row;
        // There is a station but no check to blame, so the message names the place without
        // offering a remedy.
        if (row is null) return $"The link checks for {member} could not finish at {place}. Review the beam’s results at that section.";

        // Every status other than Failed reads as "could not be verified".
        var state = row.Status == DesignCheckStatus.Fail ? "fails" : "could not be verified";
        // Arms are tried in order. A shear row that neither exceeds the upper limit nor lacks a
        // tension chord falls through to the default legs-or-diameter remedy.
        var remedy = row.CheckType switch
        {
            DesignCheckType.UlsShear
                when row.Popup is ShearDesignResult { ExceedsUpperLimit: true } => "Increase the web width.",
            DesignCheckType.UlsShear
                when row.Popup is ShearDesignResult { Capacity: ShearCapacityResult.NoTensionChord } =>
                    "Review the longitudinal reinforcement on the tension face.",
            DesignCheckType.ShearStrengthAtColumn or DesignCheckType.ShearStrengthAtSupport => "Increase the web width.",

            DesignCheckType.UlsWebFlangeShear => "Review the transverse bars at the flange-web connection.",

            DesignCheckType.LedgeNibLinks => "Review the ledge and its bearing dimensions.",
            DesignCheckType.UlsInterfaceShear => "Review the topping joint and the links crossing it.",
            DesignCheckType.AnchorageLength or DesignCheckType.AnchorageLengthForSupport =>
                "Review the position of the first link and the reinforcement at the beam end.",
            DesignCheckType.DetailingStirrups
                when row.Popup is StirrupsProvidedResult { GoverningLimit: StirrupDetailingLimit.TransverseLegSpacing } =>
                    "Add more legs across the web.",
            DesignCheckType.DetailingStirrups
                when row.Popup is StirrupsProvidedResult { GoverningLimit: StirrupDetailingLimit.LongitudinalSpacing } =>
                    "Increase the beam depth.",
            _ => "Add more legs or use a larger link diameter.",
        };

        return $"For {member}, {row.DisplayName} {state} at {place} with {50} mm link spacing. {remedy}";
    }

    /// <summary>
    /// Invariant culture keeps a decimal point whatever the UI culture is. "0.###" drops trailing
    /// zeros, so 6.0 prints "6" and 6.25 prints "6.25".
    /// </summary>
    public static string MirrorNeedsALeftZone(double midspan_m) =>
        string.Create(CultureInfo.InvariantCulture, $"Add a zone that ends at or before midspan, x {midspan_m:0.###} m, to mirror the zones.");

    /// <summary>A zone that runs on past its mirror is the reason its mirror does not fit.</summary>
    public static string MirrorWouldOverlap(int number, double to_m, double start_m) =>
        string.Create(CultureInfo.InvariantCulture,
        $"{Name(number)} crosses midspan to x {to_m:0.###} m, past x {start_m:0.###} m where the " +
        $"mirrored zones start. End it at x {start_m:0.###} m or less, then mirror again.");

    /// <summary>
    /// What the copy answers with when there is no room for another zone: one whose end is the
    /// beam's end, or whose room the zone after it has taken.
    /// </summary>
    public static string NoRoomToCopy(int number, double end_m, int? next) =>
        next is { } beside
            ? string.Create(CultureInfo.InvariantCulture,
              $"{Name(number)} has no room after it for a copy: {Name(beside).ToLowerInvariant()} starts at x " +
              $"{end_m:0.###} m. Move {Name(beside).ToLowerInvariant()}, then copy again.")
            : string.Create(CultureInfo.InvariantCulture,
              $"{Name(number)} ends at the beam's end, x {end_m:0.###} m, so a copy has no room after it. " +
              $"Copy a zone that ends earlier.");

    /// <summary>
    /// Numbers are one-based. Callers holding a list index pass index + 1, as Refusal does.
    /// </summary>
    public static string Name(int number) => $"Link zone {number}";
    /// <summary>
    /// For example, 3 gives "Z3".
    /// </summary>
    public static string Short(int number) => $"Z{number}";

    /// <summary>
    /// The chip that stands for the group when it is closed: its links, then how many zones
    /// are there.
    /// </summary>
    public static string Chip(string links, int count) =>
        count switch
        {
            0 => links,
            1 => links + ", 1 zone",
            _ => $"{links}, {count} zones",
        };

    /// <summary>One row's cage: how many legs, the diameter, the spacing.</summary>
    public static string Cage(LinkZone zone) =>
        string.Create(CultureInfo.InvariantCulture, $"{zone.Legs} × Ø{zone.Diameter_mm:0.#} / {zone.Spacing_mm:0.#}");

    /// <summary>
    /// What stands on every stretch no zone covers, for the group under its heading - so the
    /// editor's frame already names the rest of the beam before a row is opened to name it
    /// again: the links above where the group has them, or that the beam has none there.
    /// </summary>
    public static string Elsewhere(StirrupState stirrups, bool zoned) =>
        zoned
            ? stirrups.IsEnabled
                ? string.Create(CultureInfo.InvariantCulture, $"Outside the zones the beam takes the links above: Ø{stirrups.Diameter:0.#} at {stirrups.Spacing:0.#} mm.")
                : "Outside the zones the beam has no links."
            : "No zones: the whole beam takes the links above.";

    /// <summary>
    /// Why the row at <paramref name="edited"/> cannot stand: it ends past the beam's end, or it
    /// overlaps another zone. Null where it stands.
    /// </summary>
    public static string? Refusal(ImmutableList<LinkZone> zones, int edited, double length_m)
    {
        // edited must index an existing zone, or ImmutableList throws ArgumentOutOfRangeException.
        var row = zones[edited];
        // The 1e-9 m tolerance lets a zone ending exactly at the beam's end pass despite rounding.
        // For example, a 12 m beam accepts To_m = 12.0000000001.
        if (row.To_m > length_m + 1e-9)
            return string.Create(CultureInfo.InvariantCulture, $"{Name(edited + 1)} ends past the beam's end at x {length_m:0.###} m.");
        // Both bounds are shrunk by the tolerance, so zones that only touch are not an overlap.
        // For example, 0–2 m and 2–4 m pass. Only the lowest-numbered overlapping zone is named.
        for (var other = 0; other < zones.Count; other++)
            if (other != edited && zones[other].From_m < row.To_m - 1e-9 && row.From_m < zones[other].To_m - 1e-9)
                return Name(edited + 1) + " would overlap " + Name(other + 1).ToLowerInvariant() + ".";
        return null;
    }

    /// <summary>The edit a change to some link zone records under.</summary>
    public static EditDescriptor MovingFirstLink(string member) => EditDescriptors.MovePrecastMemberFirstLink(member);

    /// <summary>
    /// The edit-history name carries the member and, where there is one, the zone's one-based name.
    /// </summary>
    public static EditDescriptor Adding(string member) => EditDescriptors.AddPrecastMemberLinkZone(member);
    public static EditDescriptor Editing(string member, int number) => EditDescriptors.EditPrecastMemberLinkZone(member, Name(number));
    /// <summary>
    /// One number gives "Link zone 3", and several give "Link zones 2, 5" in the order passed. An
    /// empty list yields "Link zones " with nothing after it.
    /// </summary>
    public static EditDescriptor Removing(string member, IReadOnlyList<int> numbers) =>
        EditDescriptors.RemovePrecastMemberLinkZone(member, numbers.Count == 1 ? Name(numbers[0]) : "Link zones " + string.Join(", ", numbers));
    public static EditDescriptor Copying(string member, int number) => EditDescriptors.CopyPrecastMemberLinkZone(member, Name(number));
    public static EditDescriptor Mirroring(string member) => EditDescriptors.MirrorPrecastMemberLinkZones(member);
}
