using BeamEC2.StructuralAnalysis;
using BeamEC2.StructuralAnalysis.Interfaces;
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Tests;

public class LinearElasticCalculationTests
{
    private record UniformLoad(Length X0_Global, Length X1_Global, ForcePerLength Amplitude, bool IsInactivated = false) : IUniformLoad;

    private static Node Support(double xMeters, ref int index) => new(
        Length.FromMeters(xMeters),
        new TranslationalDegreeOfFreedom(index++, false, ForcePerLength.Zero),
        new RotationalDegreeOfFreedom(index++, true, RotationalStiffness.Zero));

    private static LinearElasticCalculation TwoEqualSpans(double span)
    {
        var index = 0;
        var n0 = Support(0, ref index);
        var n1 = Support(span, ref index);
        var n2 = Support(2 * span, ref index);
        return new LinearElasticCalculation([new Element(n0, n1, 1e7, 1, 1), new Element(n1, n2, 1e7, 1, 1)]);
    }

    [Fact]
    public void TwoEqualSpansUnderUniformLoadGiveWL2Over8AtTheMiddleSupport()
    {
        // w = 10 kN/m, L = 6 m: |M_B| = wL²/8 = 45 kNm; end reactions 3wL/8 = 22.5 kN, so shear beside A is 22.5 kN.
        var calculation = TwoEqualSpans(6);
        Assert.False(calculation.IsStaticallyDeterminate);
        var load = new UniformLoad(Length.Zero, Length.FromMeters(12), ForcePerLength.FromKilonewtonsPerMeter(10));
        var result = calculation.Solve(new LoadSet([load], Guid.NewGuid()));

        Assert.Equal(45, Math.Abs(result.GetMoment(new XKey(Length.FromMeters(6))).KilonewtonMeters), 3);
        Assert.Equal(22.5, Math.Abs(result.GetShearForce(XKey.Right(Length.FromMeters(0.001))).Kilonewtons), 1);
        // Midspan of a span: M = 3wL/8·L/2 − w(L/2)²/2 = 67.5 − 45 = 22.5 kNm.
        Assert.Equal(22.5, Math.Abs(result.GetMoment(new XKey(Length.FromMeters(3))).KilonewtonMeters), 3);
    }

    [Fact]
    public void ARightKeyJustShortOfASupportReadsTheShearRightOfIt()
    {
        // 1 µm short of B lies within the 0.01 mm tolerance, so a right key there still reads the span BC.
        var load = new UniformLoad(Length.Zero, Length.FromMeters(12), ForcePerLength.FromKilonewtonsPerMeter(10));
        var result = TwoEqualSpans(6).Solve(new LoadSet([load], Guid.NewGuid()));
        var nearB = XKey.Right(Length.FromMeters(6) - Length.FromMillimeters(0.001));
        Assert.Equal(result.GetShearForce(XKey.Right(Length.FromMeters(6))).Kilonewtons, result.GetShearForce(nearB).Kilonewtons, 1);
    }

    [Fact]
    public void AFixedEndedBeamAwayFromTheOriginGivesWL2Over24AtMidspan()
    {
        // Both ends clamped, 8 m to 14 m, w = 10 kN/m: M = wL²/12 = 30 kNm at the ends, wL²/24 = 15 kNm at
        // midspan (11 m), where the calculation places its own node between the clamped ends.
        var index = 0;
        Node Clamped(double xMeters) => new(Length.FromMeters(xMeters),
            new TranslationalDegreeOfFreedom(index++, false, ForcePerLength.Zero),
            new RotationalDegreeOfFreedom(index++, false, RotationalStiffness.Zero));
        var calculation = new LinearElasticCalculation([new Element(Clamped(8), Clamped(14), 1e7, 1, 1)]);
        var load = new UniformLoad(Length.FromMeters(8), Length.FromMeters(14), ForcePerLength.FromKilonewtonsPerMeter(10));
        var result = calculation.Solve(new LoadSet([load], Guid.NewGuid()));

        Assert.Equal(15, Math.Abs(result.GetMoment(new XKey(Length.FromMeters(11))).KilonewtonMeters), 3);
        Assert.Equal(30, Math.Abs(result.GetMoment(XKey.Right(Length.FromMeters(8))).KilonewtonMeters), 3);
    }

    [Fact]
    public void AClampedBeamHingedAtItsRightEndGivesWL2Over8AtTheLeftEnd()
    {
        // Both supports clamped, the right end connection hinged (ratio 0), 6 m, w = 10 kN/m: a propped
        // cantilever, once indeterminate, with M = wL²/8 = 45 kNm at the left end. The calculation's own
        // midspan node must join the halves rigidly, not carry the end hinge.
        var index = 0;
        Node Clamped(double xMeters) => new(Length.FromMeters(xMeters),
            new TranslationalDegreeOfFreedom(index++, false, ForcePerLength.Zero),
            new RotationalDegreeOfFreedom(index++, false, RotationalStiffness.Zero));
        var calculation = new LinearElasticCalculation([new Element(Clamped(0), Clamped(6), 1e7, 1, 0)]);
        var load = new UniformLoad(Length.Zero, Length.FromMeters(6), ForcePerLength.FromKilonewtonsPerMeter(10));
        var result = calculation.Solve(new LoadSet([load], Guid.NewGuid()));

        Assert.False(calculation.IsStaticallyDeterminate);
        Assert.Equal(45, Math.Abs(result.GetMoment(XKey.Right(Length.Zero)).KilonewtonMeters), 1);
    }

    [Fact]
    public void ABeamWithOneSupportIsRefusedAsUnstable()
    {
        var index = 0;
        var n0 = Support(0, ref index);
        var n1 = new Node(Length.FromMeters(5), new TranslationalDegreeOfFreedom(index++, true, ForcePerLength.Zero),
            new RotationalDegreeOfFreedom(index++, true, RotationalStiffness.Zero));
        Assert.Throws<SingularStiffnessMatrixException>(() => new LinearElasticCalculation([new Element(n0, n1, 1e7, 1, 1)]));
    }

    [Fact]
    public void AnElementWithoutStiffnessIsRefused()
    {
        var index = 0;
        Assert.Throws<InvalidElementException>(() => new Element(Support(0, ref index), Support(5, ref index), 0, 1, 1));
    }
}
