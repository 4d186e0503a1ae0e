using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Serializes any <see cref="MaterialOverride{T}"/>, whatever the quantity (`Pressure`, `SpecificMass`, …).
/// </summary>
public sealed class MaterialOverrideJsonConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Only a property declared as MaterialOverride&lt;T&gt; matches. A property declared as a
    /// nested case type has a different generic definition and is not converted here.
    /// </summary>
    public override bool CanConvert(System.Type typeToConvert) => typeToConvert.IsGenericType
        && typeToConvert.GetGenericTypeDefinition() == typeof(MaterialOverride<>);

    public override JsonConverter CreateConverter(System.Type typeToConvert, JsonSerializerOptions options) =>
        (JsonConverter)System.Activator.CreateInstance(
            typeof(MaterialOverrideJsonConverter<>).MakeGenericType(typeToConvert.GetGenericArguments()[0]))!;
}

public sealed class MaterialOverrideJsonConverter<T> : JsonConverter<MaterialOverride<T>>
{
    private const string ValueKey = "value";
    private const string PublishedInKey = "publishedIn";

    // The wire's `null` IS the claim "code's own derivation" - CodeDerived is that claim's type. Without
    // HandleNull the converter is never invoked for JSON null.
    public override bool HandleNull => true;

    // A material property's JSON has exactly three spellings: null (the code's own derivation),
    // `{ "value": …, "publishedIn": "…" }` (a value a standard prints) and the bare value (one the
    // engineer supplied).
    public override MaterialOverride<T>? Read(ref Utf8JsonReader reader, System.Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            // JSON null reads back as the shared CodeDerived instance, never as a null reference.
            return MaterialOverride<T>.CodeDerived.Instance;
        }

        if (reader.TokenType == JsonTokenType.StartObject)
        {
            return ReadPublished(ref reader, options);
        }

        // A number, string or array is read by T's own converter; a shape T cannot read throws
        // from there.
        var supplied = JsonSerializer.Deserialize<T>(ref reader, options);
        // The null token was handled above, so a null here comes from T's converter. It is refused
        // rather than read as CodeDerived.
        if (supplied is null)
        {
            throw new JsonException(
                $"A material property states no value of type {typeof(T).Name}. Write the value the "
                + "engineer supplied, or null to leave the quantity to the code's own derivation.");
        }

        return new MaterialOverride<T>.UserSupplied(supplied);
    }

    // A `published` override records a value a standard prints, so a reviewer can tell it apart from
    // one the engineer supplied, and which clause the number is printed in.
    private static MaterialOverride<T> ReadPublished(ref Utf8JsonReader reader, JsonSerializerOptions options)
    {
        // ParseValue consumes the whole object and leaves the reader on its EndObject, as a
        // converter must. Extra properties are ignored.
        using var document = JsonDocument.ParseValue(ref reader);
        var element = document.RootElement;
        if (!element.TryGetProperty(ValueKey, out var valueElement)
            || !element.TryGetProperty(PublishedInKey, out var sourceElement)
            || sourceElement.ValueKind != JsonValueKind.String
            || JsonSerializer.Deserialize<T>(valueElement, options) is not { } published)
        {
            throw new JsonException(
                $"A published material property is written as {{ \"{ValueKey}\": …, \"{PublishedInKey}\": "
                + "\"…\" } - the value the standard prints and the clause it is printed in. Write the bare "
                + "value for one the engineer supplied, or null to leave the quantity to the code's own derivation.");
        }

        // GetString cannot return null here, because ValueKind was checked to be String.
        return new MaterialOverride<T>.Published(published, sourceElement.GetString()!);
    }

    public override void Write(Utf8JsonWriter writer, MaterialOverride<T> value, JsonSerializerOptions options)
    {
        // With HandleNull set, Write also receives null. A null reference and CodeDerived both
        // write null, and both read back as CodeDerived.
        var statement = value?.Stated;
        if (statement is null)
        {
            writer.WriteNullValue();
            return;
        }

        // The Reference picks the spelling. UserSupplied carries none and writes bare; Published
        // always carries one and writes the object. Each form reads back as the case that wrote
        // it.
        var publishedIn = statement.Reference;
        if (publishedIn is null)
        {
            JsonSerializer.Serialize(writer, statement.Value, options);
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(ValueKey);
        JsonSerializer.Serialize(writer, statement.Value, options);
        writer.WriteString(PublishedInKey, publishedIn);
        writer.WriteEndObject();
    }
}
