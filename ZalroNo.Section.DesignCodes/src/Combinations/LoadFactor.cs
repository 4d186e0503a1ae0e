using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>
///     Links a LoadFactorPair to a specific load by its Guid
/// </summary>
public sealed record LoadFactor(Guid LoadId, LoadFactorPair Pair);
