/*
 * Reads the IConcreteSection interface from JSON by picking a concrete section class. Writing is
 * left to default handling, since CanWrite is false.
 */
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Interfaces.CrossSection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeamEC2.Core.Serialization.Converters;

public class CrossSectionJsonConverter : JsonConverter
{
    public override bool CanWrite => false;

    public override bool CanRead => true;

    public override bool CanConvert(Type objectType) => objectType == typeof(IConcreteSection);

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            // A JSON null becomes the default rectangular section instead of a null reference.
            return RectangularSection.Default;
        }

        var jObject = JObject.Load(reader);
        if (jObject.ContainsKey("$ref"))
        {
            var reference = jObject["$ref"].Value<string>();
            // A reference-only object returns the instance already registered under that id, so a
            // shared section stays one object.
            return serializer.ReferenceResolver.ResolveReference(serializer, reference);
        }

        if (!jObject.ContainsKey("SectionType"))
        {
            // Data without a SectionType tag is classed by shape: a FlangeThickness key means a
            // T-section, otherwise the section is rectangular. A slab strip can only be recognised
            // through the tag.
            if (!jObject.ContainsKey("FlangeThickness"))
            {
                return serializer.Deserialize<RectangularSection>(jObject.CreateReader());
            }

            return serializer.Deserialize<TSection>(jObject.CreateReader());
        }

        // An unknown SectionType value throws NotSupportedException rather than falling back to a
        // default.
        return jObject["SectionType"].Value<string>() switch
        {
            nameof(RectangularSection) => serializer.Deserialize<RectangularSection>(jObject.CreateReader()),
            nameof(SlabStripSection) => serializer.Deserialize<SlabStripSection>(jObject.CreateReader()),
            nameof(TSection) => serializer.Deserialize<TSection>(jObject.CreateReader()),
            _ => throw new NotSupportedException($"Serialization of Cross Section {jObject} not supported")
        };
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
