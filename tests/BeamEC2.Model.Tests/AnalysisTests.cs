using BeamEC2.Core.Result;
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.Model.Tests;

public class AnalysisTests
{
    // G = 25 kN/m³ · (1.2·0.15 + 0.3·0.45) m² = 7.875 kN/m on both 6 m spans, Q = 20 kN/m on each
    // span alone (ψ0 0.7), EKS 6.10b: 0.89·1.35 = 1.2015·G + 1.5·Q (6.10a: 1.35·G only).
    // Elastic: M_B = −gL²/8 for G, −qL²/16 per loaded span; 6.10a M_B = 1.35·(−35.44) = −47.84,
    // 6.10b M_B = 1.2015·(−35.44) + 1.5·(−90) = −177.58. Span 1 at x = 2.535 m with Q on span 1:
    // M = 1.2015·(3/8·gLx − gx²/2) + 1.5·(7/16·qLx − qx²/2) = 126.80; V_A = 1.2015·3/8·gL
    // + 1.5·7/16·qL = 100.04; V_B,left = 1.2015·(−5/8·gL) + 1.5·(−9/16·qL − 1/16·qL) = −147.98.
    // With δ = 0.8 at B every load set keeps 80 % of its support moment; the change 0.2·M_B runs
    // linearly into the span: M_B = −142.06, span M = 136.11, V_A = 103.71, V_B = −142.06.
    [Theory]
    [InlineData(1.0, -177.58, 126.80, 100.04, -147.98)]
    [InlineData(0.8, -142.06, 136.11, 103.71, -142.06)]
    public void Two_span_T_beam_gives_the_combined_moments_and_shears(double δ, double mB, double mSpan, double vA, double vB)
    {
        var app = new Program();
        app.Model.BeamModel = Program.TwoSpanBeam();
        app.Spans.UpdateSupport(app.Model.BeamModel.Supports.ElementAt(1), momentRedistributionFactor: δ);

        var calculation = app.Model.Calculation!.BeamCalculation;
        SectionalResult At(string comb, XKey x) => calculation.UltimateModelResults.GetSectionalResult(x,
            app.Model.BeamModel.LoadCombinations.Single(c => c.Name == comb));

        Assert.Equal(δ * -47.84, At("6.10a", XKey.Left(Length.FromMeters(6))).Mmin.KilonewtonMeters, 1);
        Assert.Equal(mB, At("6.10b", XKey.Left(Length.FromMeters(6))).Mmin.KilonewtonMeters, 1);
        Assert.Equal(mSpan, At("6.10b", XKey.Center(Length.FromMeters(2.535))).Mmax.KilonewtonMeters, 1);
        Assert.Equal(vA, At("6.10b", XKey.Right(Length.Zero)).Vmax.Kilonewtons, 1);
        Assert.Equal(vB, At("6.10b", XKey.Left(Length.FromMeters(6))).Vmin.Kilonewtons, 1);
        Assert.Equal(δ != 1.0, calculation.IsMomentRedistributed);
    }
}
