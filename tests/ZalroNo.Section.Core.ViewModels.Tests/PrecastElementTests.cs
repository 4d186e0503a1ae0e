using System.IO.Compression;
using System.Reactive;
using System.Xml.Linq;
using ZalroNo.Desktop;
using ZalroNo.Desktop.Notifications;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Charts;
using ZalroNo.Section.Core.MemberEngine;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.StrandPatterns;
using ZalroNo.Section.Core.ViewModels.PrecastElement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.Core.ViewModels.Strands;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.Materials.Services;
using ZalroNo.Section.Member;
using ZalroNo.Telemetry;

namespace ZalroNo.Section.Core.ViewModels.Tests;

public sealed class PrecastElementTests
{
    /// <summary>The example the program ships beside itself.</summary>
    private static readonly string Shipped = Path.Combine(AppContext.BaseDirectory, "Examples", "Precast Element example.aspe");

    /// <summary>The window's page model as ZalroNo.Section.WPF's window service builds it.</summary>
    private static PrecastElementWindowViewModel Window(Pages pages, PrecastWindowOpening opening, List<string>? errorsShown = null) => new(
        new SectionPrecastMemberRunner(), pages.Get<ITelemetryService>(), pages.Get<IFileDialogService>(), new NoErrorDialogs(errorsShown),
        pages.Get<ICoordinateConventionSource>(), pages.Get<ISectionDrawingReader>(), pages.Clock,
        pages.Get<IAppSettingsService>(), new PrecastSettingsService(pages.Folder), opening, pages.Gate,
        new StrandPatternServices(pages.Get<StrandPatternLibraryService>(), pages.Get<IFileDialogService>(),
            pages.Get<IToastService>(), pages.Get<StrandPatternUsageService>()),
        pages.Get<ConcreteGradeCatalog>());

    [Fact]
    public async Task TheShippedExampleIsCalculatedSavedOpenedAgainAndItsResultsExported()
    {
        using var pages = new Pages();
        // Where ZalroNo.Section.WPF's window service looks for the example it ships.
        var window = Window(pages, PrecastWindowOpening.First(Shipped, starterLeft: false));
        pages.Settle();
        Assert.True(window.IsExample);

        pages.Run(window.CalculateCommand, Unit.Default);
        pages.Until(() => !window.IsInFlight);
        // Every section solved, the member's ends included.
        Assert.All(window.Runs.Current.States.Values, s => Assert.Equal(0, Assert.IsType<MemberRunState.Ran>(s).FailedStationCount));
        // The example is symmetric about its midspan, and so are its sections: an anchorage length is read from either end.
        var xs = window.Runs.Current.States.Values.Cast<MemberRunState.Ran>().Single().Result.Member.Sections.Select(s => s.X_m).ToList();
        Assert.All(xs, x => Assert.Contains(xs, y => Math.Abs(xs.Max() - x - y) < 1e-6));
        // Bending at the unloaded ends has nothing to check and the bearing length passes; what fails is the placeholder's shear
        // where the tension face carries no steel (a solid rectangle, cracked at transfer, strands only at the soffit).
        var rows = window.Runs.Current.States.Values.Cast<MemberRunState.Ran>().SelectMany(r => r.Result.Member.Sections)
            .SelectMany(section => Stages.InOrder.Select(stage => section.Stages[stage]))
            .OfType<StageOutcome<SectionStageState>.Solved>().SelectMany(solved => solved.Checks).ToList();
        Assert.Contains(rows, r => r.CheckType == DesignCheckType.MemberBearingLength && r.Status == DesignCheckStatus.Pass);
        Assert.All(rows.Where(r => r.Status == DesignCheckStatus.Fail), r => Assert.Equal(DesignCheckType.UlsShear, r.CheckType));
        // Each row that holds a result opens on its steps, as the window derives them; a failing row says why it fails.
        Assert.All(rows.Where(r => r.Popup is not null), r => Assert.NotEmpty(MemberDerivations.Check(r).Content.Steps));
        Assert.All(rows.Where(r => r.Status == DesignCheckStatus.Fail), r => Assert.NotEmpty(new DesignCheckRowViewModel(r).NarrativeSummary));

        var saved = window.Store.Current;
        pages.Files.Path = Path.Combine(pages.Folder, "precast.aspe");
        pages.Run(window.SaveAsCommand, Unit.Default);
        pages.Until(() => window.FilePath is not null);
        Assert.False(window.IsExample);
        pages.Run(window.OpenCommand, Unit.Default);
        // A project that opens is run again.
        pages.Until(() => !ReferenceEquals(saved, window.Store.Current) && !window.IsInFlight);
        Assert.Equal(pages.Files.Path, window.FilePath);
        Assert.Equal(PrecastProjectFile.Write(saved), PrecastProjectFile.Write(window.Store.Current));
        var tab = Assert.Single(window.Tabs.OfType<MemberTabViewModel>());

        // Exported from the results table of the member opened.
        pages.Run(window.OpenMemberCommand, tab);
        tab.CanvasView = "Table";
        pages.Files.Path = Path.Combine(pages.Folder, "results.xlsx");
        Assert.True(await window.ExportResultsAsync(tab));
        using var workbook = ZipFile.OpenRead(pages.Files.Path);
        using var sheet = workbook.GetEntry("xl/worksheets/sheet1.xml")!.Open();
        // A heading row, then one row a station.
        Assert.True(XDocument.Load(sheet).Descendants().Count(row => row.Name.LocalName == "row") > 2);
    }

