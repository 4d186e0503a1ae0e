/*
 * Reads concrete quality JSON for properties typed exactly as IConcreteQuality. A JSON null gives
 * the C30/37 default, and a "$ref" object returns the instance the serializer's reference resolver
 * holds for that id. Any other object is matched on its "Name" against the Euronorm, BBK 04 and
 * BBK 94 grades and gets that grade's shared singleton, or else becomes a new ConcreteCustom built
 * from its stored values. The chosen instance is then passed with the loaded object to
 * JsonReferences.RegisterId before it is returned.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BeamEC2.Core.Material.Concrete.ConcreteQuality;
using UnitsNet;

namespace BeamEC2.Core.Serialization.Converters
{
    /// <summary>
    /// Maps a stored concrete name back to its shared singleton, or builds a custom quality from
    /// stored strength values.
    /// </summary>
    public class ConcreteQualityConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET does not route writing through this converter and
        /// serializes the value with its default handling, so the stored shape comes from the
        /// quality types themselves.
        /// </summary>
        public override bool CanWrite => false;


        public override bool CanRead => true;


        /// <summary>
        /// Only the interface type itself matches; a property declared as a concrete class such as
        /// ConcreteCustom is not routed here.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IConcreteQuality);
        }


        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Concrete quality optional, if not found, default to C30/37
            if (reader.TokenType == JsonToken.Null)
            {
                // A JSON null never yields null here: the shared C30/37 instance is returned, and
                // it is not registered under any id.
                return ConcreteC3037.Instance;
            }

            // Loading the whole object lets "$ref" be checked before any other key and lets the
            // custom branch read keys in any order; a token that is not an object, such as a bare
            // name string, makes the load throw.
            var jo = JObject.Load(reader);

            // A "$ref" returns the instance already resolved under that id. A "$id" is registered
            // below once the quality is built, so later references resolve to it.
            if (jo.ContainsKey("$ref"))
            {
                var referenceId = jo["$ref"].Value<string>();

                // This returns early, so the object's other keys are ignored and nothing is
                // registered.
                return serializer.ReferenceResolver.ResolveReference(serializer, referenceId);
            }

            // The switch compares exactly and is case-sensitive, so "c30/37" does not match
            // "C30/37" and is read as custom.
            var name = jo["Name"]!.Value<string>();
            IConcreteQuality target;
            switch (name)
            {
                // Euronorm
                case "C20/25":
                    target = ConcreteC2025.Instance;
                    break;
                case "C25/30":
                    target = ConcreteC2530.Instance;
                    break;
                case "C28/35":
                    target = ConcreteC2835.Instance;
                    break;
                case "C30/37":
                    target = ConcreteC3037.Instance;
                    break;
                case "C32/40":
                    target = ConcreteC3240.Instance;
                    break;
                case "C35/45":
                    target = ConcreteC3545.Instance;
                    break;
                case "C40/50":
                    target = ConcreteC4050.Instance;
                    break;
                case "C45/55":
                    target = ConcreteC4555.Instance;
                    break;
                // BBK 04
                case "K20":
                // For BBK 04 the bare name and the suffixed name both map to the same instance. A
                // bare "K20" therefore means the BBK 04 grade, and a BBK 94 grade is chosen only
                // by its full suffixed name.
                case "K20 (BBK 04)":
                    target = ConcreteK20.Instance;
                    break;
                case "K25":
                case "K25 (BBK 04)":
                    target = ConcreteK25.Instance;
                    break;
                case "K30":
                case "K30 (BBK 04)":
                    target = ConcreteK30.Instance;
                    break;
                case "K35":
                case "K35 (BBK 04)":
                    target = ConcreteK35.Instance;
                    break;
                case "K40":
                case "K40 (BBK 04)":
                    target = ConcreteK40.Instance;
                    break;
                case "K45":
                case "K45 (BBK 04)":
                    target = ConcreteK45.Instance;
                    break;
                case "K50":
                case "K50 (BBK 04)":
                    target = ConcreteK50.Instance;
                    break;
                case "K55":
                case "K55 (BBK 04)":
                    target = ConcreteK55.Instance;
                    break;
                case "K60":
                case "K60 (BBK 04)":
                    target = ConcreteK60.Instance;
                    break;
                // BBK 94
                case "K20 (BBK 94)":
                    target = ConcreteK20Bbk94.Instance;
                    break;
                case "K25 (BBK 94)":
                    target = ConcreteK25Bbk94.Instance;
                    break;
                case "K30 (BBK 94)":
                    target = ConcreteK30Bbk94.Instance;
                    break;
                case "K35 (BBK 94)":
                    target = ConcreteK35Bbk94.Instance;
                    break;
                case "K40 (BBK 94)":
                    target = ConcreteK40Bbk94.Instance;
                    break;
                case "K45 (BBK 94)":
                    target = ConcreteK45Bbk94.Instance;
                    break;
                case "K50 (BBK 94)":
                    target = ConcreteK50Bbk94.Instance;
                    break;
                case "K55 (BBK 94)":
                    target = ConcreteK55Bbk94.Instance;
                    break;
                case "K60 (BBK 94)":
                    target = ConcreteK60Bbk94.Instance;
                    break;

                // Any name not listed is read as custom, so every strength key and "eps_cu" must
                // be present or the read throws; a misspelt standard name also lands here.
                default:
                    // Custom concrete quality
                    var fck = serializer.Deserialize<Pressure>(jo["fck"]!.CreateReader());
                    var fcm = serializer.Deserialize<Pressure>(jo["fcm"]!.CreateReader());
                    var fctm = serializer.Deserialize<Pressure>(jo["fctm"]!.CreateReader());
                    var fctk005 = serializer.Deserialize<Pressure>(jo["fctk005"]!.CreateReader());
                    var ecm = serializer.Deserialize<Pressure>(jo["Ecm"]!.CreateReader());
                    // Strain is stored as a plain number, not a unit quantity, so it is read as a
                    // double.
                    var ecu = jo["eps_cu"]!.Value<double>();
                    // A new instance is built each time, so two identical custom entries linked
                    // without "$ref" become two separate objects, while the named grades always
                    // share one.
                    target = new ConcreteCustom(fck, fcm, fctm, fctk005, ecm, ecu);
                    break;
            }

            // Named grades are registered too, so a later "$ref" to a named grade resolves to the
            // same shared singleton.
            JsonReferences.RegisterId(serializer, jo, target);

            return target;
        }


        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }
    }
}
