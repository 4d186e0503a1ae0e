/*
 * Base for reinforcement groups that cover a stretch from X0 to X1 along the beam with bars of one
 * diameter and one steel quality. The constructor rejects a non-positive diameter, then works out
 * Length and the single-bar cross-section area once, so subclasses read them as fixed values.
 * Migrate_1 fills in a quality when older JSON lacks one.
 */
using System;
using System.Runtime.Serialization;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

[DataContract]
[Migratable("-1428056119")]
public abstract class ReinforcementGroupBase : DomainObject
{
    [DataMember]
    public int Version { get; } = 1;

    protected ReinforcementGroupBase(Guid id,
        Length diameter,
        Length x0,
        Length x1,
        IReinforcementQuality reinforcementQuality) : base(id)
    {
        if (diameter <= Length.Zero)
        {
            throw new ArgumentException("The Reinforcement diameter must be a positive number");
        }

        Diameter = diameter;
        X0 = x0;
        X1 = x1;
        ReinforcementQuality = reinforcementQuality;
        Length = x1 - x0;
        // Circular bar area is π·d²/4, so a 10 mm bar gives about 78.5 mm².
        BarArea = Math.PI * diameter * diameter / 4;
    }

    [DataMember]
    public Length X0 { get; }

    [DataMember]
    public Length X1 { get; }
    
    [DataMember]
    public Length Diameter { get; }

    [DataMember]
    public IReinforcementQuality ReinforcementQuality { get; }

    public Length Length { get; }
    public Area BarArea { get; }

    static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        // Objects serialized as a $ref pointer are skipped, and a stored quality is kept. Only
        // when neither applies is the K500CT instance written in.
        if (!data.First.ToString().Contains("$ref") && !data.ContainsKey("ReinforcementQuality"))
        {
            data["ReinforcementQuality"] = JObject.FromObject(ReinforcementK500CT.Instance, serializer);
        }

        return data;
    }
}
