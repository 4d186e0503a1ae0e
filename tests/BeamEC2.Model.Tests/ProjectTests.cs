using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Model.Serialization;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Helpers;
using Newtonsoft.Json.Linq;
using UnitsNet;

namespace BeamEC2.Model.Tests;

public class ProjectTests : IDisposable
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"beam-{Guid.NewGuid():N}.json");

    public void Dispose() => File.Delete(_file);

    /// <summary>
    /// The two-span beam as a user builds it: spans, section (self-weight follows), a variable load
    /// per span and the 6.10a/b combinations.
    /// </summary>
    private static Program Build()
    {
        var app = new Program();
        app.Spans.AddMultipleSpans([Length.FromMeters(6), Length.FromMeters(6)]);
        app.Model.UpdateCrossSection(Program.Section);
        var q = ForcePerLength.FromKilonewtonsPerMeter(20);
        app.Loads.AddLoadCase(new LoadCase("Q", LoadCaseDuration.VariableFree, LoadCaseType.Liveload_B, "#0000FF",
            [new UniformLoad(q, Length.Zero, Length.FromMeters(6)), new UniformLoad(q, Length.FromMeters(6), Length.FromMeters(12))],
            psi0: 0.7, psi1: 0.5, psi2: 0.3));
        app.AutoCombine.Is610abRequested = true;
        return app;
    }

    /// <summary>
    /// What ProjectManager.LoadProject does, less the Windows shell's recent-documents list; the
    /// open model may first be put on another annex.
    /// </summary>
    private static Program Open(string file, INationalAnnex? currentAnnex = null)
    {
        var app = new Program();
        if (currentAnnex is not null)
            app.Model.RefreshModel(concrete: app.Model.BeamModel.ConcreteMaterial.UpdateWith(nationalAnnex: new Optional<INationalAnnex>(currentAnnex)));
        var project = new DeserializationService().Deserialize(file);
        app.Adapter.FromDto(project);
        app.Bus.Publish(project);
        return app;
    }

    // Security class 2 (γd = 0.91): 6.10b M_B = 0.91·(1.2015·(−35.44) + 1.5·(−90)) = −161.60 kNm
    // with the program's own self-weight 25·0.315 = 7.875 kN/m (see AnalysisTests).
    [Fact]
    public void A_saved_project_opens_as_the_same_model()
    {
        var saved = Build();
        saved.Projects.SaveProject(_file);
        var text = File.ReadAllText(_file);

        var opened = Open(_file);
        opened.Projects.SaveProject(_file);

        Assert.Equal(text, File.ReadAllText(_file));
        var model = opened.Model.BeamModel;
        Assert.Equal(-161.60, opened.Model.Calculation!.BeamCalculation.UltimateModelResults
            .GetSectionalResult(XKey.Left(Length.FromMeters(6)), model.LoadCombinations.Single(c => c.Name == "6.10b"))
            .Mmin.KilonewtonMeters, 1);
    }

    // The project's own annex (Swedish, γd = 0.91 for security class 2) sets its factors even when
    // the open model is on the general annex (no γd): 6.10b G = 0.89·1.35·0.91 = 1.0934.
    [Fact]
    public void A_project_opens_with_the_partial_factors_of_its_own_annex()
    {
        Build().Projects.SaveProject(_file);

        var model = Open(_file, GeneralNationalAnnex.Instance).Model.BeamModel;

        Assert.Equal(1.0934, model.LoadCombinations.Single(c => c.Name == "6.10b").LoadFactorPairs
            .Single(p => p.LoadCase.Duration == LoadCaseDuration.Permanent).SuperiorFactor, 4);
    }

    // A file written before calculation settings version 3 kept the pure-tension flag under its old
    // name; Migrate_3 carries it over and Migrate_4 adds the 7.3.2 restraint defaults.
    [Fact]
    public void An_older_file_version_is_migrated_on_load()
    {
        Build().Projects.SaveProject(_file);
        var json = JObject.Parse(File.ReadAllText(_file));
        var settings = (JObject)json["DraveVanSettings"]!["CalculationSettings"]!;
        settings["Version"] = 2;
        settings.Remove("Is732PureTension");
        settings.Remove("RestraintFactor732");
        settings["IsShrinkageCrackingEnabled"] = true;
        File.WriteAllText(_file, json.ToString());

        var loaded = Open(_file).Model.BeamModel.CalculationSettings;

        Assert.True(loaded.Is732PureTension);
        Assert.Equal(0.5, loaded.RestraintFactor732);
    }
}
