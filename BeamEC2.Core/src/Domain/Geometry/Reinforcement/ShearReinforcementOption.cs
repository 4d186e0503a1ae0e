/*
 * Holds one shear reinforcement option: an immutable, X0-sorted set of stirrup groups plus a
 * stored steel weight. Editing methods return new options through UpdateWith, and the constructor
 * re-sorts the groups each time. BareStretches sweeps the sorted groups to find uncovered parts of
 * the beam, and NextGroupBounds uses that result to propose where a new group should go. Other
 * lookups find groups by overlap or by position.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[DataContract]
[Migratable("-1356881124")]
public class ShearReinforcementOption : ReinforcementOptionBase
{
    [JsonConstructor]
    ShearReinforcementOption(IEnumerable<ShearReinforcementGroup> reinforcementGroups, string name, bool isLocked,
        Mass steelWeight) : this(Guid.NewGuid(), reinforcementGroups, name, isLocked, steelWeight)
    {
    }

    public ShearReinforcementOption(Guid id, IEnumerable<ShearReinforcementGroup> reinforcementGroups, string name,
        bool isLocked, Mass steelWeight) : base(id, name, isLocked)
    {
        // Groups are kept sorted by X0, which BareStretches and NextGroupBounds rely on; groups
        // sharing an X0 are ordered by Id, so all of them are kept.
        ReinforcementGroups = reinforcementGroups.ToImmutableSortedSet(
            Comparer<ShearReinforcementGroup>.Create((g1, g2) =>
            {
                var byX0 = g1.X0.CompareTo(g2.X0);
                return byX0 != 0 ? byX0 : g1.Id.CompareTo(g2.Id);
            })
        );

        TotalNumberOfBars = ReinforcementGroups.Sum(rg => rg.NumberOfBars);
        SteelWeight = steelWeight;
    }

    public ShearReinforcementOption UpdateWith(
        Optional<Guid> id = default,
        Optional<IEnumerable<ShearReinforcementGroup>> reinforcementGroups = default,
        Optional<string> name = default,
        Optional<bool> isLocked = default,
        Optional<Mass> steelWeight = default
    ) => new ShearReinforcementOption(
        id.GetValue(Id),
        reinforcementGroups.GetValue(ReinforcementGroups),
        name.GetValue(Name),
        isLocked.GetValue(IsLocked),
        steelWeight.GetValue(SteelWeight)
    );

    [DataMember]
    public ImmutableSortedSet<ShearReinforcementGroup> ReinforcementGroups { get; }

    public int TotalNumberOfBars { get; }

    [DataMember]
    public Mass SteelWeight { get; }

    /// <summary>
    /// Groups that start at or past the beam end are dropped, and any group running over has its X1
    /// cut back to the end. On a 5 m beam a 4–6 m group becomes 4–5 m, and UpdateWith recomputes
    /// its bar count.
    /// </summary>
    public IReadOnlyList<ShearReinforcementGroup> ClampTo(Length beamLength) =>
        ReinforcementGroups.Where(group => group.X0 < beamLength)
            .Select(group => group.X1 <= beamLength
                ? group
                : group.UpdateWith(x1: beamLength)).ToList();


    public ShearReinforcementGroup FindOverlappingGroup(Guid groupId, Length x0, Length x1)
    {
        // Ranges are treated as half-open, so groups that only touch at their ends do not overlap.
        // The group with groupId is skipped so a group being edited is not reported against
        // itself.
        return ReinforcementGroups.FirstOrDefault(group => group.Id != groupId && x0 < group.X1 && group.X0 < x1);
    }

    public IReadOnlyList<(Length x0, Length x1)> BareStretches(Length beamLength)
    {
        List<(Length x0, Length x1)> result = new List<(Length x0, Length x1)>();

        // current holds the furthest X1 reached so far. It only grows, so nested or overlapping
        // groups never open a false gap. Groups at 0–1 m and 2–3 m on a 5 m beam give 1–2 m and
        // 3–5 m.
        var current = Length.Zero;

        foreach (var group in ReinforcementGroups)
        {
            if (group.X0 > current)
            {
                result.Add((current, group.X0));
            }

            if (group.X1 > current)
            {
                current = group.X1;
            }
        }

        if (current < beamLength)
        {
            result.Add((current, beamLength));
        }

        return result;
    }

    public (Length x0, Length x1) NextGroupBounds(Length beamLength)
    {
        var stretches = BareStretches(beamLength);

        if (stretches.Count > 0)
        {
            return stretches.MaxBy(stretch => stretch.x1 - stretch.x0);
        }

        // With no groups, the stretch list is empty only when beamLength is not positive.
        if (ReinforcementGroups.IsEmpty)
        {
            return (Length.Zero, beamLength);
        }

        // When the beam is fully covered, the proposal is the second half of the group with the
        // largest X0, so a 4–6 m last group yields 5–6 m.
        var lastGroup = ReinforcementGroups[^1];

        return (lastGroup.X0 + 0.5 * lastGroup.Length, lastGroup.X1);
    }

    public ShearReinforcementOption ReplaceReinforcementGroup(ShearReinforcementGroup newGroup)
    {
        // Groups are matched by Id. If no group has that Id, the option comes back with the same
        // groups, and the constructor re-sorts a replaced group by its new X0.
        var updatedGroups = ReinforcementGroups.Select(group => group.Id == newGroup.Id ? newGroup : group);

        return UpdateWith(reinforcementGroups: new Optional<IEnumerable<ShearReinforcementGroup>>(updatedGroups));
    }

    public ShearReinforcementGroup GetReinforcementGroup(XKey xKey)
    {
        var grps = ReinforcementGroups.Where(grp => xKey.IsWithin(grp.X0, grp.X1)).ToList();

        if (grps?.Count > 1)

            Log.Error("Possible Shear ReinforcementGroups > 1");

        // If several groups contain the key, an error is logged and the group with the least shear
        // area per length is returned.
        return grps?.MinBy(x => x.ShearAreaPerLength);
    }
    
    static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            // A zero steel weight is written into every object that is not a $ref pointer.
            data["SteelWeight"] = JObject.FromObject(Mass.Zero, serializer);
        }

        return data;
    }
}
