using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>One case under its bracket - the id the tree is keyed by, the name its row shows, and its ranking utilisation (null where not ranked).</summary>
public sealed record LoadGroupingMember(Guid Id, string DisplayName, double? RankingUtilization);
