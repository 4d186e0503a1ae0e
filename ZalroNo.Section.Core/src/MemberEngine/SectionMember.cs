/*
 * Decides whether a member can run on a profile and, if it can, builds the section stage step and
 * hands it to the member kernel. Run checks in a fixed order: topping conflicts, profile refusals
 * and unstated premises, ledge reactions with no ledge, then the step build. The first failure
 * ends the run as a NotRun tagged with its cause. Refusals and ProfileRefusals are public, so
 * callers can show the same profile messages before running, and CutRefusals plans cuts only on a
 * profile those refusals accept.
 */
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.MemberEngine;

public static class SectionMember
{
    /// <summary>
    /// The deepest cross section this member runs on, in mm.
    /// </summary>
    public const double DeepestProfile_mm = 500;
    /// <summary>
    /// The widest cross section this member runs on, in mm.
    /// </summary>
    public const double WidestProfile_mm = 1200;

    internal static SectionMemberRun Run(
        ApplicationState profile,
        MemberDefinition member,
        PatternScreen screen,
        StrandDetailing strandDetailing,
        DeflectionLimits deflectionLimits,
        CancellationToken ct,
        IProgress<SectionsSolved>? solved = null,
        StepRows? rows = null)
    {
        // This conflict is checked before any profile refusal, so this message alone is returned
        // even when the profile has other faults.
        if (member.Topping is MemberTopping.Cast && profile.Prestressing.System is TendonSystem.PostTensionedUnbonded)
        {
            return new SectionMemberRun.NotRun(["A structural topping needs bonded pretensioned strands. Set the tendon system to pretensioned, or remove the structural topping."])
            { Cause = new NotRunCause.ProfileRefused() };
        }

        if (member.Topping is MemberTopping.Cast && profile.Geometry is SlabStripGeometryState)
        {
            return new SectionMemberRun.NotRun(["A slab strip takes no cast topping yet. Remove the topping to run it."])
            { Cause = new NotRunCause.ProfileRefused() };
        }

        var notToRun = NotToRun(profile);
        // NotToRun can return a NotRun with no reasons when every premise is stated; an empty list
        // lets the run go on.
        if (notToRun is not null && notToRun.Reasons.IsEmpty is false)
        {
            return notToRun;
        }

        // This is checked after the profile, so a ledge message only appears on an otherwise
        // acceptable profile.
        if (ReactionOnAMissingLedge(profile.Geometry, member.Loads) is { } ledge)
        {
            return new SectionMemberRun.NotRun([ledge]) { Cause = new NotRunCause.InputInvalid() };
        }

        SectionStepBuild built;
        try { built = SectionStageStep.Build(profile, member, screen, strandDetailing, ct, rows); }
        catch (OperationCanceledException) { throw; }
        catch (Exception failure)
        {
            return new SectionMemberRun.NotRun([MemberCopy.ProfileFailed(failure.Message)])
            { Cause = new NotRunCause.ProfileFailed() };
        }

        // A refused build keeps its own reasons; a built step goes to the kernel, with
        // SectionsSolved.Ignored as the progress sink when none was given.
        return built switch
        {
            SectionStepBuild.Refused refused => new SectionMemberRun.NotRun(refused.Reasons) { Cause = new NotRunCause.StepRefused() },
            SectionStepBuild.Built(var step) => Ran(member, step, deflectionLimits, solved ?? SectionsSolved.Ignored, ct),
        };
    }

    private static SectionMemberRun Ran(
        MemberDefinition member,
        SectionStageStep step,
        DeflectionLimits deflectionLimits,
        IProgress<SectionsSolved> solved,
        CancellationToken ct) => MemberKernel.Run(member, step, solved, ct) switch
        {
            MemberRun<SectionStageState>.Ran(var run) => new SectionMemberRun.Ran(new(
                run,
                [.. step.OncePerMember(), .. step.Deflection(run.Deflections, deflectionLimits)],
                step.Facts,
                step.Drawings()) { Values = step.Values() }),
            MemberRun<SectionStageState>.NotRun notRun => new SectionMemberRun.NotRun(notRun.Reasons) { Ageing = notRun.Ageing, Cause = new NotRunCause.MemberRefused() },
        };

    public static ImmutableArray<CutRefusal> CutRefusals(ApplicationState profile, double length_m, ImmutableArray<CutBlock> blocks)
    {
        ArgumentNullException.ThrowIfNull(profile);
        // Cuts are planned only when there are blocks and the profile has no refusals, otherwise
        // the result is empty; Refusals is not evaluated at all when blocks is empty.
        return blocks.IsEmpty is false && Refusals(profile) is { IsEmpty: true }
            ? CutPlan.Of(profile, length_m, blocks) switch
            {
                CutPlanning.Refused(var refusals) => refusals,
                CutPlanning.Planned => [],
            }
            : [];
    }

