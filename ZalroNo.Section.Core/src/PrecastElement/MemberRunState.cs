using System.Collections.Immutable;
using System.Linq;

using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// What happened to a member when its sections were answered — the read model the viewer's per-member trace reads.
/// There is one per member, parallel to the member run's outcome, read off that stored outcome rather than
/// re-solved.
/// </summary>
public abstract record MemberRunState
{
    /// <summary>
    /// A private constructor means only the nested records can derive from this type. The trace
    /// therefore sees a closed set of states: Running, Cancelled, NotRun, Ran and Faulted. A switch
    /// over the state cannot meet a kind defined outside this record.
    /// </summary>
    private MemberRunState()
    {
    }

    /// <summary>Reads a member run's stored outcome as the state the trace shows.</summary>
    public static MemberRunState Of(SectionMemberRun run) => run switch
    {
        SectionMemberRun.Ran ran => new Ran(ran.Result),
        SectionMemberRun.NotRun notRun => new NotRun(notRun.Reasons) { Ageing = notRun.Ageing, Cause = notRun.Cause },
    };

    /// <summary>A member still being answered: its <c>MemberRunCompleted</c> has not arrived yet.</summary>
    public sealed record Running : MemberRunState;

    /// <summary>A member the run was asked to stop on before it was answered: its <c>MemberRunCancelled</c> arrived.</summary>
    public sealed record Cancelled : MemberRunState;

    /// <summary>A member <c>SectionMemberRun</c> refused, with the reasons, in the one form the trace renders; a sloped refusal carries the <see cref="Member.RefusedAgeing"/> gate's verdict, a refusal with some other cause none.</summary>
    /// <remarks>Reasons and the gate's ruling are data on this outcome; <see cref="Cause"/> is what consumers identify the refusal by.</remarks>
    public sealed record NotRun(ImmutableArray<string> Reasons)
        : MemberRunState
    {
        /// <summary>The sloped-applicability gate's verdict for a member refused on slope — why the gate found the rows unsound, if it did.</summary>
        public Member.RefusedAgeing? Ageing { get; init; }

        /// <summary>What refused the member, as data every consumer matches by.</summary>
        public required NotRunCause Cause { get; init; }
    }

    /// <summary>A member whose sections were answered: the stage and resolved cases every one of them ran against, and the outcome for each.</summary>
    /// <remarks>Its counts read off the result, and a failed section is reported where it stands, never blended into a combined one.</remarks>
    public sealed record Ran(SectionMemberResult Result)
        : MemberRunState
    {
        /// <summary>The stations a ready section was answered at: how much of the member those cards cover.</summary>
        public int StationCount => Result.Member.Sections_m.Length;

        /// <summary>The sections with a stage that came back not fine (<see cref="Stages.InOrder"/>) — each left failed on its own.</summary>
        public int FailedStationCount => Result.Member.Sections.Count(section => Stages.InOrder.Any(
            stage => section.Stages[stage] is Member.StageOutcome<SectionStageState>.Failed));
    }

    /// <summary>A member the run could not answer: a message, carried as data.</summary>
    public sealed record Faulted(string Message)
        : MemberRunState;
}
