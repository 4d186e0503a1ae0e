using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>A zone of a member with no usable answer, together with the reason.
/// <para>There are two kinds of gap. In a <see cref="CheckDidNotRun"/>, checks were asked
/// but did not compute. In a <see cref="SectionsDidNotSolve"/>, a stage of the sections
/// could not be solved at all.</para></summary>
public abstract record MemberGap
{
    /// <summary>There are two.</summary>
    private MemberGap()
    {
    }

    /// <summary>The gaps that a run raises.</summary>
    /// <remarks><para>Stations whose stage failed are grouped by stage and failure. Each group
    /// becomes one <see cref="SectionsDidNotSolve"/>.</para>
    /// <para>The checks of every solved station, together with the member's once-per-member
    /// checks (which have no station), are passed to <see cref="DidNotRun"/>. That method turns
    /// them into <see cref="CheckDidNotRun"/> gaps.</para></remarks>
    public static ImmutableArray<MemberGap> Of(MemberRunState.Ran ran)
    {
        // One entry per section and stage, in section order and then in the order of
        // Stages.InOrder. Every stage of every section is therefore read, not only the last one.
        var results = ran.Result.Member.Sections.SelectMany(section => Stages.InOrder.Select(stage => (section.X_m, stage, outcome: section.Stages[stage]))).ToImmutableArray();

        // Only failed outcomes become section gaps. Stations that fail at the same stage with the
        // same failure share one gap, while one stage failing in two ways gives two gaps. For
        // example, three stations that fail at one stage with one failure give a single gap over
        // those three stations.
        var stages = results.Where(at => at.outcome is StageOutcome<SectionStageState>.Failed).GroupBy(at => (at.stage, failure: ((StageOutcome<SectionStageState>.Failed)at.outcome).Failure)).Select(MemberGap (group) => new SectionsDidNotSolve(GapSections.Over(group.Select(at => at.X_m), [group.Key.stage], ran.StationCount), group.Key.stage, group.Key.failure, FamilyGaps.WhereASectionDidNotSolve));

        // A lit station's own placement, plus the record's once-per-crossing checks at none.
        var placed = results.SelectMany(at => at.outcome is StageOutcome<SectionStageState>.Solved resolved ? resolved.Checks.Select(check => (check, (double?)at.X_m, at.stage))
            : []).Concat(ran.Result.OncePerMember.Select(check => (check, (double?)null, GoverningTable.OncePerMemberStage))
        );

        // Section gaps always come before check gaps, so zones with no solution are listed ahead
        // of checks that merely did not compute.
        return
        [
            .. stages,
            .. DidNotRun(placed, ran.StationCount),
        ];
    }

    /// <summary>Whether a check could not be checked. That is the case when the verification
    /// projection says so, or when an activated check reports that no check was available.</summary>
    public static bool CouldNotBeChecked(IGoverningCandidate? check)
        => Projections.DesignRunVerificationProjection.CouldNotBeChecked(check)
           || check is { IsActivated: true, Status: DesignCheckStatus.NotImplemented };

    /// <summary>Whether a member's answer is unavailable at a zone, not merely incomplete elsewhere.</summary>
    public static bool FailsTheMember(MemberGap gap)
        => gap switch
        {
            CheckDidNotRun check => check.CouldNotBeChecked,
            SectionsDidNotSolve sections => sections.Failure is SolveFailure.Fault,
        };

    /// <summary>Gathers the activated checks that did not compute. They are aggregated by name
    /// first and then by (why, whether they could be checked, seat at the stations). Checks
    /// without a station have no place. The groups that could not be checked come first.</summary>
    internal static ImmutableArray<CheckDidNotRun> DidNotRun(IEnumerable<(DesignCheckResult Check, double? X_m, Stage Where)> placed, int stations)
        =>
        [
            .. placed
                .Where(at => at.Check.IsActivated && FamilyWorst.DidNotCompute(at.Check.Status))
                .GroupBy(at => (at.Check.DisplayName, Cause: GapCause.Of(at.Check), CouldNotBeChecked: CouldNotBeChecked(at.Check)))
                .Select(group => (
                    Name: group.Key.DisplayName,
                    Family: CheckFamily.Of(group.First().Check.CheckType),
                    group.Key.Cause,
                    group.Key.CouldNotBeChecked,
                    Where: group.All(at => at.X_m is null)
                        ? null
                        : GapSections.Over(group.Select(at => at.X_m).OfType<double>(), group.Select(at => at.Where), stations)))
                .GroupBy(gap => (gap.Cause, gap.CouldNotBeChecked, gap.Where?.Place))
                .OrderByDescending(same => same.Key.CouldNotBeChecked)
                .Select(same => new CheckDidNotRun([.. same.Select(gap => gap.Name)], same.Key.Cause, same.First().Where)
                {
                    CouldNotBeChecked = same.Key.CouldNotBeChecked,
                    Families = [.. same.Select(gap => gap.Family)],
                }),
        ];

    /// <summary>Checks that did not compute, sharing a cause and a place.</summary>
    public sealed record CheckDidNotRun(ImmutableArray<string> Checks, GapCause Cause, GapSections Where) : MemberGap
    {
        /// <summary>
        /// Stays false unless set. DidNotRun sets it from its grouping key, so it is the same for
        /// every name in the gap.
        /// </summary>
        public bool CouldNotBeChecked { get; init; }

        /// <summary>
        /// Paired with Checks by position. A gap built without setting it keeps the empty default,
        /// and In then yields nothing.
        /// </summary>
        public ImmutableArray<CheckFamily> Families { get; init; } = ImmutableArray<CheckFamily>.Empty;

        /// <summary>
        /// Zip stops at the shorter array, so names past the end of Families belong to no family.
        /// Names keep their order in Checks.
        /// </summary>
        public IEnumerable<string> In(CheckFamily family)
            => Checks.Zip(Families).Where(pair => pair.Item2 == family).Select(pair => pair.Item1);
    }

    /// <summary>The zone's sections could not be solved.</summary>
    public sealed record SectionsDidNotSolve(GapSections Where, ZalroNo.Section.Member.Stage From, SolveFailure Failure, FamilyGaps Affects) : MemberGap;
}
