using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.DomainObjects.Tests;

public class DomainObjectsTests
{
    private static readonly ConcreteGrade C30 = StandardMaterials.Concrete.Named("C30/37")!;

    // f_cd = 1.0 · 30 / 1.5 = 20 MPa; parabola–rectangle ε_c2 = 2 ‰, ε_cu2 = 3.5 ‰, n = 2 (C30/37); E_cm = 33 GPa.
    private static Materials.Concrete Concrete() => StandardMaterials.Concrete.Create(
        C30, Ec2_2004StressBlock.Fcd(Pressure.FromMegapascals(30), 1.0, 1.5),
        Ec2_2004StressBlock.ParabolaRectangle(30), Pressure.FromGigapascals(33));

    private static SteelBar Steel(StandardMaterials.SteelUlsModel model) =>
        StandardMaterials.Reinforcement.Create(model, ColdWorkedCompressionSource.En1992, 1.15);

    private static (double A, double X, double Y, double I) Gross(CompoundGeometry section)
    {
        var concrete = section.Geometries.Single(g => g.Material is Materials.Concrete);
        return (concrete.Area.SquareMeters, concrete.Centroid.X.Meters, concrete.Centroid.Y.Meters,
            PolygonSecondMoments.AboutCentroid(concrete.Polygon).I_vv);
    }

    [Fact]
    public void RectangleGrossProperties()
    {
        // 300 × 500 mm: A = 0.15 m², centroid (0.15, 0.25) m, I = 0.3 · 0.5³ / 12 = 0.003125 m⁴.
        var section = SectionFactory.CreateRectangularSection(Concrete(),
            Steel(new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default)),
            new RectangularSectionConfig { Width = Length.FromMillimeters(300), Height = Length.FromMillimeters(500) });
        var (a, x, y, i) = Gross(section);
        Assert.Equal(0.15, a, 9);
        Assert.Equal(0.15, x, 9);
        Assert.Equal(0.25, y, 9);
        Assert.Equal(0.003125, i, 9);
    }

    [Fact]
    public void TSectionGrossProperties()
    {
        // Flange 800 × 150, web 300 × 450 (overall 600 mm): A = 0.12 + 0.135 = 0.255 m²;
        // ȳ = (0.12 · 0.525 + 0.135 · 0.225) / 0.255 = 0.366176 m; x̄ = 0.4 m;
        // I = 0.8·0.15³/12 + 0.12·(0.525 − ȳ)² + 0.3·0.45³/12 + 0.135·(ȳ − 0.225)² = 0.00822077 m⁴.
        var section = SectionFactory.CreateTSection(Concrete(),
            Steel(new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default)),
            new TSectionConfig(Length.FromMillimeters(600), Length.FromMillimeters(300),
                Length.FromMillimeters(800), Length.FromMillimeters(150)));
        var (a, x, y, i) = Gross(section);
        Assert.Equal(0.255, a, 9);
        Assert.Equal(0.4, x, 9);
        Assert.Equal(0.366176, y, 6);
        Assert.Equal(0.00822077, i, 8);
    }

    [Theory]
    // σ = f_cd · (1 − (1 − ε/ε_c2)²): ε = 1 ‰ → 20 · 0.75 = 15 MPa; plateau 3 ‰ → 20 MPa; beyond ε_cu2 → 0.
    [InlineData(0.001, 15.0)]
    [InlineData(0.003, 20.0)]
    [InlineData(0.004, 0.0)]
    [InlineData(-0.001, 0.0)]
    public void ConcreteDesignCurveIsParabolaRectangle(double strain, double stressMPa) =>
        Assert.Equal(stressMPa, Concrete().UltimateStressStrainProfile.GetStress(strain).Megapascals, 6);

    [Theory]
    // B500B, γ_s = 1.15: f_yd = 434.78 MPa, ε_yd = 2.174 ‰ (E_s = 200 GPa). Tension is negative.
    // Elastic at −1 ‰ → −200 MPa; plateau at −10 ‰ and −40 ‰ → −434.78 MPa; compression +10 ‰ → +434.78 MPa.
    [InlineData(-0.001, -200.0)]
    [InlineData(-0.010, -434.7826)]
    [InlineData(-0.040, -434.7826)]
    [InlineData(0.010, 434.7826)]
    public void SteelHasYieldPlateau(double strain, double stressMPa)
    {
        var steel = Steel(new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default));
        Assert.Equal(stressMPa, steel.StressStrainProfile.GetStress(strain).Megapascals, 3);
    }

    [Fact]
    public void InclinedBranchFollowsTheAnnexStrainLimit()
    {
        var b500b = StandardMaterials.Reinforcement.Default;
        // General NA: ε_ud = 0.9 · 5 % = 4.5 %; σ/f_yd = 1 + 0.08 · (0.045 − 0.002174) / (0.05 − 0.002174) = 1.07164 → 465.93 MPa.
        var general = StandardMaterials.SteelUlsModel.InclinedHardening.For(b500b, NationalAnnex.General().InclinedBranchStrainLimit)!;
        Assert.Equal(-465.929, Steel(general).StressStrainProfile.GetStress(-0.045).Megapascals, 2);
        // Norway tabulates class B: ε_ud = 2 %, σ = 1.02 · f_yd = 443.48 MPa.
        var norway = StandardMaterials.SteelUlsModel.InclinedHardening.For(b500b, NationalAnnex.Norwegian().InclinedBranchStrainLimit)!;
        Assert.Equal(-443.478, Steel(norway).StressStrainProfile.GetStress(-0.02).Megapascals, 2);
        // A grade with no ductility class has no tabulated branch end.
        var ks60 = StandardMaterials.Reinforcement.Catalogue.Single(p => p.Grade.Name == "Ks 60").Grade;
        Assert.Null(StandardMaterials.SteelUlsModel.InclinedHardening.For(ks60, NationalAnnex.Norwegian().InclinedBranchStrainLimit));
    }

    [Fact]
    public void DesignStrengthExpressionEvaluatesAndFormats()
    {
        // f_cd = α_cc · f_ck / γ_c = 1 · 30 / 1.5 = 20 MPa; stresses show one decimal.
        var fcd = Ec2_2004StressBlock.Fcd(Pressure.FromMegapascals(30), 1.0, 1.5).Expr;
        Assert.Equal(20.0, fcd.Evaluate(), 9);
        Assert.Equal(@"20.0 \, \mathrm{MPa}", fcd.Result);
        Assert.Contains(@"\frac{1 \cdot 30.0}{1.5}", fcd.ToDerivation());
    }

    [Theory]
    // Ratios show as a percentage with one decimal, or per mille with one decimal.
    [InlineData(RatioDisplay.Percent, 0.0123, @"1.2\,\%")]
    [InlineData(RatioDisplay.PerMille, 0.0035, @"3.5\,\permille")]
    public void RatioVariablesFormatByDisplay(RatioDisplay display, double value, string expected) =>
        Assert.Equal(expected, (Expr.Var("ρ", value) with { Display = display }).Result);
}
