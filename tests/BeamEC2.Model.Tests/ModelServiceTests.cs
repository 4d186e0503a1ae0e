using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.Model.Tests;

public class ModelServiceTests
{
    // Support moment of 6.10b over B (see AnalysisTests): 1.2015·(−gL²/8) + 1.5·(−qL²/8) with
    // g = 7.875 kN/m, L = 6 m: q = 20 gives −177.58 kNm, q = 30 gives −42.58 − 202.50 = −245.08.
    [Fact]
    public void A_new_model_or_a_trigger_recalculates_the_results()
    {
        var app = new Program();
        double SupportMoment() => app.Model.Calculation!.BeamCalculation.UltimateModelResults
            .GetSectionalResult(XKey.Left(Length.FromMeters(6)), app.Model.BeamModel.LoadCombinations.Single(c => c.Name == "6.10b"))
            .Mmin.KilonewtonMeters;

        app.Model.BeamModel = Program.TwoSpanBeam();
        Assert.Equal(-177.58, SupportMoment(), 1);

        var heavier = Program.TwoSpanBeam(q: 30);
        app.Model.BeamModel = heavier;
        Assert.Same(heavier, app.Model.Calculation!.Beam);
        Assert.Equal(-245.08, SupportMoment(), 1);

        var before = app.Model.Calculation;
        app.Trigger.TriggerValidation();
        Assert.NotSame(before, app.Model.Calculation);
        Assert.Same(heavier, app.Model.Calculation!.Beam);
    }

    // A slab strip dries from two sides; changing its height keeps that setting, and only a change
    // away from a slab strip brings back all four sides.
    [Fact]
    public void A_slab_strip_keeps_its_drying_sides_when_its_height_changes()
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam();
        DryingExposed Drying() => app.Model.BeamModel.ConcreteMaterial.CreepShrinkageParameters.DryingExposed;

        app.Model.UpdateCrossSection(new SlabStripSection(Length.FromMillimeters(200)));
        Assert.Equal(DryingExposed.TwoSided, Drying());

        app.Model.UpdateCrossSection(((SlabStripSection)app.Model.BeamModel.CrossSection).UpdateWith(height: Length.FromMillimeters(250)));
        Assert.Equal(DryingExposed.TwoSided, Drying());

        app.Model.UpdateCrossSection(Program.Section);
        Assert.Equal(DryingExposed.FourSided, Drying());
    }
}
