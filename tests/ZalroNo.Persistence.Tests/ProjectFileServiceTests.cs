/*
 * Tests for the generic project file service using a sample project type marked as version 3,
 * which carries private static Migrate_2 and Migrate_3 steps. Loading a version 1 file must run
 * both steps in order, saving must stamp the current version, and future, empty or malformed files
 * must throw ProjectFileException with a telling message.
 */
using System.Text.Json.Nodes;

namespace ZalroNo.Persistence.Tests;

/// <summary>
/// Version 3 is the current version: files at 3 load without migration, and a file at 4 is refused
/// as newer than supported.
/// </summary>
[Migratable(3)]
public sealed class SampleProject
{
    public string Name { get; set; } = "";
    public double SpanMetres { get; set; }

    // Version 2 renamed "title" to "name".
    private static JsonNode Migrate_2(JsonNode data)
    {
        data["name"] = data["title"]!.GetValue<string>();
        data.AsObject().Remove("title");
        return data;
    }

    // Version 3 stores the span in metres instead of millimetres.
    private static JsonNode Migrate_3(JsonNode data)
    {
        // Millimetres to metres: 7250 / 1000 = 7.25.
        data["spanMetres"] = data["spanMm"]!.GetValue<double>() / 1000;
        data.AsObject().Remove("spanMm");
        return data;
    }
}

public class ProjectFileServiceTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("persist-tests").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task LoadMigratesAVersion1FileAndSaveWritesTheCurrentVersion()
    {
        var service = new ProjectFileService<SampleProject>(".sproj", "Sample|*.sproj");
        var oldFile = Path.Combine(_dir, "old.sproj");
        // A version 1 file in the old shape, with "title" and "spanMm", so both steps are needed.
        await File.WriteAllTextAsync(oldFile, """{ "version": 1, "title": "Beam A", "spanMm": 7250 }""");

        var loaded = await service.LoadAsync(oldFile);

        // Migrate_2 then Migrate_3: 7250 mm / 1000 = 7.25 m.
        Assert.Equal("Beam A", loaded.Name);
        Assert.Equal(7.25, loaded.SpanMetres);

        var newFile = Path.Combine(_dir, "new.sproj");
        await service.SaveAsync(loaded, newFile);
        var saved = JsonNode.Parse(await File.ReadAllTextAsync(newFile))!;
        // The saved file is stamped 3, so reloading it runs no migration and the span stays 7.25.
        Assert.Equal(3, saved["version"]!.GetValue<int>());
        var reread = await service.LoadAsync(newFile);
        Assert.Equal(7.25, reread.SpanMetres);
    }

    [Theory]
    [InlineData("""{ "version": 4, "name": "x" }""", "newer than supported")]
    [InlineData("   ", "empty")]
    [InlineData("{ not json", "Invalid project file format")]
    public async Task LoadRefusesFutureEmptyAndBrokenFiles(string content, string message)
    {
        var service = new ProjectFileService<SampleProject>(".sproj", "Sample|*.sproj");
        var file = Path.Combine(_dir, "bad.sproj");
        await File.WriteAllTextAsync(file, content);

        var ex = await Assert.ThrowsAsync<ProjectFileException>(() => service.LoadAsync(file));
        Assert.Contains(message, ex.Message);
    }
}
