using BeamEC2.Core.Calculators;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Loads;
using BeamEC2.Core.Eurocode;
using BeamEC2.Core.Eurocode.NationalAnnex;
using BeamEC2.Core.Material.Concrete;
using BeamEC2.Core.Reporting;
using UnitsNet;

namespace BeamEC2.Core.Tests;

public class CalculatorTests
{
    // C30/37, K500C-T, φ16, General NA (8.4): fctd = 1.0·2.0/1.5, fbd = 2.25·η1·fctd = 3.0 MPa (good
    // bond) or 2.1 MPa (η1 = 0.7, z ≤ h − 250); lb,rqd = φ/4·(500/1.15)/fbd = 579.7 / 828.2 mm.
    // Straight bar: α2 = 1 − 0.15·(cd − φ)/φ within [0.7; 1]; cd = min(a/2; c1 = 30; c).
    // Bottom bar, c = 16: cd = 12 < φ, α2 = 1 → 579.7 mm. Top bar, c = 40, a = 100: cd = 30,
    // α2 = 0.86875 → 719.5 mm.
    [Theory]
    [InlineData(562, 16, 40, 579.71)]
    [InlineData(48, 40, 116, 719.46)]
    public void Anchorage_length_follows_bond_and_cover(double z, double cover, double barCentreSpacing, double lbd)
    {
        var concrete = ConcreteMaterial.Default.UpdateWith(nationalAnnex: GeneralNationalAnnex.Instance);
        var layout = new ReinforcementLayoutParameters(Length.FromMillimeters(16), Length.Zero,
            Calculation<Length>.Success(Length.FromMillimeters(cover)), Length.FromMillimeters(barCentreSpacing), Length.FromMillimeters(40));

        var result = AnchorageLengthCalculator.GetAnchorageLength(layout, concrete, Length.FromMillimeters(600), Length.FromMillimeters(z), true);

        Assert.Equal(lbd, result.Result.Millimeters, 1);
    }

    // Two continuous 6 m spans on simple end supports (5.3.2.1): l0 = 0.85·6000 = 5100 in the spans,
    // 0.15·(6000 + 6000) = 1800 over the inner support, which governs. bw = 300, b = 1000: bi = 350,
    // beff,i = min(0.2·350 + 0.1·1800; 0.2·1800; 350) = 250, beff = 300 + 2·250 = 800 mm.
    [Fact]
    public void Effective_flange_width_uses_the_governing_region()
    {
        var s0 = new Support(Length.Zero, SupportType.Simple, SupportLocation.Left);
        var s1 = new Support(Length.FromMillimeters(6000), SupportType.Simple, SupportLocation.Middle);
        var s2 = new Support(Length.FromMillimeters(12000), SupportType.Simple, SupportLocation.Right);
        Span[] spans = [new(Length.FromMillimeters(6000), s0, s1), new(Length.FromMillimeters(6000), s1, s2)];

        var region = EffectiveFlange.Governing(spans)!;

        Assert.Equal(1800, region.L0.Millimeters, 6);
        Assert.Equal(800, EffectiveFlange.Width(TSection.Default, region).Result.Millimeters, 6);
    }

    // T-section 1000/200 flange on a 300×600 web, flange in compression, d = 550, C30/37, fyd = 434.78.
    // As = 1257: x = As·fyd/(0.81·20·1000) = 33.7 ≤ tf, MRd = As·fyd·(d − 0.416·x) = 292.9 kNm.
    // As = 10000: λx = (As·fyd − 20·700·200)/(20·300) = 258.0, MRd = 20·300·λx·(d − λx/2)
    // + 20·700·200·(d − 100) = 651.7 + 1260.0 = 1911.7 kNm.
    [Theory]
    [InlineData(1257, 292.9)]
    [InlineData(10000, 1911.7)]
    public void T_section_with_flange_in_compression_gives_the_bending_resistance(double As, double mRd)
    {
        var reinforcement = CrossSectionReinforcement.FromAsd(Area.FromSquareMillimeters(As), Length.FromMillimeters(550), Length.FromMillimeters(600));

        var (MRd, _) = TSection.Default.LowerEdgeTensionCalculations.Get_MRd(reinforcement,
            Pressure.FromMegapascals(500 / 1.15), Pressure.FromMegapascals(20), Pressure.FromMegapascals(30));

        Assert.Equal(mRd, MRd.Result.KilonewtonMeters, 1);
    }

