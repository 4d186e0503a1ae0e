/*
 * Keeps the basic loads in an immutable list and returns a new state from each edit, leaving the
 * receiver unchanged. Loads are matched by Id, and ComputeHash folds every field of every load in
 * list order.
 */
using System;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Collection of basic loads defined for the section.
/// </summary>
public sealed record BasicLoadsState
{
    public ImmutableList<BasicLoadState> Items { get; init; } = [];

    public static BasicLoadsState Empty => new();

    public BasicLoadsState AddBasicLoad(BasicLoadState basicLoad) =>
        this with { Items = Items.Add(basicLoad) };

    public BasicLoadsState ClearBasicLoads() =>
        this with { Items = [] };

    public BasicLoadsState RemoveBasicLoad(Guid basicLoadId)
    {
        // Removes every load with this Id, so duplicates go too; an unknown Id leaves the items
        // unchanged.
        var remaining = Items.RemoveAll(bl => bl.Id == basicLoadId);
        return this with { Items = remaining };
    }

    public BasicLoadsState UpdateBasicLoad(BasicLoadState updatedBasicLoad)
    {
        // Only the first load with a matching Id is replaced; if none matches, the same state
        // instance is returned.
        var index = Items.FindIndex(bl => bl.Id == updatedBasicLoad.Id);
        if (index >= 0)
        {
            return this with { Items = Items.SetItem(index, updatedBasicLoad) };
        }

        return this;
    }

    public int ComputeHash()
    {
        var hash = new HashCode();
        foreach (var load in Items)
        {
            hash.Add(load.Id);
            hash.Add(load.Name);
            hash.Add(load.Action);
            hash.Add(load.N_kN);
            hash.Add(load.Mx_kNm);
            hash.Add(load.My_kNm);
            hash.Add(load.Vx_kN);
            hash.Add(load.Vy_kN);
            hash.Add(load.T_kNm);
            hash.Add(load.LoadingCondition.HasValue);
            hash.Add(load.LoadingCondition);
        }

        return hash.ToHashCode();
    }
}
