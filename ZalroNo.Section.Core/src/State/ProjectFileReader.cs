using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services.Design;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// Opens the text of a project file: checks its schema version, migrates and reads it, and fills in
/// what a file written before the fact does not state — the design code, and the concrete rates
/// a file from before the rate table carries none of — and what no file states: a pattern's bars,
/// laid out again for the read section.
/// </summary>
public static class ProjectFileReader
{
    /// <param name="json">The file's text.</param>
    /// <param name="designCode">The design code a file that states none is read under.</param>
    /// <param name="ratesBeforeTheRateTable">The rates a file from before the rate table gets.</param>
    public static ProjectFileRead Open(string json, DesignCodeState designCode, ConcreteRateSeed ratesBeforeTheRateTable)
    {
        JsonObject document;
        try
        {
            if (JsonNode.Parse(json) is not JsonObject parsed)
            {
                return ProjectFileRefusalCopy.NotAProject("The file holds no project.");
            }

            document = parsed;
        }
        catch (JsonException ex)
        {
            return ProjectFileRefusalCopy.NotAProject(ex.Message);
        }

        var fileVersion = document["version"] is JsonValue version && version.TryGetValue<int>(out var v) ? v : 0;
        if (fileVersion > ProjectFile.CurrentSchemaVersion)
        {
            return ProjectFileRefusalCopy.Newer(fileVersion, ProjectFile.CurrentSchemaVersion);
        }

        if (fileVersion < ProjectFile.MinSupportedVersion)
        {
            return ProjectFileRefusalCopy.Older(fileVersion, ProjectFile.MinSupportedVersion);
        }

        // Read off the file as written, before any migration fills them in.
        var statesDesignCode = document["state"]?["designCode"] is not null;
        var carriesRates = document["state"]?["concreteRates"] is not null;

        ProjectFile file;
        try
        {
            file = JsonMigrator.Deserialize<ProjectFile>(json, ProjectFileJson.Options);
        }
        catch (TargetInvocationException ex) when (ex.InnerException is not null)
        {
            return ProjectFileRefusalCopy.Unreadable(ex.InnerException.Message);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or NotSupportedException or FormatException or ArgumentException)
        {
            return ProjectFileRefusalCopy.Unreadable(ex.Message);
        }

        var state = file.State;
        if (!statesDesignCode)
        {
            state = state.WithDesignCode(designCode);
        }

        if (!carriesRates)
        {
            state = state with { ConcreteRates = ratesBeforeTheRateTable.TableFor(state.Concrete.Grade.Name) };
        }

        state = state with { Reinforcement = PatternLayoutProjection.Relaid(state.Reinforcement, state.Geometry) };
        return new ProjectFileRead.Opened(state, fileVersion);
    }

    /// <summary>The refusal for a file that could not be read from disk at all.</summary>
    public static ProjectFileRead.Refused ReadFailed(string filePath, IOException exception) =>
        ProjectFileRefusalCopy.ReadFailed(Path.GetFileName(filePath), exception.Message);
}
