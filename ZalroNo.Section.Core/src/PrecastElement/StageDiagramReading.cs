using System.Collections.Immutable;

using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One stage's force diagrams, sampled across one member's full-length network.
/// </summary>
/// <remarks>
/// The force arrays here are parallel to <see cref="Sections_m"/>: one entry per station, so an
/// ordinate and its station read together by index.
/// </remarks>
/// <param name="Sections_m">
/// Each station's distance from the member's start, in meters; strictly increasing, shared by every
/// force array below.
/// </param>
/// <param name="Sustained">The sustained action's <see cref="SectionForces"/> at each station, one per <see cref="Sections_m"/> entry.</param>
/// <param name="Combinations">Each design combination's demands, in one stage-shared order; each <see cref="CombinationDiagram.Forces"/> runs one per <see cref="Sections_m"/> entry.</param>
/// <param name="Deflection">The deflection field along the member, one value per <see cref="Sections_m"/> entry.</param>
/// <param name="Supports">The structure's supports.</param>
/// <param name="Loads">The applied load diagrams that were resolved, in input order.</param>
public sealed record StageDiagramReading(
    ImmutableArray<double> Sections_m,
    ImmutableArray<SectionForces> Sustained,
    ImmutableArray<CombinationDiagram> Combinations,
    StageDeflection Deflection,
    StageSupports Supports,
    ImmutableArray<LoadDiagram> Loads)
{
    /// <summary>
    /// Combines the station positions of a member with its stage's <see cref="StageDiagrams"/>, so every ordinate
    /// carries the position it was sampled at.
    /// </summary>
    /// <param name="sections_m">The member's sampled positions, in meters from its start: <c>Member.Sections_m</c> or <c>StructureLayout.SampleMember(...).Sections_m</c>.</param>
    /// <param name="diagrams">One stage's forces sampled at exactly those positions, in the order given — a stage's sustained forces come one per section.</param>
    /// <exception cref="ArgumentException"><paramref name="diagrams"/>'s forces are not parallel to <paramref name="sections_m"/>, one per station.</exception>
    /// <remarks>
    /// Sustained forces and combinations are each one per section, so a count that disagrees with
    /// <paramref name="sections_m"/> means the two were sampled at different places and every reading would point at
    /// the wrong spot; that is a programming error here, not something to absorb.
    /// </remarks>
    public static StageDiagramReading Of(ImmutableArray<double> sections_m, StageDiagrams diagrams)
    {
        // Only the diagrams need a null check here, because the stations come as an
        // ImmutableArray, which is a value type.
        ArgumentNullException.ThrowIfNull(diagrams);

        // Sustained forces are read by station index, so the counts must be equal. For example, 11
        // stations with 10 sustained entries would leave the last station with no ordinate, and
        // the entries would not line up with the stations they were sampled at.
        if (diagrams.Sustained.Length != sections_m.Length)
        {
            throw new ArgumentException(
                $"A stage's sustained forces come one per section; got {diagrams.Sustained.Length} for {sections_m.Length} sections.", nameof(diagrams));
        }

        // Every combination must also have one force per station. The search stops at the first
        // combination that does not, and that is the only one named in the message.
        if (diagrams.Combinations.FirstOrDefault(combination => combination.Forces.Length != sections_m.Length) is { } combinationAtWrongSection)
        {
            // The message gives that combination's count against the station count, so the
            // mismatch can be traced back to where it was sampled.
            throw new ArgumentException(
                $"A combination's forces come one per section; got {combinationAtWrongSection.Forces.Length} for {sections_m.Length} sections.", nameof(diagrams));
        }

        // The stage's arrays are passed on as they are, not copied. Because ImmutableArray cannot
        // change, the checks above still hold for the lifetime of the reading.
        return new StageDiagramReading(
            sections_m,
            diagrams.Sustained,
            diagrams.Combinations,
            diagrams.Deflection,
            diagrams.Supports,
            diagrams.Loads);
    }
}
