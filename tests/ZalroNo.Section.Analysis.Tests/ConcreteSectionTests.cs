using NetTopologySuite.Geometries;
using UnitsNet;
using ZalroNo.Section.Analysis;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.Axial;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.Materials;
using ZalroNo.Section.DomainObjects.Section;

namespace ZalroNo.Section.Analysis.Tests;

/// <summary>
/// A 300 × 500 mm C30/37 beam (E_c = 33 GPa, f_cd = 20 MPa, rectangular block λ = 0.8, η = 1, ε_cu = 3.5 ‰,
/// f_ctm = 2.9 MPa) with 3 × 314 mm² B500B bars (E_s = 200 GPa, f_yd = 500 / 1.15 = 434.8 MPa) 50 mm above the bottom,
/// built as the program builds it, through SectionFactory.
/// </summary>
public class ConcreteSectionTests
{
    private const double B = 0.3, H = 0.5, D = 0.45, As = 3 * 314e-6, Ec = 33e9, Es = 200e9, Fcd = 20e6, Fyd = 500e6 / 1.15;

    private static readonly Material Concrete = StandardMaterials.Concrete.Create(
        StandardMaterials.Concrete.Named("C30/37")!, Ec2_2004StressBlock.Fcd(Pressure.FromMegapascals(30), 1.0, 1.5),
        new ConcreteUlsBlock.Rectangular(0.8, 1.0, 0, new ConcreteUlsBlock.ParabolaRectangle(0.002, 0.0035, 2)),
        Pressure.FromPascals(Ec));

    private static readonly Lazy<ConcreteSection> Beam = new(() => new ConcreteSection(SectionFactory.CreateRectangularSection(
        Concrete,
        StandardMaterials.Reinforcement.Create(new StandardMaterials.SteelUlsModel.ElasticPlastic(StandardMaterials.Reinforcement.Default),
            ColdWorkedCompressionSource.En1992, 1.15),
        new RectangularSectionConfig { Width = Length.FromMeters(B), Height = Length.FromMeters(H) },
        bottomReinforcement: ReinforcementConfig.WithBottomCover(3, Area.FromSquareMillimeters(314), Length.FromMeters(B),
            Length.FromMillimeters(40), Length.FromMillimeters(40)))));

    [Fact]
    public void Service_stresses_balance_the_actions_and_match_the_cracked_transformed_section()
    {
        var section = Beam.Value;
        // Pure bending, M = 80 kNm, n = E_s/E_c: b·x²/2 = n·A_s·(d − x) gives x = 113.2 mm, I_cr = b·x³/3 + n·A_s·(d − x)²,
        // σ_s = n·M·(d − x)/I_cr = 205.9 MPa.
        double n = Es / Ec, x = (-n * As + Math.Sqrt(n * As * n * As + 2 * B * n * As * D)) / B;
        double Icr = B * x * x * x / 3 + n * As * (D - x) * (D - x);
        var bending = section.CalculateStresses(Force.Zero, Torque.FromKilonewtonMeters(80), Torque.Zero);
        Assert.All(bending.LumpedReinforcementStresses.GetAll(),
            bar => Assert.Equal(n * 80e3 * (D - x) / Icr, bar.Stress.Pascals, 0.005 * 206e6));
        Assert.Equal(x, bending.NeutralAxisDepth!.Value.Meters, 0.001);

        // Under N = −200 kN (compression) with the same moment, the concrete's compression and the bars' tension add up to
        // N, and their moments about the elastic centroid to M.
        var loaded = section.CalculateStresses(Force.FromKilonewtons(-200), Torque.FromKilonewtonMeters(80), Torque.Zero);
        var (concreteForce, at) = loaded.ConcreteStressField.CompressionResultant()!.Value;
        var bars = loaded.LumpedReinforcementStresses.GetAll().Select(b => (F: b.Stress.Pascals * As / 3, Y: b.Location.Y.Meters)).ToList();
        double yc = section.ElasticCentroid.Y.Meters;
        Assert.Equal(-200e3, concreteForce.Newtons + bars.Sum(b => b.F), 1e3);
        Assert.Equal(80e3, -concreteForce.Newtons * (at.Y.Meters - yc) - bars.Sum(b => b.F * (b.Y - yc)), 400.0);
    }

