using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Bending;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Visualization;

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
    /// The 3D chart's ray on the ULS case selected, as its view model (022's MxMyN3DViewModel.ApplyRay, whose
    /// fields are WPF types) draws it: the load point on the surface's ray and the bending's failure state as
    /// the capacity, the leg between them taken on the basis the bending was measured on.
    /// </summary>
    [Fact]
    public void TheSelectedUlsCaseDrawsItsLegToTheCapacityOnTheInteractionSurface()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());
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

        // M_x = 80 kNm at N = 0 against an M_Rd of about 3·201 mm²·435 MPa at a lever arm of 0.43 m ≈ 113 kNm,
        // scaled proportionally (the default load path): the leg runs from the axis through the load to the capacity.
        Assert.Equal((0, 0), (leg.Start.N_kN, leg.Start.Mx_kNm));
        Assert.Equal(80, leg.Applied.Mx_kNm, 1e-6);
        Assert.InRange(leg.Capacity.Mx_kNm, 100, 130);
    }
}
