using System.Reactive;
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Materials.Services;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class ShearLinkTests
{
    internal static ShearReinforcementViewModel LinksPage(Pages pages) =>
        new(pages.Screen, pages.Store,
            pages.Get<ICoverAdequacyService>(), pages.Get<SteelGradeService>(), pages.Get<ReinforcementGradeCatalog>(),
            pages.Get<IDesignCheckRunProvider>(), pages.Get<ICoordinateConventionSource>(),
            pages.Get<IConcreteSectionProvider>(), pages.Get<IToastService>(),
            feedbackLauncher: pages.Get<FeedbackLauncher>());

    [Fact]
    public void LinksAreSwitchedOnAndGiveTheirAreaPerLength()
    {
        using var pages = new Pages();
        var page = LinksPage(pages);

        pages.Settle();
        pages.Run(page.EnableStirrupsCommand, Unit.Default);
        page.Diameter = 10;
        page.Spacing = 200;
        // The section's properties are worked out off the UI thread.
        pages.Until(() => page.AswPerS != "--");

        var links = pages.Store.CurrentState.Stirrups;
        Assert.True(links.IsEnabled);
        Assert.Equal((10d, 200d), (links.Diameter, links.Spacing));
        // Two legs of 10 mm every 200 mm: 2·π·10²/4 / 200 = 0.785 mm²/mm. The minimum (EC2 (9.5N)) on the
        // new project's 300 mm wide C30/37 web with B500 links: 0.08·√30/500·300 = 0.263 mm²/mm.
        Assert.Equal(2, page.LegCount);
        Assert.Equal(("0.785", "0.263"), (page.AswPerS, page.AswMinPerS));
    }

    [Fact]
    public void LinksAroundBarsShowTheCoverOfBothPiecesWithItsDerivation()
    {
        using var pages = new Pages();
        pages.Store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());
        var page = LinksPage(pages);

        pages.Settle();
        pages.Run(page.EnableStirrupsCommand, Unit.Default);
        pages.Until(() => page.DetailingChecks?.Count > 0);

        // The link and the bars are two cover pieces: the row's derivation reads each piece's required cover and
        // ends on the headline ratio, the larger of the two, each named with its piece's subscript.
        var cover = Assert.Single(page.DetailingChecks!, c => c.IsCoverCheck);
        var steps = cover.Derivation!.Steps;
        Assert.Equal(["Required cover to the bar", "Required cover to the link"],
            steps.Where(s => s.Description.StartsWith("Required")).Select(s => s.Description));
        Assert.Equal("Utilisation", steps[^1].Description);
        Assert.StartsWith(@"\eta = \mathrm{max}\left(\eta_{\mathrm{bar}},\;\eta_{\mathrm{link}}\right)", steps[^1].LaTeX);
    }

    [Fact]
    public void TheWebWidthIsReadAtTheLeverArmTheShearCheckSolved()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        pages.Store.LoadState(state.WithGeometry(CustomOutlineGeometryState.Create(
            new SectionOutline.Explicit { Boundary_mm = [0, 0, 300, 0, 200, 500, 100, 500, 0, 0] }, [])) with
        {
            Reinforcement = state.Reinforcement with { Bars = [ReinforcementBarState.Create(120, 50, 10), ReinforcementBarState.Create(180, 50, 10)] },
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 20, Vy_kN = 30 }],
            },
        }, new SessionOrigin.NewProject());
        var page = LinksPage(pages);
        var runs = pages.Get<IDesignCheckRunProvider>();

        pages.Settle();
        pages.Run(page.EnableStirrupsCommand, Unit.Default);
        pages.Until(() => runs.Current.Ghost?.Results.Any(r => r.CheckType == DesignCheckType.UlsShear) == true);
        pages.Settle();

        // A web narrowing from 300 mm at the bottom to 100 mm at the top, d = 450 mm: the shear check's solved
        // lever arm z = 413 mm (over 0.9d = 405 mm) puts the band's top 37 mm below the top face, where the web
        // is 100 + 200·37/500 = 115 mm; the page's own reading at 0.9d would give 118 mm.
        Assert.Equal("115", page.Bw);
    }

    [Fact]
    public void UnderTorsionThePageShowsTheTorsionCapacityTheCheckSolved()
    {
        using var pages = new Pages();
        // A member that carries torsion, the rectangle squeezed by 500 kN.
        var state = MemberTypeTransition.To(SectionCore.RectangularReinforced(), MemberType.HollowCoreSlab);
        pages.Store.LoadState(state with
        {
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { N_kN = -500, Mx_kNm = 20, Vy_kN = 30, T_kNm = 10 }],
            },
        }, new SessionOrigin.NewProject());
        var page = LinksPage(pages);
        var runs = pages.Get<IDesignCheckRunProvider>();

        pages.Until(() => runs.Current.Ghost?.Results.Any(r => r.CheckType == DesignCheckType.UlsTorsion) == true);
        pages.Settle();

        // The 300 × 500 mm C30/37 rectangle: t_ef = max(A/u, 2·a_l) = max(93.75, 2·50) = 100 mm (its bars' centres
        // 50 mm from the faces), A_k = 200·400 = 80,000 mm², ν = 0.528, cot θ = 2.5; without the axial stress
        // 2ν·f_cd·A_k·t_ef·sinθcosθ = 58.3 kNm. The torsion check reads σ_cp = 500 kN / 150,000 mm² = 3.33 MPa,
        // α_cw = 1 + 3.33/20 = 1.167: T_Rd,max = 68.0 kNm.
        Assert.Equal("68.0", page.TRdmax);
    }

    [Fact]
    public void AColumnsLinksAreCheckedInTheZoneTheInputLeavesUnsaid()
    {
        using var pages = new Pages();
        var state = SectionCore.RectangularReinforced();
        pages.Store.LoadState(state with
        {
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { N_kN = -1500, Mx_kNm = 20 }],
            },
        }, new SessionOrigin.NewProject());
        var page = LinksPage(pages);

        pages.Settle();
        pages.Run(page.EnableStirrupsCommand, Unit.Default);
        pages.Until(() => page.DetailingChecks?.Count > 1);

        // Squeezed by 1,500 kN the rectangle is a column; its 8 mm links at 200 mm, in no zone the input names and with
        // no lap, are read clear of a beam, a slab and a lap: s_cl,tmax = min(20·16, 300, 400) = 300 mm (0.6 of it,
        // 180 mm, near a beam or slab).
        var zone = Assert.Single(page.DetailingChecks!, c => !c.IsCoverCheck);
        Assert.Equal(("Stirrup detailing", DetailingCheckVerdict.Passing), (zone.Name, zone.Verdict));
    }
}
