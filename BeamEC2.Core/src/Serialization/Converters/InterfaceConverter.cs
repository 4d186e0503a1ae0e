/*
 * Lets JSON bound to the interface TInterface be read as TConcrete. A null token reads as null,
 * and a "$ref" object is resolved through the serializer's reference resolver. Any other object is
 * deserialized as TConcrete and passed with its JSON to JsonReferences.RegisterId, so that later
 * "$ref" entries can point at it. Writing goes straight to the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BeamEC2.Core.Serialization.Converters
{
    public class InterfaceConverter<TInterface, TConcrete> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TInterface);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject jo = JObject.Load(reader);

            if (jo.ContainsKey("$ref"))
            {
                var referenceId = jo["$ref"].Value<string>();

                return serializer.ReferenceResolver.ResolveReference(serializer, referenceId);
            }

            var target = serializer.Deserialize<TConcrete>(jo.CreateReader());

            JsonReferences.RegisterId(serializer, jo, target);

            return target;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
