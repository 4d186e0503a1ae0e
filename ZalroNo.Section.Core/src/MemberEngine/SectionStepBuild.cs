/*
 * Either a built stage step or a refusal with its reasons; the private constructor closes the set.
 */
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.MemberEngine;

internal abstract record SectionStepBuild
{
    private SectionStepBuild() { }

    public sealed record Built(SectionStageStep Step) : SectionStepBuild;

    public sealed record Refused(ImmutableArray<string> Reasons) : SectionStepBuild;
}
