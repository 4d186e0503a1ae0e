using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.DomainObjects.Materials.Prestress;

namespace ZalroNo.Section.Core.Tests;

/// <summary>
/// The analysis providers answering for <see cref="SectionCore.RectangularReinforced"/>.
/// </summary>
public sealed class AnalysisProviderTests
{
    [Fact]
    public void TheProvidersGiveTheSectionsPropertiesItsStressesUnderALoadCaseAndItsInteractionSurface()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());

        // Section properties: the gross rectangle, A = 300·500 = 150 000 mm², I = 300·500³/12 = 3.125·10⁹ mm⁴.
        var section = SectionCore.Answer(services.GetRequiredService<IConcreteSectionProvider>().Section);
        Assert.Equal(150_000, section.GeometricProps.Area.Value.SquareMillimeters, 1e-6 * 150_000);
        Assert.Equal(3.125e9, section.GeometricProps.I_xx.Value.MillimetersToTheFourth, 1e-6 * 3.125e9);
        Assert.Equal(6, section.LumpedReinforcementGeometries.Count);

        // Stresses under the SLS case (M = 20 kNm, below the cracking moment f_ctm·W = 2.9·12.5·10⁶ ≈ 36 kNm):
        // uncracked, and with the reinforcement symmetric the extreme fibres carry equal and opposite
        // stresses, M·(h/2)/I between the transformed section's 20·10⁶·250/3.37·10⁹ = 1.48 MPa and the
        // gross section's 20·10⁶/12.5·10⁶ = 1.60 MPa.
        var sls = store.CurrentState.LoadCombinations.Items[1];
        var stresses = SectionCore.Answer(services.GetRequiredService<IStressResultsProvider>().StressResults);
        var field = stresses.Evaluated[sls.Id].ConcreteStressField;
        Assert.False(field.IsCracked);
        var top = field.GetStressAtTopFiber().Megapascals;
        var bottom = field.GetStressAtBottomFiber().Megapascals;
        Assert.Equal(-top, bottom, 0.01 * Math.Abs(top));
        Assert.InRange(Math.Abs(top), 1.46, 1.62);

        // The interaction surface: its most compressive point is the squash load,
        // N = A_c·f_cd + A_s·σ_s = (150 000 − 1 206)·20 + 1 206·(400…435) = 3 459…3 501 kN (N negative in compression).
        var surfaces = services.GetRequiredService<IInteractionSurfaceProvider>();
        using var demand = surfaces.RequestDemand("test");
        var surface = SectionCore.Answer(surfaces.Surface);
        var squash = surface.SurfacePoints.SelectMany(curve => curve).Min(point => point.N_kN);
        Assert.InRange(-squash, 3_440, 3_530);
    }

    /// <summary>
    /// The 3D chart's ray on the ULS case selected, as its view model (ZalroNo.Section.WPF's MxMyN3DViewModel.ApplyRay, whose
    /// fields are WPF types) draws it: the load point on the surface's ray and the bending's failure state as
    /// the capacity, the leg between them taken on the basis the bending was measured on.
    /// </summary>
    [Fact]
    public void TheSelectedUlsCaseDrawsItsLegToTheCapacityOnTheInteractionSurface()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        var state = SectionCore.RectangularReinforced();
        var combinations = state.LoadCombinations.Items;
        store.LoadState(state with
        {
            LoadCombinations = state.LoadCombinations with { Items = combinations.SetItem(0, combinations[0] with { N_kN = -200 }) },
        }, new SessionOrigin.NewProject());
        var uls = store.CurrentState.LoadCombinations.Items[0];
        store.UpdateUi(ui => ui with { SelectedLoadCombinationId = uls.Id });

        var surfaces = services.GetRequiredService<IInteractionSurfaceProvider>();
        var bendings = services.GetRequiredService<ISelectedCaseBendingProvider>();
        using var surfaceDemand = surfaces.RequestDemand("test");
        using var bendingDemand = bendings.RequestDemand("test");
        var surface = SectionCore.Answer(surfaces.Surface);
        var bending = SectionCore.Answer(bendings.Bending);
        var nmm = services.GetRequiredService<INMMPointProvider>().CurrentPoints.Single(point => point.Id == uls.Id);

        var ray = UtilizationMath.TryComputeRay(MxMyN3DRenderer.LoadPoint(nmm), surface, UtilizationMath.CalculateZScale(surface), 0.9, 1.0)!;
        var load = CapacityMarkerProjection.LoadPoint(ray.LoadPoint, bending.Result);
        var capacity = CapacityMarkerProjection.For(ray.SurfaceIntersection, bending);
        var leg = CapacityMarkerProjection.Leg(load, capacity, bending.Result);

        // M_x = 80 kNm with N = −200 kN, scaled proportionally (the default load path): the leg runs from the origin,
        // not from the load's N as a held-axial leg would, through the load to the capacity on the same ray (N/M_x = −2.5),
        // past the M_Rd of about 3·201 mm²·435 MPa at a lever arm of 0.43 m ≈ 113 kNm at N = 0, as the compression raises it.
        Assert.Equal((0, 0), (leg.Start.N_kN, leg.Start.Mx_kNm));
        Assert.Equal(-200, leg.Applied.N_kN, 1e-6);
        Assert.Equal(80, leg.Applied.Mx_kNm, 1e-6);
        Assert.Equal(-2.5, leg.Capacity.N_kN / leg.Capacity.Mx_kNm, 1e-6);
        Assert.True(leg.Capacity.Mx_kNm > 113);
    }

    [Fact]
    public void TheSectionProviderGivesAStrandItsTransmissionLengthsInMillimetres()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        var state = SectionCore.RectangularReinforced();
        store.LoadState(state with
        {
            Prestressing = state.Prestressing with
            {
                Layout = DiscreteStrands.Uniform([StrandState.Create(150, 100)], 93, 1000, 12.5),
                Losses = new LossDetermination.ManualOverride(0, 100),
                StrandRelease = StrandRelease.Gradual,
                TransferBasis = new TransferBasis.ByStrength(30, 1),
            },
        }, new SessionOrigin.NewProject());

        // Ø12.5 at σ_pm0 = 1000 MPa, good bond, released gradually at f_ck(t) = 30 MPa: f_ctd(t) = 0.7·2.9/1.5 = 1.353 MPa,
        // f_bpt = 3.2·1.353 = 4.331 MPa (Eq. 8.15), l_pt = 0.19·12.5·1000/4.331 = 548.4 mm (Eq. 8.16), so
        // l_pt1 = 0.8·548.4 = 438.7 mm and l_pt2 = 1.2·548.4 = 658.1 mm (Eqs. 8.17, 8.18).
        var artifacts = SectionCore.Answer(services.GetRequiredService<IConcreteSectionProvider>().Prestress);
        var lengths = Assert.Single(artifacts.StrandLayers).TransmissionLengths;
        Assert.Equal((438.7, 658.1), (Math.Round(lengths.Lower.Value.Millimeters, 1), Math.Round(lengths.Upper.Value.Millimeters, 1)));
    }
}
