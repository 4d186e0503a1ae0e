using System.Reactive;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.Validation;
using ZalroNo.Section.Core.ViewModels.Prestress;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class PrestressingTests
{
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
        pages.Settle();
        // The first strand goes on the 300 mm beam's axis (x = 150), the next add puts a pair one
        // spacing either side of it, all on one row.
        pages.Run(page.AddStrandCommand, Unit.Default);
        pages.Run(page.AddStrandCommand, Unit.Default);
        var strands = Assert.IsType<DiscreteStrands>(pages.Store.CurrentState.Prestressing.Layout);
        Assert.Equal(3, strands.Strands.Select(p => p.Y).Count(y => y == strands.Strands[0].Y));
        Assert.Equal(150, strands.Strands[0].X, 9);
        Assert.Equal(300, strands.Strands[1].X + strands.Strands[2].X, 9);
        // Three 150 mm² strands at σ_p0 = 0.75·1860 = 1395 MPa: 3·150·1395 N = 627.75 kN.
        Assert.Equal((3, 450d), (strands.StrandCount, strands.TotalStrandArea_mm2));
        Assert.Equal(627_750, strands.InitialPrestressForce_N, 6);

        var configurations = page.Patterns.Configurations;
        pages.Run(configurations.OpenCommand, Unit.Default);
        pages.Run(configurations.StartSaveCommand, Unit.Default);
        configurations.SavePattern.Name = "Two rows";
        pages.Run(configurations.SavePattern.SaveCommand, Unit.Default);
        pages.Files.Path = Path.Combine(pages.Folder, "mine.aslib");
        pages.Run(configurations.ExportFileCommand, Unit.Default);

        using var next = new Pages();
        var nextPage = Page(next);
        next.Settle();
        next.Files.Path = pages.Files.Path;
        var imported = nextPage.Patterns.Configurations;
        next.Run(imported.OpenCommand, Unit.Default);
        next.Run(imported.ImportFileCommand, Unit.Default);
        Assert.Equal("Two rows", Assert.Single(imported.Rows).Name);

        imported.Chosen = imported.Rows[0];
        next.Run(imported.ImportCommand, Unit.Default);
        var applied = Assert.IsType<DiscreteStrands>(next.Store.CurrentState.Prestressing.Layout);
        Assert.Equal(strands.Strands.Select(p => (p.X, p.Y)).Order(), applied.Strands.Select(p => (p.X, p.Y)).Order());
    }
}
