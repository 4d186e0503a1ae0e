using System.Collections.Immutable;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// How this project's members fared across runs: the run state of each member, keyed by
/// member id, and the landing details once a member lands.
/// </summary>
public sealed record PrecastRunBoard(PrecastProject Project, ImmutableDictionary<Guid, MemberRunState> States)
{
    /// <summary>
    /// Landing details, absent until a member lands.
    /// </summary>
    public MemberLanding? Landed { get; init; }

    /// <summary>
    /// The run state recorded for the given member.
    /// </summary>
    public MemberRunState Of(PrecastMember member) => States[member.Id];
}

/// <summary>
/// Landing details for one member: its state, why it fell back, where its time went, how
/// many were queued and when it landed.
/// </summary>
public sealed record MemberLanding(
    MemberRunState State,
    string? Failure,
    TimeSpan QueueWait,
    TimeSpan Engine,
    int Queued,
    long LandedAt,
    bool HasTopping = false);
