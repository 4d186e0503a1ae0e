/*
 * Turns a stored national annex into one of the shared annex singletons, chosen by its Name,
 * instead of building a new object. CanWrite is false, so output uses default serialization.
 */
using BeamEC2.Core.Eurocode.NationalAnnex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeamEC2.Core.Serialization.Converters;

public class NationalAnnexConverter : JsonConverter
{
    /// <inheritdoc />
    public override bool CanWrite => false;

    /// <inheritdoc />
    public override bool CanRead => true;

    /// <inheritdoc />
    public override bool CanConvert(Type objectType) => objectType == typeof(INationalAnnex);

    /// <inheritdoc />
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null falls back to Swedish EKS 11, which differs from the EKS 12 fallback
            // used for unknown names below.
            return SwedishNationalAnnexEKS11.Instance;
        }

        var jObject = JObject.Load(reader);
        if (jObject.ContainsKey("$ref"))
        {
            var reference = jObject["$ref"].Value<string>();
            return serializer.ReferenceResolver.ResolveReference(serializer, reference);
        }

        // Both Norwegian names give the 2018 annex. Any other name, such as a misspelt one, yields
        // EKS 12 rather than an error.
        INationalAnnex annex = jObject["Name"].Value<string>() switch
        {
            "General" => GeneralNationalAnnex.Instance,
            "Swedish EKS 10" => SwedishNationalAnnexEKS10.Instance,
            "Swedish EKS 11" => SwedishNationalAnnexEKS11.Instance,
            "Swedish EKS 12" => SwedishNationalAnnexEKS12.Instance,
            "Swedish BFS 2024:6" =>  SwedishNationalAnnexBFS2024_6.Instance,
            "Norwegian" => NorwegianNationalAnnex2018.Instance,
            "Norwegian 2018" => NorwegianNationalAnnex2018.Instance,
            _ => SwedishNationalAnnexEKS12.Instance,
        };

        // This is needed because the annex is a shared instance the serializer did not build from
        // this token, so its $id is not otherwise recorded for later $ref tokens.
        JsonReferences.RegisterId(serializer, jObject, annex);
        return annex;
    }

    /// <inheritdoc />
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
        throw new NotSupportedException();
}
