using Microsoft.Extensions.DependencyInjection;
using ZalroNo.Persistence;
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
        store.LoadState(ApplicationState.CreateDefault(), new SessionOrigin.NewProject());

        // The new project's rectangle (300 × 500) is made 400 × 650.
        store.DispatchImmediate(EditDescriptors.AssistantSetRectangularDimensions(),
            s => s.WithGeometry(RectangularGeometryState.Create(400, 650)));

        // Saved as the shell saves it: the project file's JSON, written to an .asproj file.
        var path = Path.Combine(_dir, "beam.asproj");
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
        Assert.Equal(store.CurrentState.ComputeDesignHash(), second.CurrentState.ComputeDesignHash());
    }
}
