using System.Reactive;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.DomainObjects.LoadCases;
using static System.Math;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class FireTests
{
    [Fact]
    public void TheBeamFireRowReadsTheFireCombinationTheForcesPageMakes()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        // 300 × 500 mm of C30/37, three 20 mm bars at 50 mm axis distance from the soffit and the sides.
        pages.Store.LoadState(state.WithGeometry(RectangularGeometryState.Create(300, 500)) with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [ReinforcementBarState.Create(50, 50, 20), ReinforcementBarState.Create(150, 50, 20), ReinforcementBarState.Create(250, 50, 20)],
            },
        }, new SessionOrigin.NewProject());
        var (g, q, fire, results) = FirePages(pages);
        using var _ = fire;
        (g.Mx_kNm, g.Vy_kN) = (60, 40);
        (q.Mx_kNm, q.Vy_kN) = (40, 30);
        fire.IsFireOn = true;
        fire.SelectedClass = new FireClass(FireFunction.R, FireDuration.Minutes60);
        fire.Exposure = BeamFireExposure.ThreeSides;
        fire.Member.SupportCondition = SupportCondition.SimplySupported;
        DesignCheckRowViewModel? Row() => results.AllChecks.SingleOrDefault(r => r.CheckType == DesignCheckType.FireBeamAxisDistance);
        double Ratio() => Assert.IsType<RowUtilization.Measured>(Row()!.Utilization).Ratio;

        // The fire combination G + ψ1·Q (category B: ψ1 = 0.5) carries M_Ed,fi = 60 + 0.5·40 = 80 kNm.
        // R 60 (EN 1992-1-2 Table 5.5, b = 300 mm): b_min/b = 120/300 = 0.40 governs the axis distance.
        pages.Until(() => Row()?.Status is DesignCheckStatus.Pass);
        Assert.Equal(120.0 / 300, Ratio(), 1e-3);
        // Its steps read each provided value against its required one, and all of them hold.
        Assert.All(Assert.IsType<FireAxisDistanceResult>(Row()!.Popup).AsLimitLines(), line => Assert.True(line.IsSatisfied, line.Description));

        // R 120: a = 55 mm at b = 300 mm, Eq. (5.3) Δa = 0.1·(500 − θcr) with M_Rd = 170.4 kNm (A_s·f_yd = 410 kN,
        // x = 85.4 mm), k_s = (80/170.4)·f_yd/f_yk = 0.408, θcr = 500 + 200·(0.61 − k_s)/0.5 = 580.7 °C, so a = 46.9 mm,
        // plus 10 mm for the corner bars (b < 500 mm): a_sd,req = 56.9 mm against 50 mm.
        fire.SelectedClass = new FireClass(FireFunction.R, FireDuration.Minutes120);
        pages.Until(() => Row()?.Status is DesignCheckStatus.Fail);
        double As = 3 * PI * 100, fyd = 500 / 1.15, x = As * fyd / (0.8 * 300 * 20), mRd = As * fyd * (450 - 0.4 * x) / 1e6;
        double thetaCr = 500 + 200 * (0.61 - 80 / mRd * fyd / 500) / 0.5;
        Assert.Equal((55 + 0.1 * (500 - thetaCr) + 10) / 50, Ratio(), 1e-3);
    }

    [Fact]
    public void TheColumnFireRowReadsTheBarsAxisDistanceAgainstTable52a()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        // A 400 × 400 mm column with eight 20 mm bars at 45 mm axis distance from its faces.
        double[] lines = [45, 200, 355];
        pages.Store.LoadState(state.WithGeometry(RectangularGeometryState.Create(400, 400)) with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [.. lines.SelectMany(x => lines, (x, y) => (x, y)).Where(p => p != (200, 200)).Select(p => ReinforcementBarState.Create(p.x, p.y, 20))],
            },
        }, new SessionOrigin.NewProject());
        var (g, q, fire, results) = FirePages(pages);
        using var _ = fire;
        (g.N_kN, g.Mx_kNm) = (-1000, 20);
        (q.N_kN, q.Mx_kNm) = (-500, 10);
        fire.IsFireOn = true;
        fire.SelectedClass = new FireClass(FireFunction.R, FireDuration.Minutes90);
        fire.Member.BucklingLengthInFire = 3;
        fire.Member.Bracing = Bracing.Braced;
        DesignCheckRowViewModel? Row() => results.AllChecks.SingleOrDefault(r => r.CheckType == DesignCheckType.FireColumn);

        // μ_fi = (1000 + 0.5·500) / (1.35·1000 + 1.5·500) = 1250 / 2100, e = 25 kNm / 1250 kN = 20 mm: Method A
        // (EN 1992-1-2 Table 5.2a, R 90, b = 400 mm, 8 bars) reads a = 38 mm at μ_fi = 0.5 and 46.5 mm at 0.7
        // (350/53 to 450/40), so a_tab = 42.0 mm against the bars' 45 mm; b_min/b = 350/400 = 0.875.
        pages.Until(() => Row()?.Status is DesignCheckStatus.Pass or DesignCheckStatus.Fail);
        var a_tab = 38 + (1250.0 / 2100 - 0.5) / 0.2 * (46.5 - 38);
        Assert.Equal(a_tab / 45, Assert.IsType<RowUtilization.Measured>(Row()!.Utilization).Ratio, 1e-3);
        Assert.All(Assert.IsType<FireAxisDistanceResult>(Row()!.Popup).AsLimitLines(), line => Assert.True(line.IsSatisfied, line.Description));
    }

    [Fact]
    public void TheSlabStripThicknessRowReadsTable58AgainstTheSlabInMillimetres()
    {
        using var pages = new Pages();
        // A slab strip, picked as the Geometry page picks it: 200 mm thick.
        pages.Store.SwitchSectionType(SectionShapes.DisplayName(SectionShape.SlabStrip));
        var forces = pages.Forces();
        using var fire = new FireViewModel(pages.Screen, pages.Store, pages.Clock);
        var results = ResultsTests.ResultsPage(pages);
        pages.Settle();
        pages.Run(forces.CharacteristicLoads.AddBasicLoadCommand, Unit.Default);
        forces.CharacteristicLoads.BasicLoads[0].Mx_kNm = 10;
        fire.IsFireOn = true;
        fire.SelectedClass = new FireClass(FireFunction.REI, FireDuration.Minutes90);
        DesignCheckRowViewModel? Row() => results.AllChecks.SingleOrDefault(r => r.CheckType == DesignCheckType.FireSolidSlabThickness);

        // EN 1992-1-2 Table 5.8, REI 90: h_s = 100 mm against the strip's 200 mm.
        pages.Until(() => Row()?.Status is DesignCheckStatus.Pass or DesignCheckStatus.Fail);
        Assert.Equal(100.0 / 200, Assert.IsType<RowUtilization.Measured>(Row()!.Utilization).Ratio, 1e-6);
        Assert.Equal(DesignCheckStatus.Pass, Row()!.Status);
    }

    /// <summary>
    /// The Forces, Fire and Results pages over the section in force, with a permanent load and an imposed one
    /// (category B) added on the Forces page.
    /// </summary>
    private static (BasicLoadRowViewModel G, BasicLoadRowViewModel Q, FireViewModel Fire, ResultsViewModel Results) FirePages(Pages pages)
    {
        var forces = pages.Forces();
        var fire = new FireViewModel(pages.Screen, pages.Store, pages.Clock);
        var results = ResultsTests.ResultsPage(pages);
        pages.Settle();
        var loads = forces.CharacteristicLoads;
        pages.Run(loads.AddBasicLoadCommand, Unit.Default);
        pages.Run(loads.AddBasicLoadCommand, Unit.Default);
        loads.BasicLoads[1].Kind = LoadActionKind.Imposed;
        pages.Settle();
        loads.BasicLoads[1].ImposedCategory = ImposedCategory.CategoryB;
        return (loads.BasicLoads[0], loads.BasicLoads[1], fire, results);
    }
}
