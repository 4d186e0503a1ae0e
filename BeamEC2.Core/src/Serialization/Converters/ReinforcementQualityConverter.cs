/*
 * Reads IReinforcementQuality values. A null token yields the K500C-T default, and a "$ref" object
 * is resolved through the serializer's reference resolver. Other objects are matched by their
 * "Name" to the shared K500C-T, Ks40 and Ks60 instances, or else built as a custom quality. The
 * result is then registered with its JSON through JsonReferences.RegisterId. Writing is left to
 * the serializer.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeamEC2.Core.Material.Concrete.ReinforcementQuality;
using UnitsNet;

namespace BeamEC2.Core.Serialization.Converters
{
    public class ReinforcementQualityConverter : JsonConverter
    {
        public override bool CanWrite => false;


        public override bool CanRead => true;


        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IReinforcementQuality);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Reinforcement quality optional, if not found, default to K500CT
            if (reader.TokenType == JsonToken.Null)
            {
                return ReinforcementK500CT.Instance;
            }

            var jo = JObject.Load(reader);

            if (jo.ContainsKey("$ref"))
            {
                var referenceId = jo["$ref"].Value<string>();

                return serializer.ReferenceResolver.ResolveReference(serializer, referenceId);
            }

            var name = jo["Name"]!.Value<string>();
            IReinforcementQuality target;
            // Name matching is exact and case sensitive; any name other than the three listed
            // falls through to the custom branch.
            switch (name)
            {
                case "K500C-T":
                    target = ReinforcementK500CT.Instance;
                    break;
                case "Ks40":
                    target = ReinforcementKs40.Instance;
                    break;
                case "Ks60":
                    target = ReinforcementKs60.Instance;
                    break;
                default:
                    // Custom reinforcement quality
                    var fyk = serializer.Deserialize<Pressure>(jo["fyk"]!.CreateReader());
                    // A custom quality needs both "fyk" and "Es" as Pressure values; its name in
                    // the JSON is not passed to ReinforcementCustom.
                    var es = serializer.Deserialize<Pressure>(jo["Es"]!.CreateReader());
                    target = new ReinforcementCustom(fyk, es);
                    break;
            }

            JsonReferences.RegisterId(serializer, jo, target);

            return target;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
