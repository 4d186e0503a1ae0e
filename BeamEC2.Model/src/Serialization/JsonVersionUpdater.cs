using Newtonsoft.Json.Linq;
using Weingartner.Json.Migration;

namespace BeamEC2.Model.Serialization;

/// <summary>
/// Keeps the data version of a stored object in its "Version" member; an object without one is
/// version 0.
/// </summary>
public class JsonVersionUpdater : IVersionUpdater<JToken>
{
    private const string VersionMemberName = "Version";

    public int GetVersion(JToken data) =>
        data is JObject jObject && jObject.TryGetValue(VersionMemberName, out var version) && version.Type == JTokenType.Integer
            ? version.Value<int>()
            : 0;

    public JToken SetVersion(JToken data, int version)
    {
        if (data is JObject jObject)
        {
            jObject[VersionMemberName] = version;
        }

        return data;
    }
}
