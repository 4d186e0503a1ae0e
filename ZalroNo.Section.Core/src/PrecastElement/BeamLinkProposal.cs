using System.Collections.Immutable;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The beam's stirrups proposed and proved together — every added link zone checked against the three
/// listed force sets <see cref="SectionMemberRunner.Run"/> produces — or the failure that keeps the
/// section unproven.
/// </summary>
internal abstract record BeamLinkProposal
{
    /// <summary>
    /// The private constructor keeps Verified and Refused the only cases, so no third kind can be
    /// derived. A match over those two covers every proposal.
    /// </summary>
    private BeamLinkProposal()
    {
    }

    /// <summary>Checked to carry every load every check is run against; <paramref name="Run"/> the
    /// verification already made of it.</summary>
    public sealed record Verified(ImmutableList<LinkZone> Zones, SectionMemberResult Run) : BeamLinkProposal;

    /// <summary>Not checked — the carrier's code obligations refused the layout before any check ran.</summary>
    public sealed record Refused(LinkDesignFailure Failure) : BeamLinkProposal;
}
