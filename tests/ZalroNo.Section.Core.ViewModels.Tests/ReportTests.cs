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

        string Export(bool results)
        {
            report.IncludeResults = results;
            pages.Files.Path = Path.Combine(pages.Folder, $"report-{results}.pdf");
            pages.Run(report.ExportReportCommand, Unit.Default);
            using var pdf = UglyToad.PdfPig.PdfDocument.Open(pages.Files.Path);
            return string.Join("\n", pdf.GetPages().Select(p => p.Text));
        }

        // The results section gives each of the run's rows with its verdict.
        Assert.DoesNotContain("PASS", Export(results: false));
        Assert.Contains("PASS", Export(results: true));
    }
}
