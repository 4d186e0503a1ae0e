/*
 * Models a load case as an immutable object: every edit returns a new instance built by UpdateWith
 * through the private JSON constructor, which recomputes all derived collections from Loads and
 * SelfWeightLoads. The two public constructors apply the rules that tie the calculation flags to
 * the case type and IsInstant to the duration, then pass the result to that private constructor.
 * The Migrate_N methods step older JSON forward one version at a time up to Version 7, and each
 * one leaves objects whose first property holds a "$ref" reference unchanged.
 */
using System.Runtime.Serialization;

using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.StructuralAnalysis;
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities.Extensions;
using BeamEC2.Utilities.Helpers;

using CommunityToolkit.Diagnostics;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using Serilog;

using Weingartner.Json.Migration;

using SA = BeamEC2.StructuralAnalysis;


namespace BeamEC2.Core.Domain.LoadCombination;


[DataContract]
[Migratable("-977893611")]
public class LoadCase : LoadCaseCombinationBase
{
    /// <summary>
    /// Creates a new identity with Guid.NewGuid, then applies the same type and duration rules as
    /// the constructor that takes an explicit id.
    /// </summary>
    public LoadCase(string name, LoadCaseDuration duration, LoadCaseType type, string strokeBrush,
                    IReadOnlyCollection<LoadBase>? loads = default, IReadOnlyCollection<UniformLoad>? selfWeightLoads = default,
                    bool calculateULS = true,
                    bool calculateSLSCrackWidth = false, bool calculateSLSDeflection = true,
                    double psi0 = 1, double psi1 = 1, double psi2 = 1)
        : this(Guid.NewGuid(), name, duration, type, strokeBrush,
               loads, selfWeightLoads,
               calculateULS, calculateSLSCrackWidth, calculateSLSDeflection, psi0, psi1, psi2)
    { }


    /// <summary>
    /// Besides the flag rules, IsInstant is derived as duration == Permanent. Example: type
    /// AccidentalLoad with calculateULS true gives CalculateULS false and CalculateACC true, and a
    /// Permanent duration gives IsInstant true.
    /// </summary>
    public LoadCase(
        Guid id, string name, LoadCaseDuration duration, LoadCaseType type, string strokeBrush,
        IReadOnlyCollection<LoadBase>? loads = default, IReadOnlyCollection<UniformLoad>? selfWeightLoads = default,
        bool calculateULS = true, bool calculateSLSCrackWidth = false, bool calculateSLSDeflection = true,
        double psi0 = 1, double psi1 = 1, double psi2 = 1)
        :
        this(id, name, calculateULS && type != LoadCaseType.AccidentalLoad, //ULS shouldn't be calculated for accidental loads, may be changed if regulations allow
             type == LoadCaseType.AccidentalLoad, //only the accidental flag if indeed accidental
             calculateSLSCrackWidth && type != LoadCaseType.AccidentalLoad, //SLS-Crack Width should not be calculated for accidental load cases, may be changed if regulations allow
             calculateSLSDeflection && type != LoadCaseType.AccidentalLoad, //SLS-Deflection should not be calculated for accidental load cases, may be changed if regulations allow
             loads, selfWeightLoads, duration, type, strokeBrush, duration == LoadCaseDuration.Permanent, psi0, psi1, psi2)
    { }


    /// <summary> Serializing Version Number </summary>
    [DataMember]
    public int Version { get; } = 7;



