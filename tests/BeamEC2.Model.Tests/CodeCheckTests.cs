using UnitsNet;

namespace BeamEC2.Model.Tests;

public class CodeCheckTests
{
    // Bars are one equivalent bar 50 mm from the edge (d = 550 mm); C30/37, fcd = 20, fyd = 434.8.
    // Passing: top 1005 mm², bottom 1257 mm², stirrups φ10/200 added by the reinforcement service,
    // q = 20 kN/m. Over B M_Ed = 177.58 kNm, x = As·fyd/(0.81·bw·fcd) = 89.9 mm, MRd = As·fyd
    // ·(d − 0.416x) = 224.0 kNm → 0.793. V_Ed = 147.98 kN, VRd,s = (2·78.5/200)·0.9·550·434.8·2.5
    // = 422.6 kN → 0.350. Cracked-section bounds (n = 6.06): span σs ≈ 105 MPa, wk ≈ 0.10–0.21 mm
    // ≤ 0.3; deflection ≤ 0.0092·qL⁴/(Ecm·I_II) = 3.8 mm ≤ L/250 = 24 mm.
    // Failing: top 402 mm², bottom 201 mm², no stirrups, q = 40 kN/m. Span M_Ed = 230 kNm against
    // MRd = 201·434.8·(550 − 0.416·4.5) = 47.9 kNm → 4.80. V_Ed = 1.2015·(−29.53) + 1.5·(−150)
    // = −260.5 kN against VRd,c = vmin·bw·d = 0.035·1.603^1.5·√30·300·550 = 64.2 kN → 4.06. Over B
    // σs ≈ 180e6/(402·521) = 860 MPa gives wk ≥ 0.6·σs/Es·3.4·c ≈ 0.34 mm > 0.3; span deflection
    // ≈ ζ·42.5 mm fully cracked with ζ = 1 − 0.5·(52/138)² = 0.93 → ≈ 40 mm > 24 mm.
    [Theory]
    [InlineData(1256.6, 1005.3, true, 20, 0.793, 0.350, "PASS")]
    [InlineData(201.1, 402.1, false, 40, 4.80, 4.06, "FAIL")]
    public void Eurocode_checks_judge_the_given_reinforcement(double bottom, double top, bool stirrups, double q,
        double bending, double shear, string status)
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam(q: q, bottom: Area.FromSquareMillimeters(bottom), top: Area.FromSquareMillimeters(top));
        if (stirrups) app.Reinforcement.AddShearReinforcement();

        var checks = app.CodeChecker.DesignChecks.Items.ToDictionary(c => c.Paragraph);
        Assert.Equal(bending, checks["6.1"].UtilizationRatio, 2);
        Assert.Equal(shear, checks["6.2.1(5)"].UtilizationRatio, 2);
        Assert.All(new[] { "6.1", "6.2.1(5)", "7.3", "7.4.1(4)" }, p => Assert.Equal(status, checks[p].Status));
    }
}
