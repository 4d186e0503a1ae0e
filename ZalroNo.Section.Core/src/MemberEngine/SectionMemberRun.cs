using System.Collections.Immutable;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>What happened when a <see cref="SectionMember"/> was run. <see cref="Ran"/> carries the
/// <see cref="SectionMemberResult"/> that was produced; <see cref="NotRun"/> gives why the member wasn't run.</summary>
public abstract record SectionMemberRun
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so every run is either Ran
    /// or NotRun.
    /// </summary>
    private SectionMemberRun() { }

    /// <summary>The member ran and produced <see cref="Result"/>.</summary>
    public sealed record Ran(SectionMemberResult Result) : SectionMemberRun;

    /// <summary>The member wasn't run: <see cref="Reasons"/> is what stops it, <see cref="Ageing"/> is what its
    /// step refused, for the member that refused one, and <see cref="Cause"/> is what made it not run.</summary>
    public sealed record NotRun(ImmutableArray<string> Reasons) : SectionMemberRun
    {
        public RefusedAgeing? Ageing { get; init; }

        /// <summary>
        /// Required, so every NotRun must say its cause; Ageing may stay null.
        /// </summary>
        public required NotRunCause Cause { get; init; }
    }
}

/// <summary>Why a <see cref="SectionMember"/> didn't produce its <see cref="SectionMemberResult"/>.</summary>
public abstract record NotRunCause
{
    /// <summary>
    /// Private, so the nested records below are the only causes.
    /// </summary>
    private NotRunCause() { }

    public sealed record ProfileRefused : NotRunCause;

    public sealed record InputNotStated : NotRunCause;

    public sealed record InputInvalid : NotRunCause;

    public sealed record ProfileFailed : NotRunCause;

    public sealed record StepRefused : NotRunCause;

    public sealed record MemberRefused : NotRunCause;
}
