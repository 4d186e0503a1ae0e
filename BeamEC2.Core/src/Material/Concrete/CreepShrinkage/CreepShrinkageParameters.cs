/*
 * Immutable record of the inputs for creep and shrinkage: cement class, the ages t and t0,
 * relative humidity, a switch between automatic calculation and the user-given values, and which
 * faces dry. The properties are redeclared with [DataMember] and initialized from the positional
 * parameters so that the data contract covers them. The migration attribute, together with Version
 * and Migrate_1, upgrades older JSON that lacks DryingExposed.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Material.Concrete.CreepShrinkage;

[DataContract]
[Migratable("-1370318052")]
public record CreepShrinkageParameters(
        CementClass CementClass,
        TimeSpan t,
        TimeSpan t0,
        double RH,
        bool CalculateCreepShrinkageAuto,
        double UserdefinedCreep,
        double UserdefinedShrinkage,
        DryingExposed DryingExposed)
{
    /// <summary>
    /// Defaults: t = 365 × 50 = 18250 days, t0 = 28 days, RH 0.80 as a fraction, automatic
    /// calculation off, and both user-defined values zero.
    /// </summary>
    public CreepShrinkageParameters() : this(
        CementClass.Normal,
        TimeSpan.FromDays(365 * 50),
        TimeSpan.FromDays(28),
        0.80,
        false,
        0.0,
        0.0,
        DryingExposed.FourSided){}
    
    [DataMember] public CementClass CementClass { get; init; } = CementClass;

    [DataMember] public TimeSpan t { get; init; } = t;

    [DataMember] public TimeSpan t0 { get; init; } = t0;

    [DataMember] public double RH { get; init; } = RH;

    [DataMember] public bool CalculateCreepShrinkageAuto { get; init; } = CalculateCreepShrinkageAuto;

    [DataMember] public double UserdefinedCreep { get; init; } = UserdefinedCreep;

    [DataMember] public double UserdefinedShrinkage { get; init; } = UserdefinedShrinkage;
    
    [DataMember] public DryingExposed DryingExposed { get; init; } = DryingExposed;

    [DataMember] public static int Version { get; } = 1;

    static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        // Only plain objects get the field; a Json.NET reference object, whose first property
        // contains "$ref", is left as is. An empty object makes First null and throws.
        if (!data.First!.ToString().Contains("$ref"))
        {
            data["DryingExposed"] = JToken.FromObject(DryingExposed.FourSided);
        }

        return data;
    }
}