    [Fact]
    public void TheMembersMomentChartCarriesItsBendingResistance()
    {
        using var pages = new Pages();
        var window = Window(pages, PrecastWindowOpening.First(Shipped, starterLeft: false));
        pages.Settle();
        var tab = Assert.Single(window.Tabs.OfType<MemberTabViewModel>());
        pages.Run(window.OpenMemberCommand, tab);
        // An imposed 12 kN/m² over the example's slab, in its final stages.
        pages.Run(tab.Grid.AddLoadCommand, Unit.Default);
        var load = tab.Grid.LoadEditor!;
        load.Name = "Imposed";
        load.Value = 12;
        pages.Run(load.PickFamilyCommand, load.Families.Single(f => f.Label == "Q"));
        pages.Run(load.SaveCommand, Unit.Default);
        pages.Run(window.CalculateCommand, Unit.Default);
        pages.Until(() => !window.IsInFlight);
        while (tab.Grid.DrawnStage != Stage.FinalLong) pages.Run(tab.Grid.NextStageCommand, Unit.Default);

        // Under 6.10b the midspan moment takes 68 % of M_Rd, within the chart's reach (1/1.6): the bending checks
        // of the solved sections draw the resistance line beside it.
        tab.Drawing.ShownCombination = "ULS (6.10b)";
        pages.Settle();
        Assert.Contains(tab.Drawing.MomentChart.Series, s => s is { Role: CurveRole.Resistance, Label: "Bending resistance" });

        // The loads toggle lists the acting loads kind by kind, ticked while drawn; the drawing key names each kind once.
        var imposed = Assert.Single(tab.Drawing.Loads, kind => kind.Label == "Q imposed");
        Assert.Contains("Imposed", Assert.Single(imposed.Loads, row => row.IsChecked).Label);
        Assert.Equal(tab.Drawing.Loads.Select(kind => kind.Label), tab.Drawing.Legend.Select(key => key.Label));
        Assert.Contains("G permanent", tab.Drawing.Legend.Select(key => key.Label));
        // The final camber's cell opens the worked derivation its popup shows.
        var camber = tab.Grid.Camber.Single(cell => cell.Stage == Stage.FinalLong);
        camber.IsOpen = true;
        Assert.NotNull(camber.ShownAge?.Total);
        Assert.NotEmpty(camber.ShownAge!.Parts);
    }

