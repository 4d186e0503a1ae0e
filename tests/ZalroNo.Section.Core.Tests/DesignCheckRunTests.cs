using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Tests;

public sealed class DesignCheckRunTests
{
    [Fact]
    public void TheDesignCheckRunGivesItsRowsForTheSectionAndItsCombinations()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());

        var run = SectionCore.Answer(services.GetRequiredService<IDesignCheckRunProvider>().Results);

        var uls = store.CurrentState.LoadCombinations.Items[0];
        var bending = Assert.Single(run.Results, row => row.CheckType == DesignCheckType.UlsBending);
        Assert.Equal(DesignCheckStatus.Pass, bending.Status);
        Assert.Equal(uls.Id, bending.GoverningLoadCaseId);
        // M_Rd of three 16 mm bars at d = 450 mm: A_s·f_yd = 603·435 = 262 kN, x = 262 000/(0.8·300·20) = 55 mm,
        // M_Rd = 262·(450 − 0.4·55) ≈ 112 kNm, so M_Ed/M_Rd = 80/112 ≈ 0.71.
        var utilization = Assert.IsType<RowUtilization.Measured>(bending.Utilization).Ratio;
        Assert.InRange(utilization, 0.66, 0.76);

        // The shear row answers for the ULS combination too, and the SLS rows for the characteristic one.
        Assert.Contains(run.Results, row => row.CheckType == DesignCheckType.UlsShear && row.Status == DesignCheckStatus.Pass);
        Assert.Contains(run.Results, row => row.CheckType == DesignCheckType.SlsConcreteStress
            && row.GoverningLoadCaseId == store.CurrentState.LoadCombinations.Items[1].Id);
    }

    [Fact]
    public void TheLinksResistShearOverTheLeverArmSolvedBetweenTheResultants()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        var state = ApplicationState.CreateDefault().WithGeometry(TSectionGeometryState.Create(1000, 120, 300, 480));
        store.LoadState((state with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [ReinforcementBarState.Create(400, 60, 20), ReinforcementBarState.Create(500, 60, 20), ReinforcementBarState.Create(600, 60, 20)],
            },
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 60, Vy_kN = 100 }],
            },
        }).WithStirrups(state.Stirrups.Enable() with { Diameter = 8, Spacing = 150 }), new SessionOrigin.NewProject());

        var run = SectionCore.Answer(services.GetRequiredService<IDesignCheckRunProvider>().Results);

        // T-beam 1000 × 120 flange, 300 web, h = 600, 3 Ø20 at d = 540 mm, C30/37 (f_cd = 20 MPa): under 60 kNm the
        // parabola-rectangle block stays in the flange (ε_c = 0.13 ‰, x = 92.8 mm, resultant 31.1 mm below the top),
        // so the resultants are Δ = 508.9 mm apart, over 0.9d = 486 mm, and z = Δ. Two-leg Ø8 links at 150 mm:
        // V_Rd,s = (100.5/150)·508.9·434.8·2.5 = 370.7 kN.
        var lever = Assert.IsType<GoverningShearLever.Truss>(run.Rich.GoverningShearLever).Partition;
        Assert.Equal(508.9, lever.ZNode.Evaluate(), 0.1);
        var shear = Assert.Single(run.Results, row => row.CheckType == DesignCheckType.UlsShear);
        var links = Assert.IsType<ShearCapacityResult.Truss>(Assert.IsType<ShearDesignResult>(shear.Popup).Capacity);
        Assert.Equal(2 * Math.PI * 8 * 8 / 4 / 150 * 508.9 * 500 / 1.15 * 2.5 / 1000, links.V_Rds.Value.Kilonewtons, 0.1);
    }
}
