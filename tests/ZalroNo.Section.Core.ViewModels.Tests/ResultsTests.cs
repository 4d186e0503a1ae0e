using System.Reactive;
using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Services.FixLevers;
using ZalroNo.Section.Core.Services.Navigation;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class ResultsTests
{
    internal static ResultsViewModel ResultsPage(Pages pages) =>
        new(pages.Screen, pages.Store, pages.Get<IDesignCheckRunProvider>(),
            pages.Get<IDesignCheckService>(), pages.Get<IStrutAngleProposer>(), pages.Get<IFixLeverService>(),
            pages.Get<ICoordinateConventionSource>(), pages.Get<INavigationService>(), pages.Get<IAppSettingsService>(),
            pages.Get<ITelemetryService>(), pages.Get<IChart3DSettingsService>(), pages.Get<ILoadCaseSelectionService>());

    [Fact]
    public void TheResultsPageListsTheChecksWithTheirVerdicts()
    {
        using var pages = new Pages();
        pages.Store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());
        var page = ResultsPage(pages);

        pages.Until(() => !page.IsInFlight && page.AllChecks.Any(r => r.CheckType == DesignCheckType.UlsBending && r.Status != DesignCheckStatus.NotCalculated));
        // M_Rd of the three bottom bars ≈ 112 kNm (A_s·f_yd = 603·435 = 262 kN, x = 55 mm) against 80 kNm; the
        // 50 kN shear is far under V_Rd,c of the 300 × 450 mm web.
        var bending = Assert.Single(page.AllChecks, r => r.CheckType == DesignCheckType.UlsBending);
        Assert.Equal((DesignCheckStatus.Pass, "ULS design force"), (bending.Status, bending.GoverningLoadCaseName));
        Assert.Contains(page.AllChecks, r => r.CheckType == DesignCheckType.UlsShear && r.Status == DesignCheckStatus.Pass);

        // Both rows of bars removed on the Reinforcement page leave the run nothing to check: the verdicts go with them.
        var bars = ReinforcementTests.Page(pages);
        pages.Settle();
        foreach (var row in bars.RowsGrid.Rows.ToList()) pages.Run(bars.RowsGrid.RemoveRowCommand, row);
        Assert.Empty(pages.Store.CurrentState.Reinforcement.Bars);
        pages.Until(() => pages.Get<IDesignCheckRunProvider>().Current is { InFlight: false, Answer: null });
        pages.Settle();
        Assert.Equal(DesignCheckStatus.NotCalculated, bending.Status);
    }

    [Fact]
    public void WithNoLoadCaseTheCapacityReadoutGivesTheSectionsResistances()
    {
        using var pages = new Pages();
        var state = SectionCore.RectangularReinforced();
        pages.Store.LoadState(state with { LoadCombinations = state.LoadCombinations with { Items = [] } }, new SessionOrigin.NewProject());
        var page = ResultsPage(pages);

        pages.Until(() => page.ShowCapacityBlock);
        // At N = 0: M_Rd of the three bottom bars = 603·435 N · (450 − 0.4·55) mm ≈ 112 kNm; pure compression
        // (150 000 − 1 206)·20 + 1 206·435 N = 3 500 kN; pure tension 1 206·435 N = 524.5 kN.
        var values = page.CapacityRows.OfType<ResistanceRowViewModel>().Select(row => row.Value).ToList();
        Assert.Contains(values, value => value.Contains("= 112.2 "));
        Assert.Contains(values, value => value.Contains("= -3500.4 "));
        Assert.Contains(values, value => value.Contains("= 524.5 "));
        // Torsion, t_ef = max(A/u, 2·a_l) = max(93.75, 2·50) = 100 mm (the bars' centres 50 mm from the faces) and
        // A_k = 200·400 mm²: T_Rd,c = 2·f_ctd·A_k·t_ef = 2·1.333·80 000·100 N·mm = 21.3 kNm, and
        // T_Rd,max = 2·0.528·20·A_k·t_ef·2.5/7.25 = 58.3 kNm at cot θ = 2.5, each under its own symbol.
        Assert.Contains(values, value => value.StartsWith(@"T_{\mathrm{Rd,c}} = 21.3 "));
        Assert.Contains(values, value => value.StartsWith(@"T_{\mathrm{Rd,max}} = 58.3 "));

        // Four-leg Ø10 links at 150 mm from the Links page carry V_Rd,s = 4·78.5/150·405·434.8·2.5 N = 922 kN in V_y, so the
        // web crushes first: V_Rd,max = 300·405·0.528·20/(2.5 + 0.4) N = 442.4 kN.
        var links = ShearLinkTests.LinksPage(pages);
        pages.Run(links.EnableStirrupsCommand, Unit.Default);
        (links.Diameter, links.Spacing, links.LegCount) = (10, 150, 4);
        pages.Until(() => page.CapacityRows.OfType<ResistanceRowViewModel>().Any(row => row.Value.StartsWith(@"V_{\mathrm{Rd}} = 442.4 ")));
    }

    [Fact]
    public void SteppingThroughTheCalculationsOpensShearWithItsSteps()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        pages.Store.LoadState(state.WithGeometry(RectangularGeometryState.Create(300, 500)) with
        {
            Reinforcement = state.Reinforcement with
            {
                Bars = [ReinforcementBarState.Create(60, 50, 20), ReinforcementBarState.Create(150, 50, 20), ReinforcementBarState.Create(240, 50, 20)],
            },
            LoadCombinations = state.LoadCombinations with
            {
                Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 120, Vy_kN = 80 }],
            },
        }, new SessionOrigin.NewProject());
        var page = ResultsPage(pages);
        pages.Until(() => page.AllChecks.Any(r => r.CheckType == DesignCheckType.UlsShear && r.Status != DesignCheckStatus.NotCalculated));

        pages.Run(page.StepTheCalculationCommand, 1);
        Assert.Equal(DesignCheckType.UlsBending, page.OpenCheck!.CheckType);
        Assert.NotEmpty(page.OpenCheck.Content!.Steps);
        pages.Run(page.StepTheCalculationCommand, 1);

        // The shear row opens on its derivation: the applied forces, V_Rd,c's inputs and the ratio.
        Assert.Equal(DesignCheckType.UlsShear, page.OpenCheck!.CheckType);
        Assert.Equal(("Applied forces and moments", "Utilisation ratio"),
            (page.OpenCheck.Content!.Steps[0].Description, page.OpenCheck.Content.Steps[^1].Description));
    }

    [Fact]
    public void ARowWaitingOnItsOwnSettingStaysOnItsCardOffersItsEditorAndComputesOnceSet()
    {
        using var pages = new Pages();
        pages.Store.LoadState(SectionCore.RectangularReinforced(), new SessionOrigin.NewProject());
        var page = ResultsPage(pages);
        DesignCheckRowViewModel Row() => page.AllChecks.Single(r => r.CheckType == DesignCheckType.SlsRestraintCrackWidth);
        NotCheckedRow? TurnOn() => page.NotChecked.Groups.SelectMany(g => g.Rows)
            .FirstOrDefault(r => r.Action is NotCheckedAction.TurnOnRestraintCrackWidth);
        pages.Until(() => TurnOn() is not null);

        // The panel's own action switches restraint cracking on: the row then waits on the restraint condition of its own
        // settings, so it sits on its card rather than in the panel, and offers their editor.
        page.NotChecked.Perform(TurnOn()!);
        pages.Until(() => Row().Result?.NotRun is NotRunKind.WaitingOnRowSetting);
        var row = Row();
        Assert.False(row.BelongsToNotCheckedPanel);
        Assert.Contains(row, page.Card(row.Category).Rows);
        Assert.NotNull(row.RestraintEditor);

        // The next edit still brings a run: end restraint, with its EN 1992-3 defaults, and the row computes a crack width
        // against the exposure's limit.
        row.RestraintEditor.RestraintKindKey = RestraintConditionProjection.EndKey;
        pages.Until(() => row.Status != DesignCheckStatus.NotApplicable);
        Assert.Equal(DesignCheckStatus.Pass, row.Status);
        Assert.True(row.Utilization is RowUtilization.Measured { Ratio: > 0 });

        // Opened, the row shows its derivation: the crack spacing, the restrained strain and the crack width.
        page.OpenTheCalculation(row);
        pages.Settle();
        Assert.Equal(["s_{\\mathrm{r,max}}", "(\\varepsilon_{\\mathrm{sm}} - \\varepsilon_{\\mathrm{cm}})", "w_{\\mathrm{k}}", "\\eta"],
            page.OpenCheck!.Content!.Steps.TakeLast(4).Select(step => step.LaTeX.Split(" = ")[0]));
    }

    [Fact]
    public void EveryRowOfAPrestressedHollowCoreSlabOpensOnTheDerivationItsResultCarries()
    {
        using var pages = new Pages();
        var state = SectionCore.RectangularReinforced();
        pages.Store.LoadState(MemberTypeTransition.To(state.WithGeometry(HollowCoreGeometryState.CreateDefault()) with
        {
            Reinforcement = state.Reinforcement with { Bars = [] },
        }, MemberType.HollowCoreSlab), new SessionOrigin.NewProject());
        var strands = PrestressingTests.Page(pages);
        pages.Settle();
        pages.Run(strands.AddStrandCommand, Unit.Default);
        pages.Run(strands.AddStrandCommand, Unit.Default);
        var page = ResultsPage(pages);
        pages.Until(() => !page.IsInFlight && page.AllChecks.Any(r => r.CheckType == DesignCheckType.HollowCoreWebShear && r.Status != DesignCheckStatus.NotCalculated));

        // The web shear, the tendon rows and the tendon spacing among them.
        var rows = page.AllChecks.Where(row => row.Result.Popup is not null).ToList();
        Assert.Contains(rows, row => row.CheckType == DesignCheckType.DetailingTendonSpacing);
        Assert.All(rows, row =>
        {
            page.OpenTheCalculation(row);
            pages.Settle();
            Assert.NotEmpty(page.OpenCheck!.Content!.Steps);
        });
    }
}
