using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.DesignCodes.Eurocode2.Durability;
using ZalroNo.Section.Core.Models;


namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class ExposureClassTests
{
    [Fact]
    public void ASeaWaterExposureRaisesTheCoverTheBarFallsShortOf()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        // One 16 mm bar whose centre is 38 mm from the bottom and left faces: 30 mm of cover.
        pages.Store.LoadState(state with
        {
            Reinforcement = state.Reinforcement with { Bars = [ReinforcementBarState.Create(38, 38, 16)] },
        }, new SessionOrigin.NewProject());
        var page = new ExposureClassViewModel(pages.Screen, pages.Store, pages.Get<ICoverAdequacyService>());
        pages.Settle();
        // XC1: c_min = max(c_min,b = φ = 16, c_min,dur = 15) = 16 mm; c_nom = 16 + Δc_dev 10 = 26 mm ≤ 30 mm.
        Assert.Equal(26, page.AutoNominalCover, 6);
        Assert.Equal(ComplianceStatus.Pass, page.CoverComplianceStatus);

        page.ExposureClass = ExposureClass.XS3;
        pages.Settle();

        Assert.Equal(ExposureClass.XS3, pages.Store.CurrentState.ExposureClassParameters.ExposureClass);
        // EN 1992-1-1 Table 4.4N, S4, XS3: c_min,dur = 45 mm (above c_min,b = φ = 16 mm);
        // c_nom = 45 + Δc_dev 10 = 55 mm, more than the bar's 30 mm.
        Assert.Equal(55, page.AutoNominalCover, 6);
        Assert.Equal(30, page.ActualCoverAtOutermost_mm, 6);
        Assert.Equal(ComplianceStatus.Fail, page.CoverComplianceStatus);
    }
}
