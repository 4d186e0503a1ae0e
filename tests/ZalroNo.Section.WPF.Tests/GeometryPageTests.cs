using System.Reactive;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.PrecastElement;
using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.Core.SectionPicker;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.Services.Import;
using ZalroNo.Section.Core.State;
using ZalroNo.Section.Core.ViewModels.Geometry;
using ZalroNo.Section.Core.ViewModels.LoadCases;
using ZalroNo.Section.Core.ViewModels.Reinforcement;
using ZalroNo.Section.Core.ViewModels.Results;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.WPF.ViewModels.Geometry;

namespace ZalroNo.Section.WPF.Tests;

public class GeometryPageTests
{
    /// <summary>
    /// Each parametric shape picked on the Geometry page becomes the section and the page shows its
    /// properties; a hollow-core profile picked there reaches the store.
    /// </summary>
    [Fact]
    public void EachShapePickedOnThePageBecomesTheSectionWithItsProperties()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var store = app.Get<StateStore>();

        foreach (var choice in SectionCatalog.ParametricChoices.Where(c => c.Shape != SectionShape.CustomOutline))
        {
            Pick(page, choice);

            Assert.Equal(choice.Shape, store.CurrentState.Geometry.Shape);
            Assert.False(page.Picker.IsWindowOpen);
            Assert.Null(page.SectionPropertiesError);
            Assert.NotEqual("", page.AreaText);
            Assert.NotEqual("", page.IxxText);
        }

        // The default rectangle, 300 wide and 500 deep: I = 300 × 500³ / 12 = 3 125 × 10⁶ mm⁴.
        Pick(page, SectionCatalog.ParametricChoices[0]);
        Assert.Equal("3\u00A0125.0", page.IxxText);