    [Fact]
    public void Bending_capacity_at_zero_axial_force_is_the_rectangular_block_one()
    {
        // 0.8·x·b·f_cd = A_s·f_yd gives x = 85.33 mm; M_Rd = A_s·f_yd·(d − 0.4·x) = 170.33 kNm.
        var capacity = Beam.Value.UltimateBendingCapacity(Force.Zero, Angle.Zero);
        Assert.Equal(As * Fyd / (0.8 * B * Fcd), capacity.depth_NA.Meters, 1e-4);
        Assert.Equal(170.33, capacity.M_x.KilonewtonMeters, 0.2);
    }

    [Fact]
    public void Balanced_point_of_the_interaction_surface()
    {
        // Balanced: ε_cu = 3.5 ‰ at the top while the bar reaches f_yd/E_s, so x = d·3.5/(3.5 + 2.174) = 277.6 mm.
        // N = 0.8·x·b·f_cd − A_s·f_yd = 1332.5 − 409.6 = 922.9 kN (compression positive); M about the transformed centroid
        // (bars voided from the concrete) y_c = 243.8 mm: 1332.5·(0.5 − 0.4x − y_c) + 409.6·(y_c − 0.05) = 272.8 kNm.
        double x = D * 0.0035 / (0.0035 + Fyd / Es), yc = 0.2438;
        var balanced = Beam.Value.GetInteractionEnvelope(Angle.Zero, 24)
            .Single(p => p.ControlPoint is EnvelopeControlPoint.Balanced).Forces;
        double fc = 0.8 * x * B * Fcd, fs = As * Fyd;
        Assert.Equal(fc - fs, balanced.N.Newtons, 0.002 * 922.9e3);
        Assert.Equal(fc * (H - 0.4 * x - yc) + fs * (yc - 0.05), balanced.M_x.NewtonMeters, 0.003 * 272.8e3);
        Assert.Equal(0, balanced.M_y.NewtonMeters, 1.0);
    }

    [Fact]
    public void Moment_curvature_curve_cracks_then_rises_to_the_capacity()
    {
        var curve = Beam.Value.GetMomentCurvatureDiagram(Angle.Zero, Force.Zero);
        Assert.Null(curve.WhyNoCurve);
        Assert.Equal(0, curve.UnsolvedPointCount);
        var moments = curve.Points.Select(p => p.M_x.NewtonMeters).ToList();
        Assert.All(moments.Zip(moments.Skip(1)), pair => Assert.True(pair.Second >= pair.First - 1));
        // M_cr = f_ctm·I/(y_c): transformed I = 3.31e9 mm⁴ about y_c = 243.8 mm gives 2.9·3.31e9/243.8 = 39.4 kNm.
        Assert.Equal(39.4, curve.CrackingPoint!.M_cr.KilonewtonMeters, 0.5);
        // At the last point the bars have yielded and the (linear) concrete carries a triangle:
        // ½·E_c·κ·x²·b = A_s·f_yd, M = A_s·f_yd·(d − x/3) — above M_Rd = 170.3 kNm.
        var last = curve.Points[^1];
        double x = Math.Sqrt(2 * As * Fyd / (Ec * last.Kappa * B));
        Assert.Equal(As * Fyd * (D - x / 3), last.M_x.NewtonMeters, 0.01 * 181e3);
        Assert.True(last.M_x.KilonewtonMeters > 170.3);
    }

    [Fact]
    public void Reference_point_and_fibre_distances_are_read_as_the_section_lengths()
    {
        // The fibre distances span the 500 × 300 mm beam, and x_c, y_c are the reference point itself.
        var (geometric, elastic) = (Beam.Value.GeometricProps, Beam.Value.ElasticProps);
        Assert.Equal(H, (geometric.c_top.Value + geometric.c_bot.Value).Meters, 1e-9);
        Assert.Equal(B, (elastic.c_left.Value + elastic.c_right.Value).Meters, 1e-9);
        Assert.Equal(geometric.ReferencePoint.Y.Meters, geometric.y_c.Value.Meters, 1e-9);
        Assert.Equal(elastic.ReferencePoint.X.Meters, elastic.x_c.Value.Meters, 1e-9);
    }

