/*
 * Reads LoadBase values polymorphically. A "$ref" object is resolved through the serializer's
 * reference resolver, and any other object is deserialized as the concrete load class named by its
 * "LoadType" string. Writing is not supported, so loads are written by the serializer's default
 * handling.
 */
using System;
using System.Collections.Generic;
using BeamEC2.Core.Domain.Geometry;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeamEC2.Core.Domain.Loads;

namespace BeamEC2.Core.Serialization.Converters
{
    public class LoadJsonConverter : JsonConverter
    {
        public override bool CanWrite => false;


        public override bool CanRead => true;


        public override bool CanConvert(Type objectType)
        {
            // Matches only the declared type LoadBase, not its subclasses, so the calls below that
            // deserialize a concrete load do not re-enter this converter.
            return objectType == typeof(LoadBase);
        }


        public IEnumerable<Span> Spans { get; set; }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);

            if (jo.ContainsKey("$ref"))
            {
                var referenceId = jo["$ref"].Value<string>();

                return serializer.ReferenceResolver.ResolveReference(serializer, referenceId);
            }

            object target;
            var loadType = jo["LoadType"]!.Value<string>();
            // The cases use nameof, so the discriminator must equal the class name exactly; an
            // unknown or differently cased value throws NotSupportedException carrying the whole
            // JSON object.
            switch (loadType)
            {
                case nameof(PointLoad):
                    target = serializer.Deserialize<PointLoad>(jo.CreateReader());
                    break;
                case nameof(PointMoment):
                    target = serializer.Deserialize<PointMoment>(jo.CreateReader());
                    break;
                case nameof(UniformLoad):
                    target = serializer.Deserialize<UniformLoad>(jo.CreateReader());
                    break;
                case nameof(TrapezoidalLoad):
                    target = serializer.Deserialize<TrapezoidalLoad>(jo.CreateReader());
                    break;
                default:
                    throw new NotSupportedException($"Serialization of load {jo} not supported");
            }

            return target;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
