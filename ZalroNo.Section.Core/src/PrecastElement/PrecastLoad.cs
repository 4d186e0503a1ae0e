using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// One load the scenario carries: a load of some category given a <b>shape</b> and a window.
/// It holds only what factoring and drawing need: what the load is, what shape it takes, and
/// when it exists.
/// </summary>
public sealed record PrecastLoad
{
    /// <summary>
    /// This Id is handed to the member load, so both sides share one identity.
    /// </summary>
    public required Guid Id { get; init; }
    /// <summary>
    /// ToMemberLoad never passes this name on.
    /// </summary>
    public required string Name { get; init; }
    public required PrecastLoadCategory Category { get; init; }
    public required PrecastLoadShape Shape { get; init; }
    /// <summary>
    /// This window reaches the member load unchanged. Only the category and shape are converted.
    /// </summary>
    public required StageWindow Window { get; init; }

    /// <summary>Into the calculation: the MEMBER-side load, same window.</summary>
    public MemberLoad ToMemberLoad() => Shape.ToMemberLoad(Id, Category.ToAction(), Window);
}
