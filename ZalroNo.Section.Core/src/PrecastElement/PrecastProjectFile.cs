using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Persistence;
using ZalroNo.Section.Core.Services.Design;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.PrecastElement;

/// <summary>
/// The on-disk form of a Precast Element project: a versioned JSON envelope over the
/// whole <see cref="PrecastProject"/> record. A file that lists a member twice is
/// refused as damaged.
/// </summary>
public static class PrecastProjectFile
{
    /// <summary>The conventional extension for a Precast Element project file.</summary>
    public const string Extension = ".aspe";

    /// <summary>The dialog filter for the <c>.aspe</c> extension.</summary>
    public const string DialogFilter =
        "ZalroNo Precast Element Project (*.aspe)|*.aspe|All files (*.*)|*.*";

    /// <summary>The schema version this build writes, and the version older files migrate forward to.</summary>
    public static int CurrentSchemaVersion { get; } = typeof(PrecastProject)
        .GetCustomAttributes(typeof(MigratableAttribute), false)
        .Cast<MigratableAttribute>()
        .Single()
        .CurrentVersion;

    /// <summary>
    /// The first schema version that states outright whether the strand cover and
    /// spacing checks are made on a project. Files at earlier versions take the
    /// answer from this computer's own standard file.
    /// </summary>
    public const int StrandCoverAndSpacingInTheFile = 33;

    /// <summary>The project as the JSON document that holds it, at the current schema version.</summary>
    /// <param name="project">the project to write; never null.</param>
    public static string Write(PrecastProject project)
    {
        // Uses the same options as Read, so the prestressing state's transfer basis is left out
        // both when writing and when reading.
        return JsonMigrator.Serialize(project, PrecastProjectJson.Options);
    }

    /// <summary>
    /// A project read back from its JSON file: whether the strand cover and spacing
    /// checks are made on it, as the file holds that, or as this computer's own
    /// standard file had it where the file does not say; or the reason the file was
    /// refused; never null.
    /// </summary>
    /// <param name="json">the JSON document content; never null.</param>
    /// <param name="thisComputerHad">the software's own standard file's answer, used only where the file does not say; null counts as not checked.</param>
    public static PrecastProjectRead Read(
        string json,
        StrandDetailing? thisComputerHad = null)
    {
        // Only the version is read at first. A newer or unversioned file is refused before a full
        // deserialization against this build's record shape is tried.
        int? version;
        try
        {
            var node = JsonNode.Parse(json);
            // A null document, a missing "version" key or a JSON null all give null here. A
            // version that is not an integer, or a root that is not an object, throws and is
            // caught below.
            version = node?["version"]?.GetValue<int>();
        }
        catch (Exception exception) when (
            exception is JsonException or InvalidOperationException or FormatException)
        {
            return new PrecastProjectRead.Refused(
                "The file is not a Precast Element project: " + exception.Message);
        }

        if (version is not { } schemaVersion)
        {
            return new PrecastProjectRead.Refused(
                "The file is not a Precast Element project: it states no schema version.");
        }

        // Only versions above the current one stop here. Equal and older ones go on to
        // deserialization.
        if (schemaVersion > CurrentSchemaVersion)
        {
            return new PrecastProjectRead.Refused(
                $"The project was saved by a newer build (schema {schemaVersion}); " +
                $"this build reads up to schema {CurrentSchemaVersion}.");
        }

        // schemaVersion is the version the file stated, not the current one. At 32 or below, the
        // file's ChecksStrandCoverAndSpacing is replaced: it is true only when thisComputerHad is
        // Checked, and null or any other value gives false. At 33 or above, the file's own value
        // stands.
        try
        {
            var read = JsonMigrator.Deserialize<PrecastProject>(json, PrecastProjectJson.Options);

            // A project with no members is not a project.
            if (read.Members.IsEmpty)
            {
                return new PrecastProjectRead.Refused("The project holds no members.");
            }

            // A member is listed once and only once inside one project.
            if (read.Members
                .GroupBy(member => member.Id)
                .FirstOrDefault(same => same.Count() > 1) is { } twice)
            {
                // GroupBy keeps first-occurrence order, so the duplicate named is the first Id in
                // list order that recurs.
                return new PrecastProjectRead.Refused(
                    $"The project holds member {twice.Key} twice.");
            }

            // No file states a pattern's bars: each member's own and end bars are laid out again for its section.
            read = read with { Members = [.. read.Members.Select(member => member with { Section = PatternBarsRelaid(member.Section) })] };

            // A file written before the check was a choice states no answer: it is
            // given this computer's own standard file's answer.
            return new PrecastProjectRead.Opened(
                schemaVersion < StrandCoverAndSpacingInTheFile
                    ? read with
                    {
                        ChecksStrandCoverAndSpacing = thisComputerHad is StrandDetailing.Checked,
                    }
                    : read,
                schemaVersion);
        }
        catch (Exception exception) when (
            exception is JsonException or ArgumentException or InvalidOperationException or NotSupportedException)
        {
            // By this point the file parsed and stated an acceptable version. This message
            // therefore covers content that does not fit the project record.
            return new PrecastProjectRead.Refused(
                "The project could not be read: " + exception.Message);
        }
    }

    private static PrecastSection PatternBarsRelaid(PrecastSection section) => section with
    {
        Reinforcement = PatternLayoutProjection.Relaid(section.Reinforcement, section.Geometry),
        LeftEndBars = section.LeftEndBars is { } left ? left with { Reinforcement = PatternLayoutProjection.Relaid(left.Reinforcement, section.Geometry) } : null,
        RightEndBars = section.RightEndBars is { } right ? right with { Reinforcement = PatternLayoutProjection.Relaid(right.Reinforcement, section.Geometry) } : null,
    };
}
