using System.Reactive;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.DomainObjects.Geometry;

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
        var forces = pages.Forces();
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
            return string.Join("\n", pdf.GetPages().Select(p => UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor.ContentOrderTextExtractor.GetText(p)));
        }

        // The results section gives each of the run's rows with its verdict.
        Assert.DoesNotContain("PASS", Export(results: false));
        var withResults = Export(results: true);
        Assert.Contains("PASS", withResults);
        // A step too long for the page goes on at its last space that fits, its fractions written a / b: the links'
        // s / s_l,max starts the next line whole.
        Assert.Contains("\n200 / 342.5, 242 / 342.5) = 70.7 %", withResults);

        // A slab strip, picked as the Geometry page picks it, with its bottom layer set to Ø12 at 150 on the slab editor
        // the Reinforcement page hosts: its report lists that layer and its π · 12² / 4 · 1000 / 150 = 754 mm²/m.
        pages.Store.SwitchSectionType(SectionShapes.DisplayName(SectionShape.SlabStrip));
        var slab = new SlabReinforcementViewModel(pages.Store, run, pages.Get<ICoordinateConventionSource>(), pages.Get<ICoverAdequacyService>());
        pages.Settle();
        var bottom = slab.Layers.Single(l => l.Face == SlabFace.Bottom);
        bottom.DiameterText = "12";
        bottom.Spacing = 150;
        pages.Settle();
        Assert.Contains("Ø12 at 150 mm, y = 38 mm, As = 754 mm²/m", Export(results: false));
    }
}