        var hollowCore = SectionCatalog.PrefabChoices.First(p => p.Profile.Id == GenericMember.ProfileId);
        Pick(page, hollowCore);
        Assert.Equal(GenericMember.ProfileId, GeometryOriginStandings.CitedProfile(store.CurrentState.Geometry)?.Id);
    }

    /// <summary>
    /// Custom Outline picked on the Geometry page opens its outline editor seeded from the rectangle in
    /// force; the corners edited there become the section and the page's area follows.
    /// </summary>
    [Fact]
    public void CustomOutlinePickedOnThePageTakesTheCornersEditedInItsEditor()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var outline = SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.CustomOutline);
        var table = page.Picker.Boundary.OutlineTable;

        // The rectangle's corners are stated; an L is cut from them: one corner moved, two added after it.
        Pick(page, outline, () =>
        {
            Assert.True(page.Picker.IsStatingOutline);
            Assert.Equal("300,0 300,500 0,500 0,0", string.Join(" ", table.Rows.Select(r => $"{r.X_mm},{r.Y_mm}")));
            CutTheL(table);
        });

        // 300 × 200 + 150 × 300 = 105 000 mm².
        Assert.Equal(SectionShape.CustomOutline, app.Get<StateStore>().CurrentState.Geometry.Shape);
        Assert.Equal("105\u00A0000", page.AreaText);
    }

    /// <summary>
    /// The L with a hole, stated in the outline editor, carries a design force (Forces page) and a row of bars
    /// (Reinforcement page): the Results page's rows are computed for it, and the project file Save writes opens again
    /// with the same corners, hole, bars and rows.
    /// </summary>
    [Fact]
    public void AnLWithAHoleIsCalculatedSavedAndOpenedAgainAsItWas()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var forces = app.Get<Func<IScreen, ForcesViewModel>>()(new PageTests.Screen());
        var bars = app.Get<Func<IScreen, ReinforcementViewModel>>()(new PageTests.Screen());
        var store = app.Get<StateStore>();
        var boundary = page.Picker.Boundary;
        Pick(page, SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.CustomOutline), () =>
        {
            CutTheL(boundary.OutlineTable);
            boundary.AddHoleCommand.Execute().Subscribe();
            foreach (var (x, y) in new[] { (50d, 300d), (100d, 300d), (100d, 350d), (50d, 350d) })
                Add(boundary.HoleTable, x, y);
        });
        forces.DesignForces.AddDesignForceCommand.Execute().Subscribe();
        forces.DesignForces.SelectedLoadCombination!.Mx_kNm = 80;
        bars.RowsGrid.AddRowCommand.Execute().Subscribe();
        var results = Results(app);
        Rows(results);

        using var reopened = new SectionApp();
        reopened.Get<StateStore>().LoadState(SavedAndOpened(store, "l.asproj"), new SessionOrigin.OpenedFile("l.asproj"));

        var (written, opened) = ((CustomOutlineGeometryState)store.CurrentState.Geometry, (CustomOutlineGeometryState)reopened.Get<StateStore>().CurrentState.Geometry);
        Assert.Equal(written.Outline, opened.Outline);
        Assert.Equal(written.Voids, opened.Voids);
        // 105 000 mm² for the L less the 50 × 50 hole.
        Assert.Equal(105000d - 2500d, opened.Area_mm2, 6);
        Assert.Equal(store.CurrentState.Reinforcement.Bars, reopened.Get<StateStore>().CurrentState.Reinforcement.Bars);
        Agree(() => Rows(results), r => Rows(r), Results(reopened));
    }

    /// <summary>
    /// A slab strip takes its bars per metre from the slab editor the Reinforcement page hosts and a slab moment from
    /// the Forces page: the Results page's slab rows are computed, and the project file Save writes opens again with
    /// the same bars and rows.
    /// </summary>
    [Fact]
    public void ASlabStripWithItsBarsPerMetreIsCalculatedSavedAndOpenedAgain()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var forces = app.Get<Func<IScreen, ForcesViewModel>>()(new PageTests.Screen());
        var store = app.Get<StateStore>();
        Pick(page, SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.SlabStrip));
        // The Reinforcement page builds this editor once the section is a slab.
        var slab = new SlabReinforcementViewModel(store, app.Get<IDesignCheckRunProvider>(), app.Get<ICoordinateConventionSource>(), app.Get<ICoverAdequacyService>());
        var bottom = slab.Layers.Single(l => l.Face == SlabFace.Bottom);
        bottom.DiameterText = "12";
        bottom.Spacing = 150;
        // π · 12² / 4 · 1000 / 150 = 754 mm²/m.
        Assert.Equal(Math.PI * 144 / 4 * 1000 / 150, bottom.AsPerMetre, 6);
        forces.DesignForces.AddDesignForceCommand.Execute().Subscribe();
        forces.DesignForces.SelectedLoadCombination!.Mx_kNm = 30;
        // The rows come in the run's order: these are on the page once its maximum bar spacing row is.
        DesignCheckType[] slabRows = [DesignCheckType.UlsBending, DesignCheckType.DetailingReinforcement, DesignCheckType.DetailingBarSpacing, DesignCheckType.DetailingSlabMaxSpacing];
        List<(DesignCheckType, DesignCheckStatus, RowUtilization)> Slab(ResultsViewModel results)
            => [.. Rows(results, DesignCheckType.DetailingSlabMaxSpacing).Where(r => slabRows.Contains(r.Item1))];
        var results = Results(app);
        var rows = Slab(results);
        Assert.All(rows, r => Assert.Equal(DesignCheckStatus.Pass, r.Item2));
        // The top face's Ø16 at 200 mm against s_max,slabs = min(2h, 250) = 250 mm where the moment is greatest.
        Assert.Equal(200d / 250, Assert.IsType<RowUtilization.Measured>(rows.Single(r => r.Item1 == DesignCheckType.DetailingSlabMaxSpacing).Item3).Ratio, 6);

        using var reopened = new SectionApp();
        reopened.Get<StateStore>().LoadState(SavedAndOpened(store, "slab.asproj"), new SessionOrigin.OpenedFile("slab.asproj"));
        Assert.Equal(store.CurrentState.SlabReinforcement.Layers, reopened.Get<StateStore>().CurrentState.SlabReinforcement.Layers);
        Agree(() => Slab(results), Slab, Results(reopened));
    }

    /// <summary>
    /// A DXF drawn away from the origin (an L with a circular hole, two Ø16 circles on layer BARS and an open line inside),
    /// imported from the page's picker through the file dialog: the refused line is previewed on the section's own origin,
    /// the rings answered as bars, and the L becomes the section in force with its two bars.
    /// </summary>
    [Fact]
    public void ADrawingImportedFromThePageBecomesTheSectionInForce()
    {
        var dxf = new System.Text.StringBuilder("0\nSECTION\n2\nHEADER\n9\n$INSUNITS\n70\n4\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n");
        void Entity(string kind, string handle, string layer, string groups) => dxf.Append($"0\n{kind}\n5\n{handle}\n8\n{layer}\n{groups}");
        string Corners(params (int X, int Y)[] at) => string.Concat(at.Select(c => $"10\n{c.X + 1000}\n20\n{c.Y + 2000}\n"));
        Entity("LWPOLYLINE", "A1", "CONCRETE", "90\n6\n70\n1\n" + Corners((0, 0), (300, 0), (300, 200), (150, 200), (150, 500), (0, 500)));
        Entity("CIRCLE", "A2", "CONCRETE", "10\n1075\n20\n2350\n30\n0\n40\n25\n");
        Entity("LWPOLYLINE", "A3", "CONCRETE", "90\n3\n70\n0\n" + Corners((20, 20), (100, 20), (100, 100)));
        foreach (var (handle, x) in new[] { ("B1", 1050), ("B2", 1250) })
            Entity("CIRCLE", handle, "BARS", $"10\n{x}\n20\n2050\n30\n0\n40\n8\n");
        var path = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, "l.dxf");
        File.WriteAllText(path, dxf.Append("0\nENDSEC\n0\nEOF\n").ToString());
        using var app = new SectionApp(services => services.AddSingleton<IFileDialogService>(new OpenDialog(path)));
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var import = page.Import!;

        page.Picker.OpenWindowCommand.Execute().Subscribe();
        page.Picker.ImportDrawingCommand.Execute().Subscribe();
        import.BrowseCommand.Execute().Subscribe();
        Assert.Equal([(20d, 20d), (100d, 20d), (100d, 100d)], Assert.Single(import.RefusedGhosts).Points.Select(p => (p.X, p.Y)));
        Assert.False(import.CanChooseFit);
        Assert.Single(import.RingGroups).Declaration = new RingDeclaration.Bars();
        import.ImportCommand.Execute().Subscribe();

        // 105 000 mm² for the L less the hole of radius 25 (the reader keeps a circle's own area).
        var store = app.Get<StateStore>();
        Assert.Equal(105000 - Math.PI * 25 * 25, store.CurrentState.Geometry.Area_mm2, 6);
        Assert.Equal([(50d, 50d), (250d, 50d)], store.CurrentState.Reinforcement.Bars.Select(b => (b.X, b.Y)));
    }

    private sealed class OpenDialog(string path) : IFileDialogService
    {
        public string? ShowOpenDialog(string filter, string windowTitle = "Open") => path;
        public string? ShowSaveDialog(string filter, string windowTitle = "Save As", string? initialFileName = null, string? initialDirectory = null) => null;
    }

    /// <summary>The project as Open reads the file Save writes for the state in <paramref name="store"/>.</summary>
    private static ApplicationState SavedAndOpened(StateStore store, string name)
    {
        var path = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME")!, name);
        File.WriteAllText(path, JsonMigrator.Serialize(new ProjectFile { State = store.CurrentState }, ProjectFileJson.Options));
        var read = ProjectFileReader.Open(File.ReadAllText(path), DesignCodeState.Empty, ConcreteRateSeed.SwedishDefault);
        return Assert.IsType<ProjectFileRead.Opened>(read).State;
    }

    private static ResultsViewModel Results(SectionApp app) => app.Get<Func<IScreen, ResultsViewModel>>()(new PageTests.Screen());

    /// <summary>
    /// The reopened project's page shows the rows the first page shows. Either page can show for a moment an answer
    /// computed before its last input settled (two rows of the L's), so the two are compared once they agree or a minute
    /// has passed.
    /// </summary>
    private static void Agree<T>(Func<List<T>> first, Func<ResultsViewModel, List<T>> rows, ResultsViewModel reopened)
    {
        SpinWait.SpinUntil(() => first().SequenceEqual(rows(reopened)), TimeSpan.FromMinutes(1));
        Assert.Equal(first(), rows(reopened));
    }

    /// <summary>
    /// The Results page's rows once the run has ended and its bending row (or the row <paramref name="computed"/> names) is
    /// computed. The page turns its busy flag off before it lays the run's rows one after another, on the run's thread here:
    /// the rows are taken when two reads a moment apart agree (a read the page's update cut short counts as none).
    /// </summary>
    internal static List<(DesignCheckType, DesignCheckStatus, RowUtilization)> Rows(ResultsViewModel results, DesignCheckType computed = DesignCheckType.UlsBending)
    {
        List<(DesignCheckType, DesignCheckStatus, RowUtilization)>? seen = null;
        Assert.True(SpinWait.SpinUntil(() =>
        {
            try
            {
                return Read();
            }
            catch (InvalidOperationException)
            {
                seen = null;
                return false;
            }
        }, TimeSpan.FromMinutes(1)), results.AnalysisErrorMessage);
        return seen!;

        bool Read()
        {
            if (results.IsInFlight || !results.AllChecks.Any(r => r.CheckType == computed && r.Status != DesignCheckStatus.NotCalculated))
                return false;
            List<(DesignCheckType, DesignCheckStatus, RowUtilization)> read = [.. results.AllChecks.Select(r => (r.CheckType, r.Status, r.Utilization))];
            var settled = seen is not null && read.SequenceEqual(seen);
            seen = read;
            Thread.Sleep(100);
            return settled;
        }
    }

    /// <summary>The rectangle's corners made an L: one corner moved, two added after it.</summary>
    private static void CutTheL(CoordinateTableViewModel table)
    {
        table.Rows[1].Y_mm = 200;
        table.SelectedRow = table.Rows[1];
        Add(table, 150, 200);
        Add(table, 150, 500);
    }

    private static void Add(CoordinateTableViewModel table, double x, double y)
    {
        table.AddPointCommand.Execute().Subscribe();
        table.SelectedRow!.X_mm = x;
        table.SelectedRow.Y_mm = y;
    }

    /// <summary>
    /// Rows refused in one opening of the picker (a bow-tie) and closed without Use are gone at the next
    /// opening, which shows the corners of the section in force.
    /// </summary>
    [Fact]
    public void EachOpeningOfThePickerStartsTheOutlineFromTheSectionInForce()
    {
        using var app = new SectionApp();
        var page = app.Get<Func<IScreen, GeometryViewModel>>()(new PageTests.Screen());
        var table = page.Picker.Boundary.OutlineTable;
        Pick(page, SectionCatalog.ParametricChoices.Single(c => c.Shape == SectionShape.CustomOutline));

        string Corners() => string.Join(" ", table.Rows.Select(r => $"{r.X_mm},{r.Y_mm}"));

        page.Picker.OpenWindowCommand.Execute().Subscribe();
        var inForce = Corners();
        // The second and third corners swap places: the rectangle becomes a bow-tie.
        var (b, c) = (table.Rows[1].Corner, table.Rows[2].Corner);
        (table.Rows[1].X_mm, table.Rows[1].Y_mm, table.Rows[2].X_mm, table.Rows[2].Y_mm) = (c.X_mm, c.Y_mm, b.X_mm, b.Y_mm);
        Assert.NotNull(table.Refusal);
        page.Picker.CancelCommand.Execute().Subscribe();

        page.Picker.OpenWindowCommand.Execute().Subscribe();
        Assert.Equal(inForce, Corners());
    }

    /// <summary>Picks through the page's picker as a user does, with any edit made before Use, then waits for the page's properties.</summary>
    private static void Pick(GeometryViewModel page, SectionChoice choice, Action? edit = null)
    {
        page.Picker.OpenWindowCommand.Execute().Subscribe();
        page.Picker.HighlightCommand.Execute(choice).Subscribe();
        edit?.Invoke();
        page.Picker.UseHighlightedCommand.Execute(Unit.Default).Subscribe();
        var deadline = DateTime.UtcNow.AddMinutes(1);
        // The page settles once no properties run is in flight and it shows the section's values.
        while (page.ArePropertiesInFlight || (page.IxxText == "" && page.SectionPropertiesError is null))
        {
            if (DateTime.UtcNow > deadline) throw new TimeoutException("The section properties did not settle.");
            Thread.Sleep(20);
        }
    }
}