    /// <param name="id"> Load Case Id. </param>
    [JsonConstructor]
    private LoadCase(Guid id, string name, bool calculateULS, bool calculateACC,
                     bool calculateSLSCrackWidth, bool calculateSLSDeflection,
                     IReadOnlyCollection<LoadBase>? loads, IReadOnlyCollection<UniformLoad>? selfWeightLoads,
                     LoadCaseDuration duration, LoadCaseType type, string strokeBrush, bool isInstant,
                     double psi0 = 1, double psi1 = 1, double psi2 = 1)
        : base(id, name, calculateULS, calculateACC, calculateSLSCrackWidth, calculateSLSDeflection)
    {
        // Null collections become empty ones, so the derived views below never have to handle
        // null.
        Loads = loads ?? [];
        SelfWeightLoads = selfWeightLoads ?? [];

        Duration = duration;
        Type = type;
        StrokeBrush = strokeBrush;
        IsInstant = isInstant;
        Psi0 = psi0;
        Psi1 = psi1;
        Psi2 = psi2;

        // These views are computed once, here. Because every property is get-only, they stay
        // consistent with Loads for the lifetime of the instance.
        PointLoads = Loads.OfType<PointLoad>().ToList();
        PointMoments = Loads.OfType<PointMoment>().ToList();
        // Only UniformLoads merges in SelfWeightLoads; the point, moment and trapezoidal views
        // come from Loads alone.
        UniformLoads = Loads.OfType<UniformLoad>().Concat(SelfWeightLoads).ToList();
        TrapezoidalLoads = Loads.OfType<TrapezoidalLoad>().ToList();

        // Inactivated loads are dropped from both sources, so they reach neither ActiveLoads nor
        // LoadSets.
        ActiveLoads = (Loads.Concat(SelfWeightLoads)).Where(x => !x.IsInactivated).ToList().AsReadOnly();

        // A permanent case groups all its active loads into one set. Any other duration gives one
        // set per active load. Example: three active loads produce one set if the duration is
        // Permanent and three sets otherwise. Every set carries this case's Id.
        LoadSets = Duration == LoadCaseDuration.Permanent
            ? new List<LoadSet>() { new LoadSet(ActiveLoads, Id) }.AsReadOnly()
            : (ActiveLoads.Select(load => new LoadSet([load], Id))).ToList().AsReadOnly();
    }


    /// <summary>
    /// Each Optional argument that is not supplied falls back to the current value through
    /// GetValue. The flags are passed to the private constructor as given, so they are not
    /// re-derived from type or duration.
    /// </summary>
    public LoadCase UpdateWith(Optional<Guid> id = default, Optional<string> name = default,
                               Optional<bool> calculateULS = default, Optional<bool> calculateACC = default,
                               Optional<bool> calculateSLSCrackWidth = default, Optional<bool> calculateSLSDeflection = default,
                               Optional<IReadOnlyCollection<LoadBase>> loads = default,
                               Optional<IReadOnlyCollection<UniformLoad>> selfWeightLoads = default,
                               Optional<LoadCaseDuration> duration = default, Optional<LoadCaseType> type = default,
                               Optional<string> strokeBrush = default,
                               Optional<bool> isInstant = default,
                               Optional<double> psi0 = default, Optional<double> psi1 = default, Optional<double> psi2 = default)
        => new(id.GetValue(Id), name.GetValue(Name),
               calculateULS.GetValue(CalculateULS), calculateACC.GetValue(CalculateACC),
               calculateSLSCrackWidth.GetValue(CalculateSLSCrackWidth), calculateSLSDeflection.GetValue(CalculateSLSDeflection),
               loads.GetValue(Loads), selfWeightLoads.GetValue(SelfWeightLoads),
               duration.GetValue(Duration), type.GetValue(Type), strokeBrush.GetValue(StrokeBrush), isInstant.GetValue(IsInstant),
               psi0.GetValue(Psi0), psi1.GetValue(Psi1), psi2.GetValue(Psi2));



    /// <summary>
    /// Each load is copied through its own Duplicate, so the copy does not share load instances
    /// with the source. SelfWeightLoads are carried over unchanged.
    /// </summary>
    public LoadCase Duplicate(string name, string? brush)
        => UpdateWith(id: Guid.NewGuid(), name: name, loads: Loads.Select(x => x.Duplicate()).ToList(), strokeBrush: brush);



    /// <summary>
    /// Holds user-defined loads only. Self-weight loads are kept separately and merged only into
    /// UniformLoads, ActiveLoads and LoadSets.
    /// </summary>
    [DataMember]
    public IReadOnlyCollection<LoadBase> Loads { get; }


    [DataMember]
    [JsonConverter(typeof(StringEnumConverter))]
    public LoadCaseDuration Duration { get; }


    [DataMember]
    [JsonConverter(typeof(StringEnumConverter))]
    public LoadCaseType Type { get; }


    [DataMember]
    public double Psi0 { get; }


    [DataMember]
    public double Psi1 { get; }


    [DataMember]
    public double Psi2 { get; }


    [DataMember]
    public string StrokeBrush { get; }


    /// <summary>
    /// The public constructors set this to true only for a Permanent duration, and Migrate_7
    /// applies the same rule to older data.
    /// </summary>
    [DataMember]
    public bool IsInstant { get; }


    /// <summary>
    /// This and the views below carry no DataMember attribute. They are rebuilt from Loads and
    /// SelfWeightLoads every time an instance is constructed.
    /// </summary>
    public IReadOnlyCollection<LoadBase> ActiveLoads { get; }


    public IReadOnlyCollection<PointLoad> PointLoads { get; }


