// Stand-in for the Weingartner.Json.Migration package, which is not served here.
namespace Weingartner.Json.Migration;

/// <summary>
/// Reads and writes the version number kept in serialized data.
/// </summary>
public interface IVersionUpdater<TData>
{
    /// <summary>The stored version; data without one is version 0.</summary>
    int GetVersion(TData data);

    /// <summary>Returns the data carrying the given version.</summary>
    TData SetVersion(TData data, int version);
}
