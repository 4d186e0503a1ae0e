// Stand-in for the Weingartner.Json.Migration package, which is not served here.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Weingartner.Json.Migration;

/// <summary>
/// Runs the static Migrate_N methods of a [Migratable] type and of its [Migratable] base types.
/// The stored data holds one version for the whole object: step N of a base type runs before
/// step N of the derived type, and the current version is the highest N in the chain.
/// </summary>
public class HashBasedDataMigrator<TData> : IMigrateData<TData>
{
    private static readonly Regex MigrationName = new(@"^Migrate_(\d+)$", RegexOptions.CultureInvariant);
    private static readonly ConcurrentDictionary<Type, (int Version, MethodInfo[] Steps)> Migrations = new();

    private readonly IVersionUpdater<TData> _versionUpdater;

    public HashBasedDataMigrator(IVersionUpdater<TData> versionUpdater)
    {
        _versionUpdater = versionUpdater;
    }

    public TData TryMigrate(TData serializedData, Type unserializedDataType, JsonSerializer serializer)
    {
        // Null and non-object data, and a "$ref" to an object read earlier, carry no version.
        if (serializedData is not JObject jObject || jObject.ContainsKey("$ref"))
        {
            return serializedData;
        }

        var (currentVersion, steps) = GetMigrations(unserializedDataType);
        var version = _versionUpdater.GetVersion(serializedData);
        object data = serializedData!;
        foreach (var step in steps)
        {
            if (StepNumber(step) <= version)
            {
                continue;
            }

            try
            {
                data = step.Invoke(null, [data, serializer])!;
            }
            catch (TargetInvocationException e) when (e.InnerException is not null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        return version >= currentVersion
            ? (TData)data
            : _versionUpdater.SetVersion((TData)data, currentVersion);
    }

    public TData SetVersion(TData serializedData, Type unserializedDataType)
    {
        if (serializedData is not JObject)
        {
            return serializedData;
        }

        return _versionUpdater.SetVersion(serializedData, GetMigrations(unserializedDataType).Version);
    }

    private static int StepNumber(MethodInfo step) => int.Parse(MigrationName.Match(step.Name).Groups[1].Value);

    private static (int Version, MethodInfo[] Steps) GetMigrations(Type type) =>
        Migrations.GetOrAdd(type, static t =>
        {
            var chain = new List<Type>();
            for (var current = t; current is not null; current = current.BaseType)
            {
                if (current.IsDefined(typeof(MigratableAttribute), false))
                {
                    chain.Insert(0, current);
                }
            }

            // Ordered by step number, then from the base type down to the derived type.
            var steps = chain
                .SelectMany((declaringType, depth) => declaringType
                    .GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => MigrationName.IsMatch(m.Name))
                    .Select(m => (Method: m, Depth: depth)))
                .OrderBy(s => StepNumber(s.Method))
                .ThenBy(s => s.Depth)
                .Select(s => s.Method)
                .ToArray();
            return (steps.Length == 0 ? 0 : steps.Max(StepNumber), steps);
        });
}
