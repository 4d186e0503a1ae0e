using BeamEC2.Core.Design;
using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Model.Service;

namespace BeamEC2.Model.Tests;

public class AutoLoadCombineTests
{
    // Q is a snow load with sk ≥ 3 kN/m² (ψ0 = 0.8), security class 2 (γd = 0.91 where used).
    // Swedish EKS: 6.10a holds G only at 1.35·γd = 1.2285; 6.10b has G at 0.89·1.35·γd = 1.0934
    // and the leading Q at 1.5·γd = 1.365. General annex (no γd): 6.10a G 1.35 and Q 1.5·ψ0 =
    // 1.2; 6.10b G 0.85·1.35 = 1.1475 and Q 1.5. Both give an envelope; all are ULS combinations.
    [Theory]
    [InlineData(false, 1.2285, double.NaN, 1.0934, 1.365)]
    [InlineData(true, 1.35, 1.2, 1.1475, 1.5)]
    public void Str_combinations_follow_the_annex(bool general, double aG, double aQ, double bG, double bQ)
    {
        var app = new Program();
        var material = general ? ConcreteMaterial.Default.UpdateWith(nationalAnnex: GeneralNationalAnnex.Instance) : ConcreteMaterial.Default;
        app.Model.BeamModel = FluentBeamModel.CreateBeam().AddSpan(UnitsNet.Length.FromMeters(6))
            .WithTSection(Program.Section.WebWidth, Program.Section.Height, Program.Section.FlangeThickness, Program.Section.FlangeWidth)
            .WithCustomConcreteMaterial(material)
            .AddLoadCase(LoadCaseDuration.Permanent).AddUniformLoad(Program.Section.SelfWeight)
            .AddLoadCase(LoadCaseDuration.VariableFree).AddUniformLoad(UnitsNet.ForcePerLength.FromKilonewtonsPerMeter(20))
            .Create();
        var q = app.Model.BeamModel.LoadCases.Single(x => x.Duration == LoadCaseDuration.VariableFree);

        app.AutoCombine.SecurityClass = SecurityClass.Two;
        app.AutoCombine.Is610abRequested = true;
        app.Loads.RefreshLoadCase(AutoLoadCombineService.ChangeType(q, LoadCaseType.Snowload_over3));

        var model = app.Model.BeamModel;
        double Factor(string comb, LoadCaseDuration duration) =>
            model.LoadCombinations.Single(c => c.Name == comb).LoadFactorPairs
                .SingleOrDefault(p => p.LoadCase.Duration == duration)?.SuperiorFactor ?? double.NaN;
        Assert.Equal(0.8, model.LoadCases.Single(x => x.Id == q.Id).Psi0);
        Assert.Equal(aG, Factor("6.10a", LoadCaseDuration.Permanent), 4);
        Assert.Equal(aQ, Factor("6.10a", LoadCaseDuration.VariableFree), 4);
        Assert.Equal(bG, Factor("6.10b", LoadCaseDuration.Permanent), 4);
        Assert.Equal(bQ, Factor("6.10b", LoadCaseDuration.VariableFree), 4);
        Assert.Contains(model.UlsCombinations, c => c.Name == "6.10a");
        Assert.Contains(model.UlsCombinations, c => c.Name == "6.10b");
        Assert.Single(model.EnvelopeCombinations, e => e.CalculateULS);
    }
}
