using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.PrefabCatalog;
using System;
using System.Linq;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The catalogued strand grade for a profile - what the table's areas were priced against - and whether the grade on file agrees
/// with it, so the sheet can say the section is the manufacturer's one with this grade substituted.
/// </summary>
/// <remarks>
/// A null <see cref="Disagreement"/> means there is nothing to say.
/// </remarks>
public static class PublishedStrandGrade
{
    /// <summary>
    /// Gives the single published grade shared by all ladder alternatives. Alternatives with no
    /// grade are ignored. The result is null when no alternative has a grade, or when two
    /// alternatives give different grades.
    /// </summary>
    public static string? For(GeometryState geometry)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        if (Profile(geometry)?.StrandLadder is not ProfileStrandLadder ladder)
            return null;
        // Matching is ordinal, so grades differing only in case count as two grades.
        var grades = ladder.Alternatives.Select(a => a.PublishedGrade).OfType<string>().Distinct(StringComparer.Ordinal).ToList();
        return grades is [var one] ? one : null;
    }

    /// <summary>
    /// What the sheet is asked to disclose about the two grades disagreeing, or <c>null</c> when they agree or the grade is unknown
    /// (a traced section, or one with no strand row to read a grade off).
    /// </summary>
    public static string? Disagreement(GeometryState geometry, PrestressingState prestressing)
    {
        ArgumentNullException.ThrowIfNull(geometry);
        ArgumentNullException.ThrowIfNull(prestressing);
        if (For(geometry) is not { } assumed || prestressing.StrandGrade == assumed)
            return null;
        // The profile is known to exist here, because For found a ladder through it.
        return SectionPickerCopy.StrandGradeOffThePublishedOne(Profile(geometry)!.Manufacturer, assumed);
    }

    /// <summary>
    /// Only hollow-core geometry whose origin cites a catalogued profile yields one. Every other
    /// origin gives null.
    /// </summary>
    private static HollowCoreProfile? Profile(GeometryState geometry) =>
        geometry is HollowCoreGeometryState { Origin: { } origin }
            ? origin.Match<HollowCoreProfile?>(
                p => HollowCoreProfileCatalog.TryFind(p.ProfileId),
                _ => null)
            : null;
}
