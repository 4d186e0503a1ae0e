/*
 * Describes one beam span as an immutable domain object: its length, the supports at each end, a
 * rigidity ratio for each end connection and an optional height override. Changes go through
 * UpdateWith, which builds a new Span with the same Id. Version and the private Migrate_n methods
 * let the Migratable attribute upgrade JSON written by older versions, one version at a time,
 * before it is deserialized.
 */
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime.Serialization;
using UnitsNet;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Domain.Geometry;

/// <summary>
/// Represents a span of a beam, defined by its length and supports.
/// </summary>
[DataContract]
[Migratable("939741676")]
public class Span: DomainObject
{


    /// <summary>
    /// This is also the JSON constructor. It has no id parameter, so every call, including
    /// deserialization, assigns a fresh Guid. Both end rigidity ratios default to 1.0.
    /// </summary>
    [JsonConstructor]
    public Span(
        Length length, 
        Support leftSupport,
        Support rightSupport,
        double leftEndConnectionRigidityRatio = 1.0,
        double rightEndConnectionRigidityRatio = 1.0,
        Length? heightOverride = null
    )
        :this(Guid.NewGuid(), length, leftSupport, rightSupport, leftEndConnectionRigidityRatio, rightEndConnectionRigidityRatio, heightOverride)
    { }

    private Span(Guid id, Length length, Support leftSupport, Support rightSupport,
        double leftEndConnectionRigidityRatio, double rightEndConnectionRigidityRatio, Length? heightOverride = null)
        : base(id)
    {
        Length = length;
        LeftSupport = leftSupport;
        RightSupport = rightSupport;
        LeftEndConnectionRigidityRatio = leftEndConnectionRigidityRatio;
        RightEndConnectionRigidityRatio = rightEndConnectionRigidityRatio;
        HeightOverride = heightOverride;
    }

    /// <summary>
    /// Any argument left at its default keeps the current value through GetValue. The Id is carried
    /// over unchanged, so the result stands for the same span.
    /// </summary>
    public Span UpdateWith(
        Optional<Length> length = default,
        Optional<Support> leftSupport = default,
        Optional<Support> rightSupport = default,
        Optional<double> leftEndConnectionRigidityRatio = default,
        Optional<double> rightEndConnectionRigidityRatio = default,
        Optional<Length?> heightOverride = default
    )
    {
        return new Span(
            Id,
            length.GetValue(Length),
            leftSupport.GetValue(LeftSupport),
            rightSupport.GetValue(RightSupport),
            leftEndConnectionRigidityRatio.GetValue(LeftEndConnectionRigidityRatio),
            rightEndConnectionRigidityRatio.GetValue(RightEndConnectionRigidityRatio),
            heightOverride.GetValue(HeightOverride)
        );
    }

    [DataMember] public int Version => 3;
    [DataMember] public Length Length { get; }
    [DataMember] public Support LeftSupport { get; }
    [DataMember] public Support RightSupport { get; }
    [DataMember] public double LeftEndConnectionRigidityRatio { get; }
    [DataMember] public double RightEndConnectionRigidityRatio { get; }
    [DataMember] public Length? HeightOverride { get; }

    /// <summary>
    /// The span ends are the support centre points X, not the support faces held in Support.X0 and
    /// Support.X1.
    /// </summary>
    public Length X0 => LeftSupport.X;
    public Length X1 => RightSupport.X;

    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        // Objects written as a JSON reference ($ref) are left unchanged. Only the first property
        // is checked to tell them apart from full objects.
        if (!data.First!.ToString().Contains("$ref"))
        {
            data.Remove("Id");
        }
        return data;
    }

    private static JObject Migrate_2(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            data.Remove("LeftEndConnectionRigidity");
            data.Remove("RightEndConnectionRigidity");

            // Old rigidity values are dropped rather than converted, so every migrated span gets a
            // ratio of 1.0 at each end.
            data.Add("LeftEndConnectionRigidityRatio", 1.0);
            data.Add("RightEndConnectionRigidityRatio", 1.0);
        }
        return data;
    }

    private static JObject Migrate_3(JObject data, JsonSerializer serializer)
    {
        if (!data.First!.ToString().Contains("$ref"))
        {
            // Spans written before version 3 get no height override.
            data["HeightOverride"] = null;
        }
        return data;
    }
}
