// Stand-in for the Weingartner.Json.Migration package, which is not served here.
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Weingartner.Json.Migration;

/// <summary>
/// Json.NET converter for [Migratable] types: stored data is migrated to the current version
/// before it is deserialized, and written data carries the current version.
/// </summary>
public class MigrationConverter : JsonConverter
{
    private static readonly ConcurrentDictionary<Type, bool> Migratable = new();

    // The type handed back to the serializer for plain (de)serialization; CanConvert declines it
    // once so the converter does not run again on the same object.
    [ThreadStatic] private static Type? _reentryType;

    private readonly IMigrateData<JToken> _migrator;

    public MigrationConverter(IMigrateData<JToken> migrator)
    {
        _migrator = migrator;
    }

    public override bool CanConvert(Type objectType)
    {
        if (_reentryType == objectType)
        {
            _reentryType = null;
            return false;
        }

        return Migratable.GetOrAdd(objectType, static t =>
        {
            for (var current = t; current is not null; current = current.BaseType)
            {
                if (current.IsDefined(typeof(MigratableAttribute), false))
                {
                    return true;
                }
            }

            return false;
        });
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var data = _migrator.TryMigrate(JToken.ReadFrom(reader), objectType, serializer);
        return WithoutReentry(objectType, () => serializer.Deserialize(data.CreateReader(), objectType));
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is null)
        {
            writer.WriteNull();
            return;
        }

        var type = value.GetType();
        var data = WithoutReentry(type, () => JToken.FromObject(value, serializer));
        _migrator.SetVersion(data, type).WriteTo(writer);
    }

    private static T WithoutReentry<T>(Type objectType, Func<T> action)
    {
        var outer = _reentryType;
        _reentryType = objectType;
        try
        {
            return action();
        }
        finally
        {
            _reentryType = outer;
        }
    }
}
