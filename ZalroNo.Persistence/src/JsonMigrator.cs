/*
 * Converts project objects to and from JSON text, keeping a schema version number in a top-level
 * "version" property. The target type's [Migratable] attribute supplies the current version.
 * Deserialize parses the text to a JsonNode and reads the file's version. It then calls the type's
 * static Migrate_N methods one step at a time up to the current version, and only then binds the
 * node to the type. Serialize stamps the current version after serializing, and CheckCompatibility
 * only compares versions, without migrating, so callers can test a file first.
 */
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ZalroNo.Persistence;

/// <summary>
/// Handles JSON serialization with protocol buffer-style version migration.
/// </summary>
public static class JsonMigrator
{
    /// <summary>
    /// Key of the version property on the root object. It is set directly on the node, so no naming
    /// policy renames it.
    /// </summary>
    private const string VersionPropertyName = "version";

    /// <summary>
    /// Default JSON serialization options for project files.
    /// </summary>
    public static JsonSerializerOptions DefaultOptions { get; } = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        WriteIndented = true
    };

    /// <summary>
    /// Deserializes JSON to an object, applying migrations as needed.
    /// </summary>
    public static T Deserialize<T>(string json, JsonSerializerOptions? options = null) where T : class
    {
        var type = typeof(T);
        // Throws when the type has no [Migratable] attribute. ProjectFileService recognises this
        // error by the word Migratable in the message.
        var attr = type.GetCustomAttribute<MigratableAttribute>()
            ?? throw new InvalidOperationException($"Type {type.Name} must have [Migratable] attribute for migration support");

        // JsonNode.Parse returns null for the literal null, which is turned into a JsonException
        // here. Malformed text throws JsonException from Parse itself.
        var node = JsonNode.Parse(json) ?? throw new JsonException("Failed to parse JSON");
        // A root with no version property counts as version 0, so such data goes through every
        // migration starting at Migrate_1.
        var fileVersion = GetVersion(node);
        var targetVersion = attr.CurrentVersion;

        // Check for future versions
        if (fileVersion > targetVersion)
        {
            // A newer file is rejected before any binding, since migrations only step upward.
            throw new JsonException(
                $"File version {fileVersion} is newer than supported version {targetVersion}. " +
                "Please update the application to open this file.");
        }

        // Apply migrations sequentially
        for (var v = fileVersion + 1; v <= targetVersion; v++)
        {
            // Each step receives the previous step's output. Example: file version 1 and
            // CurrentVersion 3 look up Migrate_2 and then Migrate_3. If a method is missing, the
            // node passes through that step unchanged.
            node = ApplyMigration(type, node, v);
        }

        // Set version to current before deserializing
        node[VersionPropertyName] = targetVersion;

        // With no options given, DefaultOptions applies: camelCase names, matched
        // case-insensitively.
        var opts = options ?? DefaultOptions;
        return node.Deserialize<T>(opts)
            ?? throw new JsonException("Deserialization returned null");
    }

    /// <summary>
    /// Serializes an object to JSON with version embedding.
    /// </summary>
    public static string Serialize<T>(T value, JsonSerializerOptions? options = null) where T : class
    {
        var type = typeof(T);
        var attr = type.GetCustomAttribute<MigratableAttribute>()
            ?? throw new InvalidOperationException($"Type {type.Name} must have [Migratable] attribute for migration support");

        var opts = options ?? DefaultOptions;
        // Serializing to a node first lets the version property be added, or overwritten, before
        // the text is produced.
        var node = JsonSerializer.SerializeToNode(value, opts)
            ?? throw new JsonException("Serialization returned null");

        // Always write current version
        node[VersionPropertyName] = attr.CurrentVersion;

        // Writing with the same options keeps their WriteIndented setting.
        return node.ToJsonString(opts);
    }

    private static int GetVersion(JsonNode node)
    {
        var versionNode = node[VersionPropertyName];
        // A version value that cannot be read as an int makes GetValue throw. Deserialize lets
        // this propagate, and CheckCompatibility turns it into a result.
        return versionNode == null ? 0 : versionNode.GetValue<int>();
    }

    private static JsonNode ApplyMigration(Type targetType, JsonNode node, int toVersion)
    {
        // The method is looked up by name as a public or non-public static method on the target
        // type. For example, reaching version 2 looks for Migrate_2. If several overloads share
        // that name, GetMethod throws AmbiguousMatchException.
        var methodName = $"Migrate_{toVersion}";
        var method = targetType.GetMethod(
            methodName,
            BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

        if (method == null)
        {
            // No migration method needed - just update version
            return node;
        }

        // Validate method signature
        var parameters = method.GetParameters();
        // A method found with the wrong parameter list or return type is an error, not a skipped
        // step.
        if (parameters.Length != 1 || parameters[0].ParameterType != typeof(JsonNode))
        {
            throw new InvalidOperationException(
                $"Migration method {methodName} must have signature: static JsonNode {methodName}(JsonNode data)");
        }

        if (method.ReturnType != typeof(JsonNode))
        {
            throw new InvalidOperationException(
                $"Migration method {methodName} must return JsonNode");
        }

        // The method is invoked statically with the current node, and the node it returns replaces
        // that node. A null result, or one that is not a JsonNode, throws.
        return method.Invoke(null, [node]) as JsonNode
            ?? throw new InvalidOperationException($"Migration method {methodName} returned null");
    }

    /// <summary>
    /// Checks if a JSON string can be migrated to the target type's current version.
    /// </summary>
    public static MigrationCompatibility CheckCompatibility<T>(string json) where T : class
    {
        // Every failure, including malformed JSON or a non-integer version, becomes an
        // incompatible result instead of an exception. Versions are 0 where they are not known.
        try
        {
            var type = typeof(T);
            var attr = type.GetCustomAttribute<MigratableAttribute>();
            if (attr == null)
            {
                return new MigrationCompatibility(false, 0, 0, "Type lacks [Migratable] attribute");
            }

            var node = JsonNode.Parse(json);
            if (node == null)
            {
                return new MigrationCompatibility(false, 0, attr.CurrentVersion, "Invalid JSON");
            }

            var fileVersion = GetVersion(node);
            var targetVersion = attr.CurrentVersion;

            if (fileVersion > targetVersion)
            {
                return new MigrationCompatibility(
                    false,
                    fileVersion,
                    targetVersion,
                    $"File version {fileVersion} is newer than supported version {targetVersion}");
            }

            // Compatible only means the file version is not ahead of the current one. Migration
            // methods are neither looked up nor run here, so Deserialize can still fail for a file
            // reported compatible.
            return new MigrationCompatibility(true, fileVersion, targetVersion, null);
        }
        catch (Exception ex)
        {
            return new MigrationCompatibility(false, 0, 0, ex.Message);
        }
    }
}

/// <summary>
/// Result of checking migration compatibility.
/// </summary>
public record MigrationCompatibility(
    bool IsCompatible,
    int FileVersion,
    int TargetVersion,
    string? ErrorMessage);
