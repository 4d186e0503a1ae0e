/*
 * Tests the prestressing page against the Pages harness. Each test loads or seeds the harness
 * store, builds the page, settles it, runs its commands and then reads the store's current
 * prestressing state. The tests cover three paths: strands added and carried through a saved,
 * exported and re-imported pattern library; the spacing the strand adds keep, as read from the
 * results page's tendon-spacing row; and the "No strands" rung wiping a catalogue pattern.
 */
using System.Reactive;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Tests;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Prestress;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.PrefabCatalog;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class PrestressingTests
{
    /// <summary>
    /// Resolves every dependency from the harness so each test, and ResultsTests, gets a page wired
    /// to the same store; patternUsage is passed by name.
    /// </summary>
    internal static PrestressingViewModel Page(Pages pages) => new(pages.Screen, pages.Store,
        pages.Get<ILoadCaseSelectionService>(), pages.Get<ICoverAdequacyService>(),
        pages.Get<IReinforcementValidityProvider>(), pages.Get<StrandPatternLibraryService>(),
        pages.Get<IFileDialogService>(), pages.Get<ICoordinateConventionSource>(),
        pages.Get<IConcreteSectionProvider>(), pages.Get<IToastService>(),
        patternUsage: pages.Get<StrandPatternUsageService>());

    [Fact]
    public void StrandsAreAddedSavedAsAPatternAndTheExportedLibraryIsImportedInAnotherSession()
    {
        using var pages = new Pages();
        var page = Page(pages);
        // Settled before any command, so the page starts from the store's loaded state.
        pages.Settle();
        // The first strand goes on the 300 mm beam's axis (x = 150), the next add puts a pair one
        // spacing either side of it, all on one row.
        pages.Run(page.AddStrandCommand, Unit.Default);
        pages.Run(page.AddStrandCommand, Unit.Default);
        var strands = Assert.IsType<DiscreteStrands>(pages.Store.CurrentState.Prestressing.Layout);
        // Counts the strands whose Y equals the first strand's; all three sharing it means one
        // row.
        Assert.Equal(3, strands.Strands.Select(p => p.Y).Count(y => y == strands.Strands[0].Y));
        Assert.Equal(150, strands.Strands[0].X, 9);
        // The pair sits at 150 − s and 150 + s for spacing s, so their X values sum to 300
        // whatever s is.
        Assert.Equal(300, strands.Strands[1].X + strands.Strands[2].X, 9);
        // Three 150 mm² strands at σ_p0 = 0.75·1860 = 1395 MPa: 3·150·1395 N = 627.75 kN.
        Assert.Equal((3, 450d), (strands.StrandCount, strands.TotalStrandArea_mm2));
        Assert.Equal(627_750, strands.InitialPrestressForce_N, 6);

        var configurations = page.Patterns.Configurations;
        pages.Run(configurations.OpenCommand, Unit.Default);
        pages.Run(configurations.StartSaveCommand, Unit.Default);
        configurations.SavePattern.Name = "Two rows";
        pages.Run(configurations.SavePattern.SaveCommand, Unit.Default);
        // The harness file dialog answers with this path, so the export writes into the test's own
        // folder.
        pages.Files.Path = Path.Combine(pages.Folder, "mine.aslib");
        pages.Run(configurations.ExportFileCommand, Unit.Default);

        // A second harness is a separate session with its own store and library; only the exported
        // file's path is carried over.
        using var next = new Pages();
        var nextPage = Page(next);
        next.Settle();
        next.Files.Path = pages.Files.Path;
        var imported = nextPage.Patterns.Configurations;
        next.Run(imported.OpenCommand, Unit.Default);
        next.Run(imported.ImportFileCommand, Unit.Default);
        // Exactly one pattern row must come in from the file, and it keeps the name it was saved
        // under.
        Assert.Equal("Two rows", Assert.Single(imported.Rows).Name);

        imported.Chosen = imported.Rows[0];
        // The chosen row is applied to the new session's layout only when the import command runs.
        next.Run(imported.ImportCommand, Unit.Default);
        var applied = Assert.IsType<DiscreteStrands>(next.Store.CurrentState.Prestressing.Layout);
        // Both sides are sorted, so the positions must match but the strands may be listed in any
        // order.
        Assert.Equal(strands.Strands.Select(p => (p.X, p.Y)).Order(), applied.Strands.Select(p => (p.X, p.Y)).Order());
    }

    [Fact]
    public void TheStrandsAddPlacesKeepTheMinimumTendonSpacing()
    {
        using var pages = new Pages();
        var state = ApplicationState.CreateDefault();
        // A ULS combination with Mx = 60 kNm gives the design run a force to check against.
        pages.Store.LoadState(state with
        {
            LoadCombinations = state.LoadCombinations with { Items = [LoadCombinationState.Create("ULS", LimitState.ULS) with { Mx_kNm = 60 }] },
        }, new SessionOrigin.NewProject());
        var page = Page(pages);
        pages.Settle();
        pages.Run(page.AddStrandCommand, Unit.Default);
        pages.Run(page.AddStrandCommand, Unit.Default);
        var results = ResultsTests.ResultsPage(pages);
        // Looked up afresh on each call; it returns null until the run lists a tendon-spacing row.
        DesignCheckRowViewModel? Row() => results.AllChecks.SingleOrDefault(r => r.CheckType == DesignCheckType.DetailingTendonSpacing);

        // 15.7 mm strands want s_min = max(2φ = 31.4, d_g + 5 = 25, 20) = 31.4 mm clear (EC2 8.10.1.2), so the pair
        // sits 15.7 + 31.4 = 47.1 mm, rounded up to 50 mm, either side of the first strand: 31.4 / 34.3 mm.
        pages.Until(() => Row()?.Status is DesignCheckStatus.Pass or DesignCheckStatus.Fail);
        var strands = Assert.IsType<DiscreteStrands>(pages.Store.CurrentState.Prestressing.Layout).Strands;
        // First strand minus the left one of the pair gives the 50 mm centre offset.
        Assert.Equal(50, strands[0].X - strands[1].X, 9);
        // Clear gap 50 − 15.7 = 34.3 mm against the required 31.4 mm gives a ratio of about 0.915,
        // a pass.
        Assert.Equal(31.4 / 34.3, Assert.IsType<RowUtilization.Measured>(Row()!.Utilization).Ratio, 9);
    }

    [Fact]
    public void TheNoStrandsRungClearsTheCataloguePatternAndItsStrands()
    {
        using var pages = new Pages();
        // A hollow-core slab on the catalogue's HD/F 27 with its F3 under Ø12.5 drawn on it.
        var profile = HollowCoreProfileCatalog.Find(GenericMember.ProfileId);
        var state = MemberTypeTransition.To(SectionCore.RectangularReinforced().WithGeometry(HollowCoreProfileResolver.Resolve(profile)), MemberType.HollowCoreSlab);
        pages.Store.LoadState(state with { Prestressing = StrandPatternPick.Resolve(profile, GenericMember.Strands)!.ApplyTo(state.Prestressing) },
            new SessionOrigin.NewProject());
        var page = Page(pages);
        pages.Settle();
        // The pattern must be present before the pick, so that the later null result shows the
        // pick removed it.
        Assert.NotNull(pages.Store.CurrentState.Prestressing.StrandPattern);

        // A row with a null pattern is the "No strands" rung.
        pages.Run(page.PickStrandRungCommand, new StrandRungRow(null, "No strands", false, new RungStanding.NotAppraised()));
        Assert.Null(pages.Store.CurrentState.Prestressing.StrandPattern);
        // The layout stays a DiscreteStrands, now holding no strands.
        Assert.Empty(Assert.IsType<DiscreteStrands>(pages.Store.CurrentState.Prestressing.Layout).Strands);
    }
}