    internal static SectionMemberRun.NotRun? NotToRun(ApplicationState profile)
    {
        var reasons = Refusals(profile);
        if (reasons.IsEmpty is false) return new SectionMemberRun.NotRun(reasons) { Cause = new NotRunCause.ProfileRefused() };
        // With no unresolved catalog reference, the NotRun lists only unstated prestress premises,
        // possibly none. An unresolved reference is reported as it stands when the strand grade is
        // known; otherwise the unknown grade is reported instead.
        return UnresolvedCatalogReference.Reason(profile.Geometry, profile.Prestressing) switch
        {
            null => new SectionMemberRun.NotRun(Unstated(PrestressPremises.For(profile.Prestressing))) { Cause = new NotRunCause.InputNotStated() },
            var unknown when UnresolvedCatalogReference.StrandGradeIsKnown(profile.Prestressing) => new SectionMemberRun.NotRun([unknown]) { Cause = new NotRunCause.InputNotStated() },
            _ => new SectionMemberRun.NotRun([MemberCopy.StrandGradeNotKnown(profile.Prestressing.StrandGrade)]) { Cause = new NotRunCause.InputNotStated() },
        };
    }

    private static ImmutableArray<string> Unstated(PrestressPremises premises) => [.. new string?[] {
        premises.InitialStressOrigin is InitialStressOrigin.NotStated ? "The jacking stress and the prestress losses need the initial prestress." : null,
        premises.StrengthAtTransferOrigin is StrengthAtTransferOrigin.NotStated ? "The stress limits and the transmission length at transfer need the strength at transfer." : null,
    }.OfType<string>()];

    public static ImmutableArray<string> Refusals(ApplicationState profile)
    {
        var refusals = ImmutableArray.CreateBuilder<string>();
        refusals.AddRange(ProfileRefusals(profile).Select(refusal => refusal switch
        {
            MemberProfileRefusal.NotAHollowCoreSlab => "The member runs a hollow core slab only. Set the member type to hollow core slab and draw the plank.",
            MemberProfileRefusal.TooDeep(var height, var limit) => MemberCopy.TooDeep(height, limit),
            MemberProfileRefusal.TooWide(var width, var limit) => MemberCopy.TooWide(width, limit),
        }));

        // Without an outline, the tendon checks are skipped, since counting strands needs the
        // outline's overall width.
        if (MemberOutline.Of(profile.Geometry, profile.MemberType) is not { } outline) return refusals.ToImmutable();

        if (profile.Prestressing.System is not TendonSystem.PreTensioned) refusals.Add("The member runs pretensioned strands only. Set the tendon system to pretensioned.");

        if (profile.Prestressing.Layout.TendonLevels(outline.Geometry.OverallWidth).Count is 0) refusals.Add("The member has no strands. Add them under Strands to run it.");
        return refusals.ToImmutable();
    }

    /// <summary>
    /// A reaction drawn with no ledge beneath it is a load on a ledge the member does not have.
    /// </summary>
    private static string? ReactionOnAMissingLedge(GeometryState geometry, ImmutableArray<MemberLoad> loads)
    {
        // Only an inverted T has ledges; every other geometry counts both ledge widths as zero, so
        // any nonzero ledge line reaction on it is refused.
        var (leftLedge, rightLedge) = geometry is InvertedTGeometryState slab ? (slab.LeftLedge, slab.RightLedge) : (0, 0);
        var ledgeLines = loads.OfType<MemberLoad.LedgeLine>().ToArray();

        // The left side is checked first, so when both ledges are missing only the left message
        // comes back; the last argument says whether the opposite ledge exists.
        if (leftLedge <= 0 && ledgeLines.Any(reaction => reaction.LeftDownward_kNPerM != 0))
        {
            return MemberCopy.ReactionOnAMissingLedge("left", "right", rightLedge > 0);
        }

        if (rightLedge <= 0 && ledgeLines.Any(reaction => reaction.RightDownward_kNPerM != 0))
        {
            return MemberCopy.ReactionOnAMissingLedge("right", "left", leftLedge > 0);
        }

        return null;
    }

    public static ImmutableArray<MemberProfileRefusal> ProfileRefusals(ApplicationState profile)
    {
        ArgumentNullException.ThrowIfNull(profile);

        // A beam or strip outline gives no refusal. Any other non-plank outline, a missing one
        // included, gives NotAHollowCoreSlab(false). A plank collects every refusal that applies.
        if (MemberOutline.Of(profile.Geometry, profile.MemberType) is not MemberOutline.Plank(var hollow)) return (MemberOutline.Of(profile.Geometry, profile.MemberType) is MemberOutline.Beam or MemberOutline.Strip ? [] : [new MemberProfileRefusal.NotAHollowCoreSlab(false)]);

        var refusals = ImmutableArray.CreateBuilder<MemberProfileRefusal>();
        if (profile.MemberType is not MemberType.HollowCoreSlab) refusals.Add(new MemberProfileRefusal.NotAHollowCoreSlab(true));
        // The limits are exclusive: a plank 600 mm deep and 1200 mm wide gets TooDeep only, since
        // 1200 is not above WidestProfile_mm.
        if (hollow.OverallHeight > DeepestProfile_mm) refusals.Add(new MemberProfileRefusal.TooDeep(hollow.OverallHeight, DeepestProfile_mm));
        if (hollow.OverallWidth > WidestProfile_mm) refusals.Add(new MemberProfileRefusal.TooWide(hollow.OverallWidth, WidestProfile_mm));
        return refusals.ToImmutable();
    }
}