    /// <summary>
    /// The example's member made a rectangle and its left end given the Simple Beam quick pattern as its end-bars page writes it, then
    /// saved and opened again: the pattern's bars, which no file states, are laid out again.
    /// </summary>
    [Fact]
    public void AQuickPatternAtAMembersEndIsThereWhenTheSavedProjectIsOpenedAgain()
    {
        using var pages = new Pages();
        var window = Window(pages, PrecastWindowOpening.First(Shipped, starterLeft: false));
        pages.Settle();
        var tab = Assert.Single(window.Tabs.OfType<MemberTabViewModel>());
        pages.Run(window.PickProfileCommand, tab);
        pages.Run(window.Picker.HighlightCommand, window.Picker.Listing.Choices.Single(c => c is ParametricSectionChoice { Shape: SectionShape.Rectangular }));
        pages.Run(window.Picker.UseHighlightedCommand, Unit.Default);

        // What the end-bars page's quick pattern writes into the member's left end: the pattern, its bars laid out for the section.
        var member = window.Store.Current.Members[0];
        var pattern = ReinforcementState.Empty with
        {
            Layout = new ReinforcementLayout.Pattern { Request = new() { Pattern = "SimpleBeam", Cover = 30, Diameter = 16, BottomBars = 3, TopDiameter = 12, TopBars = 2 } },
        };
        window.Store.Edit(EditDescriptors.EditPrecastMemberReinforcement("Replace bars with Simple Beam pattern"), project => project.With(member with
        {
            Section = member.Section with { LeftEndBars = new(PatternLayoutProjection.Relaid(pattern, member.Section.Geometry), SteelState.Empty) },
        }));
        pages.Settle();
        Assert.Equal("3 Ø16, 2 Ø12", tab.LeftEndBarsChip);

        pages.Files.Path = Path.Combine(pages.Folder, "precast.aspe");
        pages.Run(window.SaveAsCommand, Unit.Default);
        pages.Until(() => window.FilePath is not null);
        var saved = window.Store.Current;
        pages.Run(window.OpenCommand, Unit.Default);
        pages.Until(() => !ReferenceEquals(saved, window.Store.Current) && !window.IsInFlight);
        Assert.Equal("3 Ø16, 2 Ø12", Assert.Single(window.Tabs.OfType<MemberTabViewModel>()).LeftEndBarsChip);
    }

    /// <summary>
    /// The shipped example's member made a prestressed beam on its own pages: a 100 mm wide rectangle from the profile
    /// picker, four strands on the beam's grid (stacked in one column), the concrete, the initial prestress and the
    /// strength at transfer stated, and a line load heavy enough to crush the web. The sections solve, the §7.3.2
    /// minimum included where the prestress's mean compression takes k_c to 0, with the release rows (splitting,
    /// bursting, spalling) and the lateral stability judged, and the link design is refused on the shear row, with its remedy.
    /// </summary>
    [Fact]
    public void APrestressedBeamIsCalculatedWithItsReleaseRowsJudgedAndItsLinkDesignRefusedWhereTheWebCrushes()
    {
        using var pages = new Pages();
        var errors = new List<string>();
        var window = Window(pages, PrecastWindowOpening.First(Shipped, starterLeft: false), errors);
        pages.Settle();
        var tab = Assert.Single(window.Tabs.OfType<MemberTabViewModel>());

        pages.Run(window.PickProfileCommand, tab);
        pages.Run(window.Picker.HighlightCommand, window.Picker.Listing.Choices.Single(c => c is ParametricSectionChoice { Shape: SectionShape.Rectangular }));
        window.Picker.Parameters.Single(row => row.Label == "Width").Value = 100;
        pages.Run(window.Picker.UseHighlightedCommand, Unit.Default);
        pages.Run(tab.ConcreteGradePicker.SelectGradeCommand, pages.Get<ConcreteGradeCatalog>().Find("ec2-c50-60")!);
        tab.OwnStrandSize = OwnStrandSizeOption.Of(12.5);
        // A strand is placed only where the beam's splitting at release still passes.
        for (var strand = 0; strand < 4; strand++)
            pages.Run(tab.AddOwnStrandCommand, Unit.Default);
        tab.InitialStressValue = 1200;
        tab.TransferStrengthValue = 35;
        pages.Run(tab.Grid.AddLoadCommand, Unit.Default);
        var load = tab.Grid.LoadEditor!;
        load.Name = "Wall";
        pages.Run(load.PickFamilyCommand, load.Families.First(family => family.Label == "G"));
        load.Value = 150;
        pages.Run(load.SaveCommand, Unit.Default);
        var beam = window.Store.Current.Members[0];
        Assert.Equal(4, ((DiscreteStrands)beam.Section.Prestressing.Layout).StrandCount);
        Assert.Single(beam.Loads);

        pages.Run(window.CalculateCommand, Unit.Default);
        pages.Until(() => !window.IsInFlight);
        var ran = Assert.IsType<MemberRunState.Ran>(Assert.Single(window.Runs.Current.States.Values));
        Assert.Equal(0, ran.FailedStationCount);
        var rows = ran.Result.Member.Sections.SelectMany(section => Stages.InOrder.Select(stage => section.Stages[stage]))
            .OfType<StageOutcome<SectionStageState>.Solved>().SelectMany(solved => solved.Checks).ToList();
        Assert.All(new[] { DesignCheckType.BeamSplittingAtRelease, DesignCheckType.BeamBurstingAtRelease, DesignCheckType.BeamSpallingAtRelease, DesignCheckType.BeamLateralStability },
            type => Assert.Contains(rows, row => row.CheckType == type && row.Standing is RowStanding.Judged));
        // Their steps state the concrete's tensile strength at release in MPa.
        Assert.Contains(rows.Where(row => row.CheckType == DesignCheckType.BeamBurstingAtRelease).SelectMany(row => MemberDerivations.Check(row).Content.Steps),
            step => step.LaTeX.StartsWith(@"f_{\mathrm{{\mathrm{ctm}}(t)}} = ") && step.LaTeX.EndsWith(@"\, \mathrm{MPa}"));

        // V_Ed ≈ 1.35·(150 + 1.25 kN/m)·8 m/2 ≈ 820 kN against V_Rd,max ≈ 100·337 mm·0.48·33.3 MPa/(2.5 + 0.4) ≈ 190 kN:
        // no link spacing carries it.
        pages.Run(tab.Drawing.LinkZones.DesignCommand, Unit.Default);
        pages.Until(() => !tab.Drawing.LinkZones.IsInFlight);
        Assert.Equal("For P1, Shear fails at x 0.05 m with 50 mm link spacing. Increase the web width.", Assert.Single(errors).TrimEnd());
    }