    // Rectangle 300×600, C30/37 (α = 0.81, β = 0.416), fyd = 434.78: 8 φ25 (3927 mm²) 50 mm from the
    // tension edge and 4 φ25 (1963 mm²) 40 mm below the compression edge. With the compression bars
    // at −fyd: 1707.4 − 853.7 = 0.81·20·300·x gives x = 175.7 mm, and
    // MRd = 1707.4·(550 − 0.416·x) + 853.7·(0.416·x − 40) = 842.5 kNm.
    [Fact]
    public void Compression_bars_of_an_over_reinforced_rectangle_take_at_most_fyd()
    {
        var reinforcement = new CrossSectionReinforcement(Length.FromMillimeters(600), Length.FromMillimeters(300), Length.Zero, Length.Zero,
            [new ReinforcementLayer(8, Length.FromMillimeters(25), Length.FromMillimeters(50), 1),
             new ReinforcementLayer(4, Length.FromMillimeters(25), Length.FromMillimeters(560), 1)], false);

        var (MRd, x) = RectangularSection.Default.LowerEdgeTensionCalculations.Get_MRd(reinforcement,
            Pressure.FromMegapascals(500 / 1.15), Pressure.FromMegapascals(20), Pressure.FromMegapascals(30));

        Assert.Equal(176, x.Result.Millimeters, 0);
        Assert.Equal(842.5, MRd.Result.KilonewtonMeters, 1);
    }

    // Two φ16 half anchored (bond factor 0.5) beside three fully anchored φ16: the effective area
    // is 0.5·402 + 1·603 = 804 mm², and the reported sum holds both layers.
    [Fact]
    public void The_effective_area_report_adds_the_fully_anchored_layers()
    {
        var reinforcement = new CrossSectionReinforcement(Length.FromMillimeters(600), Length.FromMillimeters(300), Length.Zero, Length.Zero,
            [new ReinforcementLayer(2, Length.FromMillimeters(16), Length.FromMillimeters(50), 0.5),
             new ReinforcementLayer(3, Length.FromMillimeters(16), Length.FromMillimeters(50), 1)], false);

        Assert.Equal(804, reinforcement.Area.Result.SquareMillimeters, 6);
        var line = reinforcement.Area.LatexEquationLine.NormalLatex;
        Assert.Contains(@"\cdot 402 ", line);
        Assert.Contains(@"\cdot 603 ", line);
    }

    // Slab strip 1000 mm wide, h = 200, φ10 at sx = 150 (6.67 bars per metre), cover 30: As = 300 mm²
    // is 3.82 bars, less than one row, so all of them lie in the first layer at 30 + 5 mm: d = 165 mm.
    [Fact]
    public void Slab_strip_bars_within_one_row_lie_in_the_first_layer()
    {
        var d = EffectiveHeightCalculator.GetEffectiveHeight(Length.FromMillimeters(1000), Length.FromMillimeters(200),
            Area.FromSquareMillimeters(300), Length.FromMillimeters(10), Length.FromMillimeters(30), Length.FromMillimeters(30),
            Length.FromMillimeters(150), Length.FromMillimeters(40), true);

        Assert.Equal(165, d.Result.Millimeters, 6);
    }

    // 0 → 10 kN/m over 0–4 m cut at 2 m: the pieces run 0 → 5 and 5 → 10 kN/m, 20 kN in all.
    [Fact]
    public void A_trapezoidal_load_cut_inside_keeps_its_shape()
    {
        var load = new TrapezoidalLoad(ForcePerLength.Zero, ForcePerLength.FromKilonewtonsPerMeter(10), Length.Zero, Length.FromMillimeters(4000));

        var pieces = load.SplitByXCoordinates([Length.FromMillimeters(2000)]).Cast<TrapezoidalLoad>().ToList();

        Assert.Equal([(0d, 5d), (5d, 10d)], pieces.Select(p =>
            (Math.Round(p.AmplitudeQ0.KilonewtonsPerMeter, 6), Math.Round(p.AmplitudeQ1.KilonewtonsPerMeter, 6))));
    }
}
