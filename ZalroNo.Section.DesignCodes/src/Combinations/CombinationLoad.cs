using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
///     A minimal load representation for combination computation.
///     Supports both direct loads and analysis loads through the LoadAction property.
///     This is the source of truth for which loads are available for combinations.
/// </summary>
public sealed record CombinationLoad(Guid Id, LoadAction Action);
