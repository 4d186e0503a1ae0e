using UnitsNet;

namespace BeamEC2.Model.Tests;

public class CO2Tests
{
    // Concrete: 0.315 m² · 12 m = 3.78 m³ at 280 kg CO2e/m³ = 1058.4 kg. Steel: one 20 mm bar
    // (314.16 mm²) run 50 φ past both beam ends, 12 + 2 = 14 m, weighs 314.16e-6·14·7850 = 34.53 kg,
    // at 0.596 kg CO2e/kg = 20.58 kg; embodied carbon 1078.98 kg.
    [Fact]
    public void Embodied_carbon_adds_concrete_and_reinforcement()
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam(bottom: Area.FromSquareMillimeters(Math.PI * 20 * 20 / 4));

        Assert.Equal(3.78, app.CO2.TotalConcreteVolume.CubicMeters, 3);
        Assert.Equal(1058.4, app.CO2.TotalConcreteCO2.Kilograms, 1);
        Assert.Equal(34.53, app.CO2.TotalReinforcementWeight.Kilograms, 2);
        Assert.Equal(1078.98, app.CO2.EmbodiedCarbon.Kilograms, 1);

        // Span 2 at its own height of 800 mm, as the Spans page sets it: 1.2·0.15 + 0.3·0.65 = 0.375 m²
        // over its 6 m, 1.89 + 2.25 = 4.14 m³.
        app.Spans.UpdateSpan(app.Model.BeamModel.Spans.Last().UpdateWith(heightOverride: (Length?)Length.FromMillimeters(800)));
        Assert.Equal(4.14, app.CO2.TotalConcreteVolume.CubicMeters, 3);
    }
}
