// Stand-in for the UnitsNet.Serialization.JsonNet package, which is not served here.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnitsNet.Serialization.JsonNet;

/// <summary>
/// Writes any UnitsNet quantity as {"Unit":"LengthUnit.Meter","Value":1.2} and reads it back.
/// Decimal-valued quantities keep their decimal value.
/// </summary>
public class UnitsNetIQuantityJsonConverter : JsonConverter
{
    private static readonly Lazy<Dictionary<string, QuantityInfo>> InfosByUnitType =
        new(() => Quantity.Infos.ToDictionary(info => info.UnitType.Name));

    public override bool CanConvert(Type objectType) =>
        typeof(IQuantity).IsAssignableFrom(Nullable.GetUnderlyingType(objectType) ?? objectType);

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value is not IQuantity quantity)
        {
            writer.WriteNull();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName("Unit");
        writer.WriteValue($"{quantity.Unit.GetType().Name}.{quantity.Unit}");
        writer.WritePropertyName("Value");
        if (quantity is IValueQuantity<decimal> decimalQuantity)
        {
            writer.WriteValue(decimalQuantity.Value);
        }
        else
        {
            writer.WriteValue((double)quantity.Value);
        }

        writer.WriteEndObject();
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var data = JObject.Load(reader);
        var unitText = data.Value<string>("Unit")!;
        var separator = unitText.LastIndexOf('.');
        if (separator < 0 || !InfosByUnitType.Value.TryGetValue(unitText[..separator], out var info))
        {
            throw new JsonSerializationException($"Unknown unit '{unitText}'.");
        }

        var unit = (Enum)Enum.Parse(info.UnitType, unitText[(separator + 1)..]);
        var valueToken = data["Value"]!;
        QuantityValue value = typeof(IValueQuantity<decimal>).IsAssignableFrom(info.ValueType)
            ? valueToken.Value<decimal>()
            : valueToken.Value<double>();
        return Quantity.From(value, unit);
    }
}