    [Fact]
    public void Mesh_of_a_section_with_a_hole_covers_its_net_area()
    {
        // 300 × 500 mm with a 100 × 200 mm hole in the middle: 0.15 − 0.02 = 0.13 m².
        var factory = new GeometryFactory();
        static Coordinate[] Box(double x0, double y0, double x1, double y1) =>
            [new(x0, y0), new(x1, y0), new(x1, y1), new(x0, y1), new(x0, y0)];
        var hollow = new CPGeom(factory.CreatePolygon(factory.CreateLinearRing(Box(0, 0, 0.3, 0.5)),
            [factory.CreateLinearRing(Box(0.1, 0.15, 0.2, 0.35))]), Concrete);
        var section = new ConcreteSection(new CompoundGeometry([hollow]));

        var mesh = section.GetAnalysisSection(section.MeshedGeometries.Single());
        var triangles = mesh.TriangleVertices.ToList();
        static double AreaOf(((double X, double Y) A, (double X, double Y) B, (double X, double Y) C) t) =>
            Math.Abs((t.B.X - t.A.X) * (t.C.Y - t.A.Y) - (t.C.X - t.A.X) * (t.B.Y - t.A.Y)) / 2;
        Assert.Equal(0.13, triangles.Sum(AreaOf), 1e-9);
        Assert.DoesNotContain(triangles, t => (t.Item1.X + t.Item2.X + t.Item3.X) / 3 is > 0.1 and < 0.2
                                              && (t.Item1.Y + t.Item2.Y + t.Item3.Y) / 3 is > 0.15 and < 0.35);
        Assert.Equal(triangles.Count, mesh.TriangleCount);
    }

    [Fact]
    public void Mass_of_a_section_without_concrete_is_its_steel()
    {
        // A 200 × 10 mm steel plate alone: 0.002 m² · 7850 kg/m³ = 15.7 kg/m.
        var factory = new GeometryFactory();
        var steel = StandardMaterials.Reinforcement.Create(new StandardMaterials.SteelUlsModel.ElasticPlastic(
            StandardMaterials.Reinforcement.Default), ColdWorkedCompressionSource.En1992, 1.15);
        var plate = new CPGeom(factory.CreatePolygon([new(0, 0), new(0.2, 0), new(0.2, 0.01), new(0, 0.01), new(0, 0)]), steel);
        Assert.Equal(15.7, new ConcreteSection(new CompoundGeometry([plate])).GeometricProps.Mass.Value.KilogramsPerMeter, 1e-9);
    }

    // Squash: f_cd·(A_c − A_s) + A_s·f_yd = 2981 + 410 = 3391 kN; pure tension A_s·f_yd = 410 kN.
    [Theory]
    [InlineData(-3500, AxialSense.Compression)]
    [InlineData(450, AxialSense.Tension)]
    public void Capacity_refuses_an_axial_force_beyond_the_axial_resistance(double n_kN, AxialSense sense)
    {
        var refusal = Assert.Throws<AxialCapacityExceededError>(
            () => Beam.Value.UltimateBendingCapacity(Force.FromKilonewtons(n_kN), Angle.Zero));
        Assert.Equal(sense, refusal.Sense);
    }

    [Fact]
    public void Working_state_refuses_a_moment_beyond_the_capacity()
    {
        Assert.IsType<WorkingStateOutcome.NoEquilibrium>(
            Beam.Value.SolveWorkingState(Force.Zero, Torque.FromKilonewtonMeters(300), Torque.Zero));
    }

    [Fact]
    public void Moment_curvature_refuses_an_axial_force_beyond_the_squash_load()
    {
        var curve = Beam.Value.GetMomentCurvatureDiagram(Angle.Zero, Force.FromKilonewtons(-3500));
        Assert.Empty(curve.Points);
        Assert.Equal(new NoMomentCurvatureCurve.AxialForceReachesTheAxialResistance(AxialSense.Compression), curve.WhyNoCurve);
    }
}
