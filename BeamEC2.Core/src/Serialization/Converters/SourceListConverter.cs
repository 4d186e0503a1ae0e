/*
 * Reads a JSON object whose "Items" array holds T values into a new DynamicData SourceList. The
 * object is first populated into a small proxy, and the proxy's items are then added to the list.
 * A null token yields null, and writing is not supported.
 */
using System;
using DynamicData;
using Newtonsoft.Json;

namespace BeamEC2.Core.Serialization.Converters
{
    /// <summary>
    /// Gives the serializer a type with an Items property to fill from the JSON object.
    /// </summary>
    internal class SourceListItemsProxy<T>
    {
        public System.Collections.Generic.IEnumerable<T> Items { get; set; }
    }
    /// <summary>
    /// JSON converter for SourceList{T} that supports deserialization from an object
    /// holding an "Items" array. Writing is not supported.
    /// </summary>
    public class SourceListConverter<T> : JsonConverter
    {
        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var proxy = new SourceListItemsProxy<T>();

            serializer.Populate(reader, proxy);

            var sourceList = new SourceList<T>();

            // Supply the items as a list
            sourceList.Edit(innerList =>
            {
                // Adding inside a single Edit call delivers all items to subscribers as one change
                // set.
                innerList.Add(proxy.Items);
            });

            return sourceList;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(ISourceList<T>).IsAssignableFrom(objectType);
        }
    }
}
