/*
 * Holds a beam's exposure-class inputs as an immutable serializable struct and turns them into
 * crack-control values by handing the life class, and the Korrosionskanslig value for crack width,
 * to a rule object picked per exposure class from a shared static table. Json.NET builds it
 * through the attributed constructor, which clamps MaxVctEkv and sets Version to 4. The Migrate_1
 * to Migrate_4 methods upgrade older saved JSON one step at a time before that constructor runs.
 * Each migration leaves an object unchanged when its first property text contains "$ref".
 */
namespace BeamEC2.Core.Material.Concrete.ExposureClass;

using UnitsNet;
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

[DataContract]
[Migratable("-1388520551")]
public readonly struct ExposureClassInputParameters
{
    /// <summary>
    /// One rule instance per exposure class, shared by every struct value; looking up a class not
    /// listed here throws KeyNotFoundException.
    /// </summary>
    private static readonly Dictionary<ConcreteExposureClass, IExposureClassRule>
        ExposureClassMapper =
            new()
            {
                { ConcreteExposureClass.X0, new ExposureClassX0() },
                { ConcreteExposureClass.XC1, new ExposureClassXC1() },
                { ConcreteExposureClass.XC2, new ExposureClassXC2() },
                { ConcreteExposureClass.XC3, new ExposureClassXC3() },
                { ConcreteExposureClass.XC4, new ExposureClassXC4() },
                { ConcreteExposureClass.XD1, new ExposureClassXD1() },
                { ConcreteExposureClass.XD2, new ExposureClassXD2() },
                { ConcreteExposureClass.XD3, new ExposureClassXD3() },
                { ConcreteExposureClass.XS1, new ExposureClassXS1() },
                { ConcreteExposureClass.XS2, new ExposureClassXS2() },
                { ConcreteExposureClass.XS3, new ExposureClassXS3() },
            };

    /// <summary>
    /// Default constructor for the ExposureClassInputParameters struct.
    /// </summary>
    public ExposureClassInputParameters()
        : this(
            false,
            PCKlinker.Atleast80,
            Korrosionskanslig.FogaKanslig,
            ConcreteLifeClass.L100,
            StructuralClass.S6,
            0.5
        )
    {
    }

    /// <summary>
    /// Used by Json.NET when loading. The version is always written as 4 so that saved data matches
    /// the latest migration step.
    /// </summary>
    [JsonConstructor]
    public ExposureClassInputParameters(bool useDifferentUpperAndLower, PCKlinker PCKlinker, Korrosionskanslig korrosionskanslig, ConcreteLifeClass lifeClass, StructuralClass structuralClass, double maxVctEkv)
    {
        Version = 4;
        // Keeps the ratio inside 0.01 to 0.99, so 1.2 becomes 0.99 and 0 becomes 0.01.
        maxVctEkv = Math.Clamp(maxVctEkv, 0.01, 0.99);
        this.UseDifferentUpperAndLower = useDifferentUpperAndLower;
        this.PCKlinker = PCKlinker;
        this.Korrosionskanslig = korrosionskanslig;
        LifeClass = lifeClass;
        StructuralClass = structuralClass;
        MaxVctEkv = maxVctEkv;
    }

    /// <summary>
    /// Returns the shared instance from the table, so callers get the same object for the same
    /// exposure class.
    /// </summary>
    public IExposureClassRule
        ExposureClassRule(ConcreteExposureClass exposureClass) => ExposureClassMapper[
            exposureClass];

    /// <summary>
    /// Applies the same 0.01 to 0.99 clamp as the constructor to the stored MaxVctEkv, so older
    /// data with an out-of-range ratio loads inside the range.
    /// </summary>
    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            var rawMaxVctEkv = serializer.Deserialize<double>(data["MaxVctEkv"].CreateReader());
            data["MaxVctEkv"] = Math.Clamp(rawMaxVctEkv, 0.01, 0.99);
        }

        return data;
    }

    /// <summary>
    /// Overwrites any stored Korrosionskanslig with Kanslig, so migrated data gets Kanslig while a
    /// newly constructed value gets FogaKanslig.
    /// </summary>
    private static JObject Migrate_2(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["Korrosionskanslig"] = JToken.FromObject(Korrosionskanslig.Kanslig, serializer);
        }

        return data;
    }

    /// <summary>
    /// Sets UseDifferentUpperAndLower to false and drops the two user-defined crack fields, which
    /// no property here reads any longer.
    /// </summary>
    private static JObject Migrate_3(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            data["UseDifferentUpperAndLower"] = JToken.FromObject(false);
            data.Remove("UserdefinedCrackSafetyFactor");
            data.Remove("UserdefinedMaximumCrackWidth");
        }

        return data;
    }

    /// <summary>
    /// Every constructor call sets this to 4, so a default(...) struct is the only way to read 0
    /// here.
    /// </summary>
    [DataMember] public int Version { get; }


    /// <summary>
    /// Uses S6, the same value the parameterless constructor passes.
    /// </summary>
    private static JObject Migrate_4(JObject data, JsonSerializer serializer)
    {
        if (!data.First.ToString().Contains("$ref"))
        {
            // Assign a default to StructuralClass
            data["StructuralClass"] = JToken.FromObject(StructuralClass.S6);
        }

        return data;
    }


    /// <summary>
    /// Look up the CrackSafetyFactor
    /// </summary>
    public double GetCrackSafetyFactor(ConcreteExposureClass exposureClass) => ExposureClassMapper[exposureClass]
        .GetCrackSafetyFactor(LifeClass);

    /// <summary>
    /// Look up the MaximumCrackWidth
    /// </summary>
    public Length? GetMaximumCrackWidth(ConcreteExposureClass exposureClass) => ExposureClassMapper[exposureClass]
        .GetMaximumCrackWidth(LifeClass, Korrosionskanslig);


    [DataMember] public bool UseDifferentUpperAndLower { get; init; }

    [DataMember] public PCKlinker PCKlinker { get; init; }

    [DataMember] public Korrosionskanslig Korrosionskanslig { get; init; }

    [DataMember] public ConcreteLifeClass LifeClass { get; init; }

    [DataMember] public StructuralClass StructuralClass { get; init; }


    /// <summary>
    /// The constructor clamps this to 0.01 to 0.99, but an init assignment in an object initializer
    /// sets it without that clamp.
    /// </summary>
    [DataMember] public double MaxVctEkv { get; init; }
}
