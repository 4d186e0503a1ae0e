using BeamEC2.Core.Domain.Enums;
using UnitsNet;

namespace BeamEC2.Model.Tests;

public class DesignTests
{
    // C30/37, K500C (fyd = 434.8 MPa), φ16 bars at 30 + 8 + 8 = 46 mm from the edge: d = 554 mm.
    // Over B (flange in tension): M_Ed = 177.58 kNm needs ≈ 777 mm², but 9.2.1.1 asks
    // 0.26·fctm/fyk·bt·d = 0.26·2.9/500·1200·554 = 1002.5 mm² → 5φ16 (4φ16 = 804 is short).
    // In the span (flange in compression, b = 1200): M_Ed = 126.80 kNm, μ = 0.0172, As = 531 mm²
    // → 3φ16 = 603 mm². Shear at B: V_Ed = 147.98 kN, Asw/s = V/(0.9·d·fywd·cotθ)
    // = 147980/(498.6·434.8·2.5) = 0.273 mm²/mm; two-legged φ8 (100.5 mm²) → s ≤ 368, so 360 mm.
    [Fact]
    public void Longitudinal_and_shear_reinforcement_are_designed_for_the_beam()
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam();

        var result = app.Design.Design(app.Model.BeamModel, app.Model.Validation, app.Model.DesignSections!, 1.0,
            designULS: true, designSLS: false);

        Assert.True(result.LongitudinalReinforcementCalculation.IsSuccess);
        Assert.True(result.ShearReinforcementCalculation.IsSuccess);
        var model = app.Model.BeamModel;
        double Bars(IEnumerable<Core.Domain.Geometry.Reinforcement.LongitudinalReinforcementGroup> groups, double x) =>
            groups.Where(g => g.X0.Meters <= x && x <= g.X1.Meters).Sum(g => g.NumberOfBars);
        Assert.Equal(5, Bars(model.LongitudinalReinforcementOption!.UpperEdgeReinforcementGroups, 6.0));
        Assert.Equal(3, Bars(model.LongitudinalReinforcementOption.LowerEdgeReinforcementGroups, 2.5));
        Assert.All(model.LongitudinalReinforcementOption.ReinforcementGroups, g => Assert.Equal(554, 600 - g.DistanceToEdge.Millimeters, 1));
        var stirrups = model.ShearReinforcementOption!.GetReinforcementGroup(Utilities.XKey.Left(Length.FromMeters(6)));
        Assert.Equal(8, stirrups.Diameter.Millimeters, 1);
        Assert.Equal(360, stirrups.Spacing.Millimeters, 1);
    }

    // Simply supported 6 m, 300×600, permanent 1000 kN/m: 0.3 m from the support M_Ed = 1.35·1000
    // ·(3·0.3 − 0.3²/2) = 1154 kNm, past the most the section can ever carry (all of it in
    // compression about the bottom bars, fcd·b·h²/2 = 20·300·600²/2 = 1080 kNm). Bars are added
    // until the steel no longer yields, and the design then stops as over-reinforced instead of
    // adding bars until they no longer fit in the section.
    [Fact]
    public void A_moment_beyond_the_section_ends_the_design_as_over_reinforced()
    {
        var app = new Program();
        app.Model.BeamModel = FluentBeamModel.CreateBeam().AddSpan(Length.FromMeters(6))
            .WithRectangularSection(Length.FromMillimeters(300), Length.FromMillimeters(600)).WithDefaultConcreteMaterial()
            .AddLoadCase(LoadCaseDuration.Permanent).AddUniformLoad(ForcePerLength.FromKilonewtonsPerMeter(1000))
            .Add610abCombination().WithDefaultCalculationSettings().Create();

        var result = app.Design.Design(app.Model.BeamModel, app.Model.Validation, app.Model.DesignSections!, 1.0,
            designULS: true, designSLS: false);

        Assert.False(result.LongitudinalReinforcementCalculation.IsSuccess);
        Assert.Contains("overreinforced", string.Join(" ", result.LongitudinalReinforcementCalculation.Errors.Select(e => e.Message)));
    }

    // Two 6 m spans, 300×600, permanent 55 kN/m, designed for ULS and SLS together. At the inner
    // support the top bars (φ16 at 37 mm centres, side cover 30) fit between the φ8 stirrups
    // (300 − 2·30 − 2·8 − 16)/37 + 1 = 6 to a layer; without the stirrups it would be 7.
    [Fact]
    public void A_combined_design_keeps_the_top_layer_between_the_stirrups()
    {
        var app = new Program();
        app.Model.BeamModel = FluentBeamModel.CreateBeam().AddSpan(Length.FromMeters(6)).AddSpan(Length.FromMeters(6))
            .WithRectangularSection(Length.FromMillimeters(300), Length.FromMillimeters(600)).WithDefaultConcreteMaterial()
            .AddLoadCase(LoadCaseDuration.Permanent).AddUniformLoad(ForcePerLength.FromKilonewtonsPerMeter(55))
            .Add610abCombination().WithDefaultCalculationSettings().Create();

        var result = app.Design.Design(app.Model.BeamModel, app.Model.Validation, app.Model.DesignSections!, 1.0,
            designULS: true, designSLS: true);

        Assert.True(result.LongitudinalReinforcementCalculation.IsSuccess);
        var top = app.Model.BeamModel.LongitudinalReinforcementOption!.UpperEdgeReinforcementGroups;
        Assert.Equal(6, top.Where(g => g.DistanceToEdge.Millimeters < 50).Sum(g => g.NumberOfBars));
    }
}
