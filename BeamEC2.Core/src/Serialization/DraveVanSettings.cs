/*
 * Holds the analysis options stored with a project: requested result checks, security and
 * reliability class, shear reinforcement switches, nested calculation settings and the baseline
 * edge. Json.NET builds it through the marked constructor, matching JSON keys to parameter names,
 * after the Migrate_N methods have brought older data up to Version 4. Migrate_2 writes flat flags
 * that Migrate_3 then folds into a CalculationSettings object, so those steps depend on running in
 * order.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Design;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Utilities.Extensions;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Serialization;

[DataContract]
[Migratable("1611142684")]
public class DraveVanSettings
{
    [DataMember]
    public int Version { get; } = 4;

    public static DraveVanSettings Default { get; } =
        new DraveVanSettings(true, false, false, false, false, false, false,
            securityClass: SecurityClass.Three, reliabilityClass: ReliabilityClass.Two,
            isDesignShearReinforcementEnabled: true, isMinimunShearReinforcementEnabled: true,
            calculationSettings: new CalculationSettings());

    /// <summary>
    /// Json.NET passes matching JSON values into these parameters. Because baselineEdge is
    /// optional, input without that key still binds, with TopFlat filled in.
    /// </summary>
    [Newtonsoft.Json.JsonConstructor]
    public DraveVanSettings(
        bool isSelfWeightLoadCaseActivated,
        bool is610Requested,
        bool is610abRequested,
        bool is611Requested,
        bool is614Requested,
        bool is615Requested,
        bool is616Requested,
        SecurityClass securityClass,
        ReliabilityClass reliabilityClass,
        bool isDesignShearReinforcementEnabled,
        bool isMinimunShearReinforcementEnabled,
        CalculationSettings calculationSettings,
        BaselineEdge baselineEdge = BaselineEdge.TopFlat)
    {
        IsSelfWeightLoadCaseActivated = isSelfWeightLoadCaseActivated;
        Is610Requested = is610Requested;
        Is610abRequested = is610abRequested;
        Is611Requested = is611Requested;
        Is614Requested = is614Requested;
        Is615Requested = is615Requested;
        Is616Requested = is616Requested;
        SecurityClass = securityClass;
        ReliabilityClass = reliabilityClass;
        IsDesignShearReinforcementEnabled = isDesignShearReinforcementEnabled;
        IsMinimunShearReinforcementEnabled = isMinimunShearReinforcementEnabled;
        CalculationSettings = calculationSettings;
        BaselineEdge = baselineEdge;
    }

    [DataMember]
    public bool IsSelfWeightLoadCaseActivated { get; }

    [DataMember]
    public bool Is610Requested { get; }

    [DataMember]
    public bool Is610abRequested { get; }

    [DataMember]
    public bool Is611Requested { get; }

    [DataMember]
    public bool Is614Requested { get; }

    [DataMember]
    public bool Is615Requested { get; }

    [DataMember]
    public bool Is616Requested { get; }

    [DataMember]
    public SecurityClass SecurityClass { get; }

    [DataMember]
    public ReliabilityClass ReliabilityClass { get; }

    [DataMember]
    public bool IsDesignShearReinforcementEnabled { get; }

    [DataMember]
    public bool IsMinimunShearReinforcementEnabled { get; }

    [DataMember]
    public CalculationSettings CalculationSettings { get; }

    [DataMember]
    public BaselineEdge BaselineEdge { get; }

    private static JObject Migrate_1(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // data.First is the first property. For a reference-only object that property is $ref,
        // which must stay untouched, so ReliabilityClass is only added to full objects that lack
        // it.
        if (!data.First.ToString().Contains("$ref"))
        {
            if (!data.ContainsKey("ReliabilityClass"))
            {
                data["ReliabilityClass"] = JToken.FromObject(ReliabilityClass.Two);
            }
        }

        return data;
    }

    private static JObject Migrate_2(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Both shear reinforcement switches are forced on, even if the data already held values.
        data["IsDesignShearReinforcementEnabled"] = JToken.FromObject(true);
        data["IsMinimunShearReinforcementEnabled"] = JToken.FromObject(true);
        // These four flags match no constructor parameter; they exist only as input for Migrate_3.
        data["IsShearReduction6218Requested"] = JToken.FromObject(false);
        data["IsShearReduction6226Enabled"] = JToken.FromObject(false);
        data["IsShearReduction6235Enabled"] = JToken.FromObject(false);
        data["IsConcreteStressLimitation313Enabled"] = JToken.FromObject(false);

        return data;
    }

    private static JObject Migrate_3(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Every value here is fixed except four flags, each carried over from the flat key of the
        // same name and set to false when that key is absent.
        var calculationSettings = new CalculationSettings(
            500.Megapascals(),
            true,
            RestraintType732.EndRestraint,
            0.5d,
            false,
            data.ContainsKey("IsShearReduction6226Enabled") && serializer.Deserialize<bool>(data["IsShearReduction6226Enabled"].CreateReader()),
            data.ContainsKey("IsShearReduction6218Requested") && serializer.Deserialize<bool>(data["IsShearReduction6218Requested"].CreateReader()),
            data.ContainsKey("IsShearReduction6235Enabled") && serializer.Deserialize<bool>(data["IsShearReduction6235Enabled"].CreateReader()),
            data.ContainsKey("IsConcreteStressLimitation313Enabled") && serializer.Deserialize<bool>(data["IsConcreteStressLimitation313Enabled"].CreateReader()),
            250,
            500,
            true,
            false,
            false,
            CompressiveZoneCondition._045,
            FireResistanceClass.R60,
            false
        );

        var json = JObject.FromObject(calculationSettings, serializer);
        // The serializer may stamp the object with an $id when references are preserved. Removing
        // it keeps the nested settings from claiming an id of its own.
        json.Remove("$id");
        // Add throws if the data already holds a CalculationSettings key.
        data.Add("CalculationSettings", json);

        return data;
    }

    private static JObject Migrate_4(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Any existing value is overwritten with the enum's numeric value 1, so every migrated
        // file gets the same baseline edge.
        data["BaselineEdge"] = 1;
        return data;
    }
}
