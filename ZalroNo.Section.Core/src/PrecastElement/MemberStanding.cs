using System.Collections.Immutable;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// What one member of a project stands at.
/// </summary>
public sealed record MemberStanding
{
    /// <summary>A result in which nothing has been decided.</summary>
    public MemberStanding(MemberVerdict Verdict, FamilyWorst Families, double? FinalCamber_mm)
    {
        verdict = Verdict;
        families = Families;
        finalCamber_mm = FinalCamber_mm;

        // Without this the array would be default, and a default ImmutableArray throws when
        // enumerated, so Gaps would fail on any standing the initializer did not set.
        gaps = ImmutableArray<MemberGap>.Empty;
    }

    private readonly MemberVerdict verdict;

    private readonly FamilyWorst families;

    private readonly double? finalCamber_mm;

    private readonly ImmutableArray<MemberGap> gaps;

    /// <summary>What the member stands at. Meaningful on a standing <see cref="Of"/> produced.</summary>
    public MemberVerdict Verdict
    {
        get => verdict;
        init => verdict = value;
    }

    /// <summary>How many checks stand where, by family. Meaningful on a standing <see cref="Of"/> produced.</summary>
    public FamilyWorst Families
    {
        get => families;
        init => families = value;
    }

    /// <summary>
    /// How far the member sits off where it was set, in millimetres. <see langword="null"/> where it was
    /// not computed - and on a result that was never measured at all, where nothing was asked.
    /// </summary>
    public double? FinalCamber_mm
    {
        get => finalCamber_mm;
        init => finalCamber_mm = value;
    }

    /// <summary>
    /// What about the member's situation could not be worked out. Empty where nothing could not be worked
    /// out, and on a result that was never measured at all, where nothing was asked.
    /// </summary>
    public ImmutableArray<MemberGap> Gaps
    {
        get => gaps;
        init => gaps = value;
    }

    /// <summary>
    /// Whether <see cref="FinalCamber_mm"/> lies beyond what the formulas can answer. <see langword="false"/>
    /// both where it is believed and where nothing was asked at all.
    /// </summary>
    public bool FinalCamberIsBeyondReach
    {
        get => finalCamberIsBeyondReach;
        init => finalCamberIsBeyondReach = value;
    }

    private readonly bool finalCamberIsBeyondReach;

    private readonly bool ran;

    /// <summary>
    /// Whether the verdict was reached by the member running.
    /// </summary>
    /// <remarks>
    /// <see langword="false"/> where there was nothing to run - a member without a procedure profile or with
    /// its prestressing unspecified - where one was running when the count was taken, and where the run
    /// stopped early. A count must not be held against a result that never had the members to come to it.
    /// </remarks>
    public bool Ran
    {
        get => ran;
        init => ran = value;
    }

    /// <summary>
    /// Only the three constructor values are deconstructed. Gaps, Ran and the reach flag are left
    /// out.
    /// </summary>
    public void Deconstruct(out MemberVerdict Verdict, out FamilyWorst Families, out double? FinalCamber_mm)
    {
        Verdict = this.Verdict;
        Families = this.Families;
        FinalCamber_mm = this.FinalCamber_mm;
    }

    /// <summary>
    /// The standing of one member.
    /// </summary>
    public static MemberStanding Of(PrecastMember member, PrecastBasis basis, MemberRunState run)
    {
        var refusals = SectionMember.ProfileRefusals(member.Profile(basis));

        // Profile refusals are settled before the run state is read, so a refused profile is
        // reported as refused even where a run has finished.
        return refusals.IsEmpty ? RunOf(member, basis, run) : NotMeasured(new MemberVerdict.Refused(refusals));
    }

