/*
 * Sorts load ids into a fixed order: by load-type rank, then by ordinal name, then by the id's
 * 32-digit hex text, so ties always break the same way.
 */
using ZalroNo.Section.DomainObjects.LoadCases;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Deterministic ordering of loads: by load type, then by name, then by id.
/// </summary>
public static class CanonicalLoadOrder
{
    public static int TypeRank(LoadType type) => type switch
    {
        LoadType.G => 0,
        LoadType.T => 1,
        LoadType.Q => 2,
        LoadType.S => 3,
        LoadType.W => 4,
        LoadType.A => 5,
    };

    /// <summary>
    /// Ids missing from the dictionary get rank int.MaxValue and an empty name, so they sort after
    /// every known load and fall back to id order among themselves.
    /// </summary>
    public static IEnumerable<Guid> Sort(IEnumerable<Guid> loadIds, IReadOnlyDictionary<Guid, BasicLoadState> basicLoads) =>
        loadIds
            .OrderBy(id => basicLoads.TryGetValue(id, out var load) ? TypeRank(load.Type) : int.MaxValue)
            .ThenBy(id => basicLoads.TryGetValue(id, out var load) ? load.Name : string.Empty, StringComparer.Ordinal)
            .ThenBy(id => id.ToString("N"), StringComparer.Ordinal);

    /// <summary>
    /// Unknown ids are dropped before sorting.
    /// </summary>
    public static IEnumerable<Guid> SortExisting(IEnumerable<Guid> loadIds, IReadOnlyDictionary<Guid, BasicLoadState> basicLoads) =>
        Sort(loadIds.Where(basicLoads.ContainsKey), basicLoads);
}
