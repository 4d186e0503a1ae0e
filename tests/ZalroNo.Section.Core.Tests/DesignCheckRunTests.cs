using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.DesignCodes.Checks;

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
}