    public IReadOnlyCollection<PointMoment> PointMoments { get; }


    public IReadOnlyCollection<UniformLoad> UniformLoads { get; }


    public IReadOnlyCollection<UniformLoad> SelfWeightLoads { get; }


    public IReadOnlyCollection<TrapezoidalLoad> TrapezoidalLoads { get; }


    public IReadOnlyCollection<LoadSet> LoadSets { get; }


    public override string ToString() => "LoadCase [" + Name + "]";


    /// <summary>
    /// Returns a new case whose Loads come from ReplaceByGuid applied with newLoad; this instance
    /// is left unchanged.
    /// </summary>
    public LoadCase ReplaceLoad(LoadBase newLoad)
        => UpdateWith(loads: Loads.ReplaceByGuid(newLoad).ToList());



    /// <summary>
    /// Throws on a null load, appends the load to the end of Loads, and returns a new case.
    /// </summary>
    public virtual LoadCase AddLoad(LoadBase load)
    {
        Guard.IsNotNull(load);
        Log.Debug($"{this}: Adding Load {load} to Loads Collection.");

        return UpdateWith(loads: Loads.Append(load).ToList());
    }


    /// <summary>
    /// Throws on a null sequence, and keeps the order of the given loads after the existing ones.
    /// </summary>
    public virtual LoadCase AddLoad(IEnumerable<LoadBase> loads)
    {
        Guard.IsNotNull(loads);
        Log.Debug($"{this}: Adding Load {loads} to Loads Collection.");

        return UpdateWith(loads: Loads.Concat(loads).ToList());
    }



    /// <summary>
    /// Precondition: Loads must contain the load according to Contains, otherwise Guard throws. The
    /// removal itself goes through RemoveByGuid.
    /// </summary>
    public LoadCase RemoveLoad(LoadBase load)
    {
        Guard.IsNotNull(load);

        var containsLoad = Loads.Contains(load);
        Guard.IsTrue(containsLoad,
                     nameof(load), $"Loads does not contain load {load}");

        return UpdateWith(loads: Loads.RemoveByGuid(load).ToList());
    }


    /// <summary>
    /// Drops the stored Id property when it is present.
    /// </summary>
    private static JObject Migrate_1(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            if (data.ContainsKey(nameof(Id)))
            {
                data.Remove(nameof(Id));
            }
        }
        return data;
    }


    /// <summary>
    /// Drops the IsVisible property when it is present.
    /// </summary>
    private static JObject Migrate_2(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            if (data.ContainsKey("IsVisible"))
            {
                data.Remove("IsVisible");
            }
        }
        return data;
    }


    /// <summary>
    /// Drops the three psi-required flags; each one is removed only if present.
    /// </summary>
    private static JObject Migrate_3(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            if (data.ContainsKey("IsPsi0Required"))
            {
                data.Remove("IsPsi0Required");
            }
            if (data.ContainsKey("IsPsi1Required"))
            {
                data.Remove("IsPsi1Required");
            }
            if (data.ContainsKey("IsPsi2Required"))
            {
                data.Remove("IsPsi2Required");
            }
        }
        return data;
    }


    /// <summary>
    /// Data without a Type property is given LoadCaseType.Liveload_A.
    /// </summary>
    private static JObject Migrate_4(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            if (data.ContainsKey(nameof(Type)) is false)
            {
                data[nameof(Type)] = JToken.FromObject(LoadCaseType.Liveload_A);
            }
        }
        return data;
    }





    /// <summary>
    /// Passes the data through unchanged, which keeps the numbered chain continuous up to
    /// Migrate_7.
    /// </summary>
    private static JObject Migrate_5(JObject data, JsonSerializer serializer)
    {
        return data;
    }


    /// <summary>
    /// Drops the Time property when it is present.
    /// </summary>
    private static JObject Migrate_6(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            if (data.ContainsKey("Time"))
            {
                data.Remove("Time");
            }
        }
        return data;
    }


    /// <summary>
    /// Sets IsInstant from the stored Duration, using the same Permanent rule as the public
    /// constructors. The duration is read through the serializer, so its configured enum handling
    /// applies.
    /// </summary>
    private static JObject Migrate_7(JObject data, JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") is false) //only migrate new objects and not references
        {
            var duration = serializer.Deserialize<LoadCaseDuration>(data["Duration"].CreateReader());
            data["IsInstant"] = JToken.FromObject(duration == LoadCaseDuration.Permanent);
        }
        return data;
    }
}
