namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One bracket of the governing-by-parent tree: the parent record's id (null for the stray bracket, which
/// has no record), its display name (what actually governs there, when something does, else the fallback)
/// and its ranked members worst-first.
/// </summary>
public sealed record LoadGroupingParentGroup(Guid? ParentEnvelopeId, string ParentEnvelopeName, IReadOnlyList<LoadGroupingMember> Members);
