// Stand-in for the Weingartner.Json.Migration package, which is not served here.
using Newtonsoft.Json;

namespace Weingartner.Json.Migration;

/// <summary>
/// Brings serialized data of a [Migratable] type up to the type's current version.
/// </summary>
public interface IMigrateData<TData>
{
    /// <summary>
    /// Runs the migration steps after the stored version, in order, and returns the data stamped
    /// with the current version.
    /// </summary>
    TData TryMigrate(TData serializedData, Type unserializedDataType, JsonSerializer serializer);

    /// <summary>Stamps freshly serialized data with the current version of its type.</summary>
    TData SetVersion(TData serializedData, Type unserializedDataType);
}
