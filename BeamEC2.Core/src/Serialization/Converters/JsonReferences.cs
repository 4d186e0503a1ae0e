using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeamEC2.Core.Serialization.Converters;

internal static class JsonReferences
{
    /// <summary>
    /// Registers an object read by a converter under its "$id", so later "$ref" entries resolve
    /// to it. An object already registered, such as a shared singleton, is not added twice.
    /// </summary>
    public static void RegisterId(JsonSerializer serializer, JObject jo, object target)
    {
        if (jo.ContainsKey("$id") && serializer.ReferenceResolver.IsReferenced(serializer, target) == false)
        {
            serializer.ReferenceResolver.AddReference(serializer, jo["$id"].Value<string>(), target);
        }
    }
}
