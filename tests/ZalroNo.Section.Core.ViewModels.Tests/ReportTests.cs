using System.Reactive;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class ReportTests
{
    [Fact]
    public void TheReportPageWritesTheCalculatedResultsToThePdfTheSaveDialogNames()
    {
        using var pages = new Pages();
        // A new project, as the program seeds one, with a design force added on the Forces page.
        pages.Store.LoadState(RememberedLayoutSeeder.SeedFreshProject(pages.Get<IDesignCodeDefaults>().Current),
            new SessionOrigin.NewProject());
        var forces = new ForcesViewModel(pages.Screen, pages.Store, pages.Clock, pages.Get<ICoordinateConventionSource>(),
            pages.Get<IAppSettingsService>(), pages.Get<IDesignCodeEditService>(), pages.Get<ICombinationProvider>());
        pages.Run(forces.DesignForces.AddDesignForceCommand, Unit.Default);
        forces.DesignForces.LoadCombinations[0].Mx_kNm = 40;
        var run = pages.Get<IDesignCheckRunProvider>();
        pages.Until(() => run.Current.Answer is { Results.Count: > 0 });
        var report = new ReportViewModel(pages.Screen, pages.Store, pages.Get<IConcreteSectionProvider>(), run,
            pages.Get<IDesignCheckService>(), pages.Files);

        byte[] Export(bool results)
        {
            report.IncludeResults = results;
            pages.Files.Path = Path.Combine(pages.Folder, $"report-{results}.pdf");
            pages.Run(report.ExportReportCommand, Unit.Default);
            return File.ReadAllBytes(pages.Files.Path);
        }

        var without = Export(results: false);
        var with = Export(results: true);
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(with, 0, 4));
        // The results section adds a line for each of the run's rows.
        Assert.True(with.Length > without.Length, $"{with.Length} against {without.Length} bytes");
    }
}
