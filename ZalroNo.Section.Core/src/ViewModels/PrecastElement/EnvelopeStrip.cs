using System;
using System.Collections.Immutable;
using System.Linq;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.ViewModels.PrecastElement;

/// <summary>
/// One run of sections as the envelope and the capacity strip both read it.
///
/// The two strips are the same run of sections, checked on the same ordinates, and what
/// they say about a section is part of what the section is: a section that could not be
/// solved is not the same thing as a measured one.
/// </summary>
public sealed record EnvelopeStrip(
    ImmutableArray<SectionCell> Cells,
    ImmutableArray<double> Supports_m,
    ImmutableArray<string> Readings)
{
    /// <summary>
    /// No cells, supports or lines at all.
    /// </summary>
    public static EnvelopeStrip Empty { get; } = new(
        ImmutableArray<SectionCell>.Empty,
        ImmutableArray<double>.Empty,
        ImmutableArray<string>.Empty);

    /// <summary>
    /// The whole run of checked sections in one reading, read at the last stage.
    /// </summary>
    public static EnvelopeStrip Of(PrecastMember member, MemberReading reading)
    {
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(reading);

        // Cut where the member is held up at the last stage.
        var last = Stages.InOrder[^1];
        var actual = member.Stages.SupportsAt(last);

        return new EnvelopeStrip(
            SectionCells.Of(reading, last, showsUtilisation: true),
            [actual.Left.X_m, actual.Right.X_m],
            [.. reading.Sections
                .OrderBy(section => section.X_m)
                .Select(section => ReadingAt(section, last, reading.OncePerMember))]);
    }

    /// <summary>
    /// What the strip says about one line, in the words the report gives it.
    /// </summary>
    /// <remarks>
    /// A section that was not solved names the stage it stopped at; one with no governing
    /// check is called unmeasured; otherwise the worst check and its stage are named.
    /// </remarks>
    private static string ReadingAt(
        SectionReading section,
        Stage last,
        ImmutableArray<ZalroNo.Section.DesignCodes.Checks.DesignCheckResult> oncePerMember)
    {
        // The not-solved test comes first, so a section that stopped early never reports a worst
        // check, even if one exists.
        var notSolved = SectionCells.NotSolvedFrom(section, last);
        if (notSolved is { } unreached)
        {
            return PrecastElementCopy.StripNotSolved(
                section.X_m, unreached);
        }

        if (SectionCells.WorstBy(section, last, oncePerMember) is not { } setting)
        {
            return PrecastElementCopy.StripUnmeasured(section.X_m);
        }

        return PrecastElementCopy.StripReading(
            section.X_m,
            setting.Stage,
            setting.Check.DisplayName,
            ResultText.Eta(setting.Check));
    }
}
