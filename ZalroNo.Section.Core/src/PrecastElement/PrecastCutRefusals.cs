using System.Collections.Immutable;

using ZalroNo.Section.Core.MemberEngine;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The cut refusals of a precast member: those of its profile under a basis, over the
/// member's length and with its cut blocks.
/// </summary>
public static class PrecastCutRefusals
{
    public static ImmutableArray<CutRefusal> Of(PrecastMember member, PrecastBasis basis)
    {
        // Both arguments are checked before Profile is called, so a null throws
        // ArgumentNullException here.
        ArgumentNullException.ThrowIfNull(member);
        ArgumentNullException.ThrowIfNull(basis);

        return SectionMember.CutRefusals(member.Profile(basis), member.Length_m, member.CutBlocksAcross());
    }
}
