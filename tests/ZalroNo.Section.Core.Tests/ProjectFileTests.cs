/*
 * Round-trip tests for .asproj project files. The state is serialised with JsonMigrator and the
 * project JSON options, written to a temp file, read back through ProjectFileReader with an empty
 * design code and the Swedish concrete rate seed, and loaded into a store from a separate service
 * composition. The tests check that geometry, design hash, bar pattern, bars and design check rows
 * survive the trip.
 */
using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Tests;

public sealed class ProjectFileTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("section-core-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void ANewProjectEditedThroughTheStoreIsSavedToAnAsprojFileAndOpensAgainAsEdited()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        // The default state's rectangle is 300 × 500, the size the comment below changes.
        store.LoadState(ApplicationState.CreateDefault(), new SessionOrigin.NewProject());

        // The new project's rectangle (300 × 500) is made 400 × 650.
        store.DispatchImmediate(EditDescriptors.AssistantSetRectangularDimensions(),
            s => s.WithGeometry(RectangularGeometryState.Create(400, 650)));

        // Saved as the shell saves it: the project file's JSON, written to an .asproj file.
        var path = Path.Combine(_dir, "beam.asproj");
        // The state is wrapped in a ProjectFile before serialising, the same way SavedAndOpened
        // does it.
        File.WriteAllText(path, JsonMigrator.Serialize(new ProjectFile { State = store.CurrentState }, ProjectFileJson.Options));
        store.CurrentFilePath = path;
        store.MarkAsSaved();

        // Opened in a fresh composition.
        using var reopened = SectionCore.Compose();
        var second = reopened.GetRequiredService<StateStore>();
        var read = ProjectFileReader.Open(File.ReadAllText(path), DesignCodeState.Empty, ConcreteRateSeed.SwedishDefault);
        var opened = Assert.IsType<ProjectFileRead.Opened>(read);
        second.LoadState(opened.State, new SessionOrigin.OpenedFile(Path.GetFileName(path)));

        var geometry = Assert.IsType<RectangularGeometryState>(second.CurrentState.Geometry);
        Assert.Equal((400d, 650d), (geometry.Width, geometry.Height));
        // Equal design hashes mean the whole design state, not just the geometry, read back the
        // same.
        Assert.Equal(store.CurrentState.ComputeDesignHash(), second.CurrentState.ComputeDesignHash());
    }

    [Fact]
    public void ANewProjectSavedAndOpenedAgainHasItsPatternBarsAndDesignRows()
    {
        using var services = SectionCore.Compose();
        var store = services.GetRequiredService<StateStore>();
        // What New loads: the seeded beam with its four-corner bar pattern.
        store.LoadState(RememberedLayoutSeeder.SeedFreshProject(), new SessionOrigin.NewProject());
        // A design force entered as the Forces page enters one, so the design checks run.
        store.DispatchImmediate(EditDescriptors.AddDesignForce(), s => s with
        {
            LoadCombinations = s.LoadCombinations.AddLoadCombination(s.LoadCombinations.NewDesignForce() with { Mx_kNm = 80 }),
        });
        // The check rows come from the first composition after the force is added, for comparison
        // with the reopened project's rows.
        var rows = SectionCore.Answer(services.GetRequiredService<IDesignCheckRunProvider>().Results).Results;

        using var reopened = SectionCore.Compose();
        var second = reopened.GetRequiredService<StateStore>();
        second.LoadState(SavedAndOpened(store.CurrentState), new SessionOrigin.OpenedFile("beam.asproj"));

        Assert.IsType<ReinforcementLayout.Pattern>(second.CurrentState.Reinforcement.Layout);
        Assert.Equal(store.CurrentState.Reinforcement.Bars.Select(b => (b.X, b.Y, b.Diameter)),
            second.CurrentState.Reinforcement.Bars.Select(b => (b.X, b.Y, b.Diameter)));
        // Four bars of 16 mm, compared to six decimal places.
        Assert.Equal(4 * SectionCore.Bar16_mm2, second.CurrentState.Reinforcement.TotalBarArea_mm2, 6);
        var reopenedRows = SectionCore.Answer(reopened.GetRequiredService<IDesignCheckRunProvider>().Results).Results;
        Assert.NotEmpty(rows);
        // Check type, status and utilisation are compared row by row in the same order.
        Assert.Equal(rows.Select(r => (r.CheckType, r.Status, r.Utilization)),
            reopenedRows.Select(r => (r.CheckType, r.Status, r.Utilization)));
    }

    [Fact]
    public void AnExplicitBarsProjectIsReadBackAsItWasWritten()
    {
        var written = SectionCore.RectangularReinforced();
        // Explicit bars are compared as whole values, not only by position and diameter.
        Assert.Equal(written.Reinforcement.Bars, SavedAndOpened(written).Reinforcement.Bars);
    }

    /// <summary>The state written as Save writes it and read back as Open reads it.</summary>
    private ApplicationState SavedAndOpened(ApplicationState state)
    {
        // Every call writes to the same path, overwriting the file from the previous call.
        var path = Path.Combine(_dir, "beam.asproj");
        File.WriteAllText(path, JsonMigrator.Serialize(new ProjectFile { State = state }, ProjectFileJson.Options));
        var read = ProjectFileReader.Open(File.ReadAllText(path), DesignCodeState.Empty, ConcreteRateSeed.SwedishDefault);
        return Assert.IsType<ProjectFileRead.Opened>(read).State;
    }
}
