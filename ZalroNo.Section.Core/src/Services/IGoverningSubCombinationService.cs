namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Keeps the selected load grouping and its governing sub-combination in step with the
/// design-check run. It has no members: resolving it starts it.
/// </summary>
public interface IGoverningSubCombinationService
{
}
