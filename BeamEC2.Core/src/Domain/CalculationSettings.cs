/*
 * Holds the options for a beam calculation as an immutable record, serialized through its
 * DataMember properties and brought up to date on load by the Migrate_N steps, which the migration
 * library runs in order for stored versions below Version. Each step edits the raw JSON object
 * before it is bound to the constructor, adding or copying keys that older files lack.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Eurocode.NationalAnnex;
using UnitsNet;
using Weingartner.Json.Migration;
using static BeamEC2.Utilities.Extensions.UnitsNetMixins;

namespace BeamEC2.Core.Domain;

/// <summary>
/// ReinforcementStress732 is the only parameter without a default. ConsiderAllSectionsCracked has
/// no DataMember attribute, so data-contract serialization leaves it out of stored files.
/// </summary>
[DataContract]
[Migratable("847609769")]
public record CalculationSettings(
    [property: DataMember] Pressure ReinforcementStress732,
    [property: DataMember] bool Is732PureTension = false,
    [property: DataMember] RestraintType732 RestraintType732 = RestraintType732.EndRestraint,
    [property: DataMember] double RestraintFactor732 = 0.5,
    [property: DataMember] bool CalculateCrackWidth732 = false,
    [property: DataMember] bool IsShearReduction6226Enabled = false,
    [property: DataMember] bool IsShearReduction6218Requested = false,
    [property: DataMember] bool IsShearReduction6235Enabled = false,
    [property: DataMember] bool IsConcreteStressLimitation313Enabled = false,
    [property: DataMember] int DeflectionLimit = 250,
    [property: DataMember] int DeflectionLimitMinusDeadload = 500,
    [property: DataMember] bool IsTensionStiffeningEnabled = true,
    [property: DataMember] bool ConsiderShrinkageInStressCalculations = false,
    [property: DataMember] bool DesignWithBBars = false,
    [property: DataMember] CompressiveZoneCondition CompressiveZoneCondition = CompressiveZoneCondition._045,
    [property: DataMember] FireResistanceClass FireResistanceClass922 = FireResistanceClass.R60,
    bool ConsiderAllSectionsCracked = false
)
{
    /// <summary>
    /// Uses 500 MPa as the reinforcement stress and the parameter defaults for everything else.
    /// </summary>
    public CalculationSettings() : this(500.Megapascals())
    {
    }

    /// <summary>
    /// Copies the value stored under the misspelled key to the correctly spelled one, and the old
    /// key stays in the object. An object whose first property contains $ref is a reference to data
    /// serialized elsewhere, so it is returned unchanged here and in every later step.
    /// </summary>
    private static Newtonsoft.Json.Linq.JObject Migrate_1(Newtonsoft.Json.Linq.JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") == false)
        {
            if (data.ContainsKey("IsMinimunLongitudinalReinforcement732Enabled"))
                data["IsMinimumLongitudinalReinforcement732Enabled"] = data["IsMinimunLongitudinalReinforcement732Enabled"];
        }

        return data;
    }

    private static Newtonsoft.Json.Linq.JObject Migrate_2(Newtonsoft.Json.Linq.JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") == false)
        {
            // 500 is the same value the DeflectionLimitMinusDeadload parameter defaults to.
            if (data.ContainsKey("DeflectionLimitMinusDeadload") == false)
                data["DeflectionLimitMinusDeadload"] = Newtonsoft.Json.Linq.JToken.FromObject(500);
        }

        return data;
    }

    private static Newtonsoft.Json.Linq.JObject Migrate_3(Newtonsoft.Json.Linq.JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") == false)
        {
            // Older files stored this flag under IsShrinkageCrackingEnabled; if that key is absent
            // the new value is false.
            if (data.ContainsKey("Is732PureTension") == false)
                data["Is732PureTension"] = data["IsShrinkageCrackingEnabled"] ?? Newtonsoft.Json.Linq.JToken.FromObject(false);
        }

        return data;
    }

    /// <summary>
    /// Matches the highest Migrate_N number, 4, so a file stored at version 2 runs Migrate_3 and
    /// then Migrate_4.
    /// </summary>
    [DataMember] public int Version => 4;

    private static Newtonsoft.Json.Linq.JObject Migrate_4(Newtonsoft.Json.Linq.JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") == false)
        {
            // The enum is written as its numeric value 0. RestraintFactor732 and
            // CalculateCrackWidth732 get the same 0.5 and false that their parameters default to.
            if (data.ContainsKey("RestraintType732") == false)
                data["RestraintType732"] = Newtonsoft.Json.Linq.JToken.FromObject(0);

            if (data.ContainsKey("RestraintFactor732") == false)
                data["RestraintFactor732"] = Newtonsoft.Json.Linq.JToken.FromObject(0.5);

            if (data.ContainsKey("CalculateCrackWidth732") == false)
                data["CalculateCrackWidth732"] = Newtonsoft.Json.Linq.JToken.FromObject(false);
        }

        return data;
    }
}