    private static MemberStanding RunOf(PrecastMember member, PrecastBasis basis, MemberRunState run)
    {
        return run switch
        {
            MemberRunState.Running => NotMeasured(new MemberVerdict.Running()),

            MemberRunState.Cancelled => NotMeasured(new MemberVerdict.Cancelled()),

            MemberRunState.NotRun notRun =>
                NotMeasured(VerdictOf(new MemberVerdict.NotRun(
                    NoHumidity: member.UsesHumidityForAgeing()
                        && member.CreepShrinkage.RelativeHumidity.Over(basis.RelativeHumidity) is var humidity
                        && Stages.InOrder.Any(unanswered => !humidity[unanswered].HasValue),
                    NoCementClass: member.CementClassOver(basis) is not { } ,
                    NoFreeEdges: member.FreeEdgesOver(basis) == PrecastFreeEdges.NotStated,
                    NoInitialStress: PrestressPremises.For(member.Section.Prestressing).InitialStressOrigin is InitialStressOrigin.NotStated,
                    NoStrengthAtTransfer: PrestressPremises.For(member.Section.Prestressing).StrengthAtTransferOrigin is StrengthAtTransferOrigin.NotStated,
                    NoConcreteGrade: member.Section.ConcreteGradeIsNotStated(),
                    NoStrandPattern: member.Section.Prestressing.Layout.IsEmpty,
                    Reasons: notRun.Reasons)
                {
                    Kind = member.Section.Kind,
                    // A catalogue reference whose section is not there.
                    PicksProfile = UnresolvedCatalogReference.Refusal(member.Section.Geometry, member.Section.Prestressing) is not null,
                })),

            MemberRunState.Faulted faulted => NotMeasured(new MemberVerdict.Stopped(faulted.Message)),

            MemberRunState.Ran ran => Measured(ran, member.Length_m),
        };
    }

    /// <summary>
    /// A standing built here has no family counts, no camber and empty gaps. Ran and
    /// FinalCamberIsBeyondReach stay false.
    /// </summary>
    private static MemberStanding NotMeasured(MemberVerdict verdict) => new(verdict, FamilyWorst.None, FinalCamber_mm: null);

    /// <summary>
    /// A member the ages were run for - whole, part way through, or not at all - is measured by what it is.
    /// </summary>
    private static MemberStanding Measured(MemberRunState.Ran ran, double length_m)
    {
        // This is materialised once because the family tally and the verdict both read it.
        var activated = EveryCheck(ran.Result).ToImmutableArray();

        // The switch has no discard arm, so a kind of final deformation not listed here throws at
        // run time.
        double? finalCamber_mm = ran.Result.Member.NamedAges.Final switch
        {
            NamedAgeDeformation.Computed deformation => deformation.Camber.Total.Value.Millimeters,
            NamedAgeDeformation.NotComputed or NamedAgeDeformation.NoLoadStartsInErection => null,
        };

        var families = FamilyWorst.Of(activated);

        // Unsolved stations mark the families with a gap and a not-run absence, even where no
        // check failed there.
        if (ran.FailedStationCount > 0)
        {
            families = families with
            {
                Gaps = families.Gaps.Or(FamilyGaps.WhereASectionDidNotSolve),
                Absences = families.Absences.NotRunWhere(FamilyGaps.WhereASectionDidNotSolve),
            };
        }

        var gaps = MemberGap.Of(ran);

        // Ran is set true only here. Every other path goes through NotMeasured.
        return new MemberStanding(VerdictOf(ran, activated, gaps), families, finalCamber_mm)
        {
            Gaps = gaps,
            FinalCamberIsBeyondReach = finalCamber_mm is double millimetres
                && CamberReach.IsBeyond(millimetres, length_m),
            Ran = true,
        };
    }

    private static MemberVerdict VerdictOf(
        MemberRunState.Ran ran, ImmutableArray<DesignCheckResult> checks, ImmutableArray<MemberGap> gaps)
    {
        var activated = checks.Where(check => check.IsActivated).ToImmutableArray();

        // What the member was found to give is the whole of what it stands at: a run can fail with gaps beside
        // it, and the failing check is what there is to say.
        if (activated.Any(check => check.Status is DesignCheckStatus.Fail))
        {
            // A failing activated check is expected to yield a governing one. A null here breaks
            // that rule and throws rather than reporting a fail with nothing named.
            return new MemberVerdict.Fails(
                new FailsOn.OverLimit(
                    GoverningCheckProjection.Select(activated)
                    ?? throw new System.InvalidOperationException("A member whose run failed holds a failing check.")));
        }

        // A section that cannot be carried settles the member before its gaps are weighed.
        if (CannotCarry(ran, activated) is { } cannotCarry)
        {
            return new MemberVerdict.Fails(cannotCarry);
        }

        // Gaps that fail the member rank below a failing check and below a section that cannot
        // carry.
        var failing = gaps.Where(MemberGap.FailsTheMember).ToImmutableArray();

        if (!failing.IsEmpty)
        {
            return new MemberVerdict.Fails(new FailsOn.NotChecked(failing));
        }

        // Only inputs that activated checks report as not stated are awaited, each once. With none
        // left, the member passes.
        return Awaiting(
            [.. activated.Select(Absence.Of)
                .OfType<Absence.NotStated>()
                .Select(stated => stated.Input)
                .Distinct()]);
    }

