/*
 * Builds optional lap note text for design check results. Each builder returns null when the
 * section or laps are missing, and otherwise maps LapsAtSection findings to LapCopy wording.
 * WithDetailNote then attaches a note to a result's disclosure.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DesignCodes.Eurocode2.Detailing;

namespace ZalroNo.Section.DesignCodes.Checks.Engine;

public sealed record FireBar(double X, double Y, double Area);

public sealed record SlabFireTendonLayer(double Depth_Y_mm, double ApPerMetre_mm2);

internal static class LapRules
{
    public static string? GapNotes(ConcreteSection? section, SectionLaps laps)
    {
        if (section is null || laps.IsEmpty)
        {
            return null;
        }

        return JoinedNotes(
            LapsAtSection.GapsOverLimit(section, laps)
                .Select(LapCopy.GapOverLimit));
    }

    public static string? LayeredShareCaveat(
        ConcreteSection? section, SectionLaps laps, MemberOrientation orientation)
    {
        // Only orientations that hold the lapped share in layers get layered-share caveats; any
        // other orientation returns null.
        if (section is null || laps.IsEmpty || !(orientation.HoldsLappedShareInLayers))
        {
            return null;
        }

        // These caveats run together on one line, separated by single spaces. An empty join
        // becomes null.
        var caveat = string.Join(
            " ",
            LapsAtSection.LayeredSharesOverLimit(section, laps)
                .Select(LapCopy.LayeredShareOverLimit));
        return caveat.Length > 0 ? caveat : null;
    }

    public static string? TransverseSteelNote(ConcreteSection? section, SectionLaps laps)
    {
        if (section is null || laps.IsEmpty)
        {
            return null;
        }

        var transverse = LapsAtSection.TransverseSteel(section, laps);
        return transverse is null ? null : LapCopy.TransverseSteel(transverse);
    }

    /// <summary>The line-padded join this module's notes share: empty
    /// notes drop, the rest separate by blank lines, nothing at
    /// all → null.</summary>
    public static string? JoinedNotes(IEnumerable<string?> notes)
    {
        // Example: "A", null, "" and "B" join to "A\n\nB".
        var text = string.Join("\n\n", notes.Where(note => !string.IsNullOrEmpty(note)));
        return text.Length > 0 ? text : null;
    }

    /// <summary>
    /// A null note leaves the row unchanged. Otherwise the caveat is kept, and the note follows any
    /// existing detail note after a blank line.
    /// </summary>
    public static DesignCheckResult WithDetailNote(this DesignCheckResult row, string? note)
        => note is null ? row : row with
        {
            Disclosure = DesignCheckDisclosure.For(
                row.Disclosure?.Caveat,
                JoinedNotes([row.Disclosure?.DetailNote, note]))
        };
}
