/*
 * Holds a whole continuous-beam project as one immutable object for JSON storage: material, one
 * cross-section, spans, load cases, manual combinations, reinforcement options, and analysis and
 * report settings. Newly built projects carry Version 3. The Migrate_N methods, found by the
 * Weingartner migration library, rewrite older JSON one step at a time before it is bound to the
 * constructor. New gives the starting project for a blank file.
 */
using System.Runtime.Serialization;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Report;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Utilities.Extensions;
using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Core.Serialization;

[DataContract]
[Migratable("1887026160")]
public class ContinuousBeamProject
{
    /// <summary>
    /// A single 6000 mm span with simple supports at 0 and 6000 mm, default concrete and
    /// rectangular section, and empty load, combination and reinforcement collections.
    /// </summary>
    public static ContinuousBeamProject New { get; } = new(
        material: ConcreteMaterial.Default,
        crossSection: RectangularSection.Default,
        spans: new[]
        {
            new Span(
                UnitsNetMixins.Millimeters(6000),
                new Support(UnitsNet.Length.Zero, SupportType.Simple, SupportLocation.Left),
                new Support(UnitsNetMixins.Millimeters(6000), SupportType.Simple, SupportLocation.Right))
        },
        loadCases: Array.Empty<LoadCase>(),
        manualLoadCombinations: Array.Empty<LoadComb>(),
        longitudinalReinforcementOptions: Array.Empty<LongitudinalReinforcementOption>(),
        shearReinforcementOptions: Array.Empty<ShearReinforcementOption>(),
        draveVanSettings: DraveVanSettings.Default,
        reportSettings: ReportMetadataSettings.Default
    );

    public ContinuousBeamProject(ConcreteMaterial material,
        IConcreteSection crossSection,
        IReadOnlyCollection<Span> spans,
        IReadOnlyCollection<LoadCase> loadCases,
        IReadOnlyCollection<LoadComb> manualLoadCombinations,
        IReadOnlyCollection<LongitudinalReinforcementOption> longitudinalReinforcementOptions,
        IReadOnlyCollection<ShearReinforcementOption> shearReinforcementOptions,
        DraveVanSettings draveVanSettings,
        ReportMetadataSettings reportSettings)
    {
        Material = material;
        CrossSection = crossSection;
        Spans = spans;
        LoadCases = loadCases;
        ManualLoadCombinations = manualLoadCombinations;
        LongitudinalReinforcementOptions = longitudinalReinforcementOptions;
        ShearReinforcementOptions = shearReinforcementOptions;
        DraveVanSettings = draveVanSettings;
        ReportSettings = reportSettings;
        // Version is fixed here rather than read from input, so a freshly built project is tagged
        // as already past every migration step.
        Version = 3;
    }

    [DataMember]
    public ConcreteMaterial Material { get; }

    [DataMember]
    public IConcreteSection CrossSection { get; }

    [DataMember]
    public IReadOnlyCollection<Span> Spans { get; }

    [DataMember]
    public IReadOnlyCollection<Support> Supports { get; }

    [DataMember]
    public IReadOnlyCollection<LoadCase> LoadCases { get; }

    [DataMember]
    public IReadOnlyCollection<LoadComb> ManualLoadCombinations { get; }

    [DataMember]
    public IReadOnlyCollection<LongitudinalReinforcementOption> LongitudinalReinforcementOptions { get; }

    [DataMember]
    public IReadOnlyCollection<ShearReinforcementOption> ShearReinforcementOptions { get; }

    [DataMember]
    public DraveVanSettings DraveVanSettings { get; }

    [DataMember]
    public ReportMetadataSettings ReportSettings { get; }

    private static JObject Migrate_1(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Older files held a CrossSections array, and only its first entry survives as the single
        // CrossSection. An empty array makes First null, which leaves a JSON null under
        // CrossSection.
        var crossSections = JArray.Parse(data["CrossSections"].ToString());
        data["CrossSection"] = crossSections.First;
        return data;
    }

    private static JObject Migrate_2(JObject data, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Only the first load case named "Self Weight" is dropped. This runs before the map below
        // is built, so pairs that pointed at it get no LoadCase link.
        data["LoadCases"].Where(x => x["Name"].ToString().Equals("Self Weight")).FirstOrDefault()?.Remove();
        var dict = new Dictionary<Guid, string>();
        // Maps each load case Guid to its Json.NET $id. Cases without an Id are skipped, and a
        // repeated Guid makes Add throw.
        foreach (var item in data["LoadCases"])
        {
            if (item["Id"] != null)
            {
                dict.Add(item["Id"].ToObject<Guid>(), item["$id"].ToObject<string>());
            }
        }

        if (data["ManualLoadCombinations"] != null)
        {
            foreach (var item in data["ManualLoadCombinations"])
            {
                foreach (var loadFactorPair in item["LoadFactorPairs"])
                {
                    Guid LoadCaseId = loadFactorPair["LoadCaseId"].ToObject<Guid>();
                    // Pairs whose LoadCaseId is not in the map keep only their Guid. Matching ones
                    // get a {"$ref": id} object, so reference resolution binds the pair to the
                    // same LoadCase instance read from LoadCases.
                    if (dict.TryGetValue(LoadCaseId, out string Id))
                    {
                        loadFactorPair["LoadCase"] = new JObject { ["$ref"] = Id };
                    }
                }
            }
        }

        return data;
    }

    [DataMember]
    public int Version { get; }

    /// <summary>
    /// No structural change is made at this step; it lets data saved at version 2 pass to version 3
    /// untouched.
    /// </summary>
    private static JObject Migrate_3(JObject data, Newtonsoft.Json.JsonSerializer serializer) => data;
}