    /// <summary>
    /// A 100 mm wide prestressed beam with two strands stacked in one column, the upper debonded for 0.5 m at the left end:
    /// its layer holds no strand at that end, and the member is calculated.
    /// </summary>
    [Fact]
    public void ABeamWhoseUpperStrandIsDebondedAtItsLeftEndIsCalculated()
    {
        using var pages = new Pages();
        var window = Window(pages, PrecastWindowOpening.First(Shipped, starterLeft: false));
        pages.Settle();
        var tab = Assert.Single(window.Tabs.OfType<MemberTabViewModel>());
        pages.Run(window.PickProfileCommand, tab);
        pages.Run(window.Picker.HighlightCommand, window.Picker.Listing.Choices.Single(c => c is ParametricSectionChoice { Shape: SectionShape.Rectangular }));
        window.Picker.Parameters.Single(row => row.Label == "Width").Value = 100;
        pages.Run(window.Picker.UseHighlightedCommand, Unit.Default);
        pages.Run(tab.ConcreteGradePicker.SelectGradeCommand, pages.Get<ConcreteGradeCatalog>().Find("ec2-c50-60")!);
        tab.OwnStrandSize = OwnStrandSizeOption.Of(12.5);
        pages.Run(tab.AddOwnStrandCommand, Unit.Default);
        pages.Run(tab.AddOwnStrandCommand, Unit.Default);
        tab.InitialStressValue = 1200;
        tab.TransferStrengthValue = 35;
        tab.ShowsOwnStrandDebonding = true;
        tab.OwnStrandRows[^1].DebondedLeft_m = 0.5;

        pages.Run(window.CalculateCommand, Unit.Default);
        pages.Until(() => !window.IsInFlight);
        Assert.Equal(0, Assert.IsType<MemberRunState.Ran>(Assert.Single(window.Runs.Current.States.Values)).FailedStationCount);
    }

    /// <summary>An error dialog throws, unless the test keeps the errors shown.</summary>
    private sealed class NoErrorDialogs(List<string>? shown) : IErrorDialogService
    {
        public Task ShowErrorAsync(string title, string message, string? details = null)
        {
            if (shown is null) throw new InvalidOperationException(message + " " + details);
            shown.Add(message + " " + details);
            return Task.CompletedTask;
        }

        public Task ShowExceptionAsync(string title, Exception exception) => throw exception;
        public Task<ConfirmationResult> ShowUnsavedChangesDialogAsync(string? fileName = null) => Task.FromResult(ConfirmationResult.DontSave);
    }
}
