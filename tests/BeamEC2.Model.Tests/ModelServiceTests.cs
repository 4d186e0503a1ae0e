using BeamEC2.Core.Domain.Enums;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.LoadCombination;
using BeamEC2.Core.Domain.Loads;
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

    // A point load at the free end of a 6 m span with a 2 m cantilever belongs to the cantilever,
    // and stays at the end, 1 m further out, when the first span grows to 7 m.
    [Fact]
    public void A_point_load_at_the_beam_end_belongs_to_the_last_span()
    {
        var app = new Program();
        app.Spans.AddMultipleSpans([Length.FromMeters(6), Length.FromMeters(2)]);
        app.Spans.UpdateSupport(app.Model.BeamModel.Supports.Last(), supportType: SupportType.Free);
        var load = new PointLoad(Force.FromKilonewtons(10), Length.FromMeters(8), LoadCoordinates.LocalAbsolute);
        app.Loads.AddLoadCase(new LoadCase("Q", LoadCaseDuration.VariableFree, LoadCaseType.Liveload_B, "#0000FF", [load]));

        Assert.Same(app.Model.BeamModel.Spans.Last(), app.Spans.GetSpan(load));
        app.Spans.ChangeSpanLength(app.Model.BeamModel.Spans.First(), Length.FromMeters(7));
        var moved = app.Model.BeamModel.LoadCases.SelectMany(c => c.PointLoads).Single();
        Assert.Equal(9, moved.X_Global.Meters, 6);
        Assert.False(moved.IsInactivated);
    }

    // Releasing a hinge gives back the rigidity ratio the span had before it; a ratio the user
    // sets afterwards is kept when that support is moved.
    [Fact]
    public void A_rigidity_ratio_set_after_a_hinge_is_released_stays_when_the_support_moves()
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam();
        Support Middle() => app.Model.BeamModel.Supports.ElementAt(1);
        Span First() => app.Model.BeamModel.Spans.First();

        app.Spans.UpdateSupport(Middle(), supportType: SupportType.Hinge);
        app.Spans.UpdateSupport(Middle(), supportType: SupportType.Simple);
        Assert.Equal(1, First().RightEndConnectionRigidityRatio);
        app.Spans.UpdateSpan(First().UpdateWith(rightEndConnectionRigidityRatio: 0.5));
        app.Spans.UpdateSupport(Middle(), x: Length.FromMeters(5));
        Assert.Equal(0.5, First().RightEndConnectionRigidityRatio);
    }
}
