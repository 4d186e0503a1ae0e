/*
 * Base for named load case combinations, each with a Guid and four Calculate flags. Only Name can
 * change after construction, and it raises ReactiveUI change notifications, while the flags stay
 * fixed. Stored data is at migration version 1.
 */
using System.Runtime.Serialization;
using ReactiveUI;
using Weingartner.Json.Migration;
using Newtonsoft.Json.Linq;

namespace BeamEC2.Core.Domain;

[DataContract]
[Migratable("1766213692")]
public abstract class LoadCaseCombinationBase : ReactiveObject, ILoadCaseCombination   
{
    [DataMember] public int Version { get; } = 1;

    protected LoadCaseCombinationBase(Guid id, string name, bool calculateULS, bool calculateACC, bool calculateSLSCrackWidth, bool calculateSLSDeflection)
    {
        // An empty Guid is replaced by a fresh one rather than rejected.
        Id = id == Guid.Empty ? Guid.NewGuid() : id;
        Name = name;
        CalculateULS = calculateULS;
        CalculateACC = calculateACC;
        CalculateSLSCrackWidth = calculateSLSCrackWidth;
        CalculateSLSDeflection = calculateSLSDeflection;
    }

    private string _name;

    [DataMember]
    public Guid Id { get; }

    [DataMember]
    public string Name
    {
        get => _name;
        set => this.RaiseAndSetIfChanged(ref _name, value);
    }

    [DataMember]
    public bool CalculateULS { get; }

    [DataMember]
    public bool CalculateACC { get; }

    [DataMember]
    public bool CalculateSLSCrackWidth { get; }

    [DataMember]
    public bool CalculateSLSDeflection { get; }

    private static JObject Migrate_1(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (data.First.ToString().Contains("$ref") == false)
        {
            // Sets CalculateACC to false for any file stored before version 1, replacing whatever
            // value it held.
            data["CalculateACC"] = JToken.FromObject(false);
        }

        return data;
    }
}