    /// <summary>
    /// Whether a section could not be carried, and what there is to say of it. <see langword="null"/> where
    /// the whole of the member was carried through.
    /// </summary>
    /// <remarks>
    /// Only a section that could not carry is the whole of a member's limit. A section whose run faulted is
    /// not read as one at all - it is the analysis that cannot be reached.
    /// </remarks>
    private static FailsOn? CannotCarry(MemberRunState.Ran ran, ImmutableArray<DesignCheckResult> activated)
    {
        // This counts sections that have at least one stage failing for want of equilibrium.
        // Faulted stages are excluded. The count is reported against StationCount, for example 2
        // of 11.
        var noEquilibrium = ran.Result.Member.Sections
            .Select(section => Stages.InOrder
                .Select(stage => section.Stages[stage])
                .OfType<StageOutcome<SectionStageState>.Failed>()
                .Where(failed => SaysTheSectionCannotCarry(failed.Failure))
                .Select(failed => failed.Reason)
                .ToImmutableArray())
            .Where(reasons => !reasons.IsEmpty)
            .ToImmutableArray();

        if (!noEquilibrium.IsEmpty)
        {
            return new FailsOn.NoEquilibrium(
                noEquilibrium.Length,
                ran.StationCount,
                [.. noEquilibrium.SelectMany(reasons => reasons)]);
        }

        // This is reached only where every section found equilibrium. A check with no bending
        // resistance then settles the member, with duplicate names collapsed.
        var noBending = activated
            .Where(SaysTheSectionCannotCarry)
            .Select(check => check.DisplayName)
            .ToImmutableArray();

        return noBending.IsEmpty ? null : new FailsOn.NoBendingResistance([.. noBending.Distinct()]);
    }

    /// <summary>
    /// Only a lack of equilibrium counts. A fault is the analysis not being reached, not a limit of
    /// the section.
    /// </summary>
    private static bool SaysTheSectionCannotCarry(SolveFailure failure) => failure switch
    {
        SolveFailure.NoEquilibrium => true,

        SolveFailure.Fault => false,
    };

    /// <summary>
    /// The switch has no discard arm: an Unanswered value not listed throws, while null reads as
    /// carrying.
    /// </summary>
    private static bool SaysTheSectionCannotCarry(DesignCheckResult check) => check.Unanswered switch
    {
        Unanswered.NoBendingResistance => true,

        Unanswered.AnalysisStopped or null => false,
    };

    /// <summary>
    /// Every check the member's run gave an answer to, wherever the calculation gave it.
    /// </summary>
    private static IEnumerable<DesignCheckResult> EveryCheck(SectionMemberResult result) =>
        result.Member.Sections
            .SelectMany(section => Stages.InOrder
                .Select(stage => section.Stages[stage]))
            .OfType<StageOutcome<SectionStageState>.Solved>()
            .SelectMany(solved => solved.Checks)
            .Concat(result.OncePerMember);

    private static MemberVerdict VerdictOf(MemberVerdict.NotRun notRun)
    {
        // Where the strength at transfer is all the member lacks, it waits on that alone.
        if (notRun is { NoStrengthAtTransfer: true, NoHumidity: false, NoCementClass: false, NoFreeEdges: false,
            NoInitialStress: false, NoConcreteGrade: false, NoStrandPattern: false, PicksProfile: false }
            && notRun.Reasons.All(reason => reason == "The stress limits and the transmission length at transfer need the strength at transfer."))
        {
            // The list here is never empty, so Awaiting always returns Waiting.
            return Awaiting([new AwaitedInput.StrengthAtTransfer()]);
        }

        return notRun;
    }

    private static MemberVerdict Awaiting(ImmutableArray<AwaitedInput> inputs) =>
        inputs.IsEmpty ? new MemberVerdict.Passes() : new MemberVerdict.Waiting(inputs);
}
