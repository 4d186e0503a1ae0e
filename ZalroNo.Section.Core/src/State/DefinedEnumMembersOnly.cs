/*
 * Enum-typed properties are read and written by member name only, and any value read that has no
 * declared member is rejected. The factory accepts every enum type. For each one it builds the
 * standard name converter and wraps it in the generic inner converter. That wrapper hands reading
 * and writing to the name converter and checks each value read, including dictionary keys, with
 * Enum.IsDefined.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The document-wire policy for enum-typed properties: names only (via
/// <see cref="JsonStringEnumConverter"/>, with integer values refused), and a value with no defined
/// member — a combination of members or an out-of-set value — is rejected on read.
/// </summary>
internal sealed class DefinedEnumMembersOnly : JsonConverterFactory
{
    /// <summary>
    /// A null naming policy keeps member names as declared, and refusing integer values makes a
    /// numeric JSON token fail on read.
    /// </summary>
    private readonly JsonStringEnumConverter _byName = new(namingPolicy: null, allowIntegerValues: false);

    public override bool CanConvert(Type typeToConvert) => typeToConvert.IsEnum;

    public override JsonConverter CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        // The enum type is known only at runtime, so the closed generic is built by reflection;
        // CanConvert guarantees the struct, Enum constraint holds.
        Type converterType = typeof(Refusing<>).MakeGenericType(typeToConvert);
        return (JsonConverter)Activator.CreateInstance(converterType, _byName.CreateConverter(typeToConvert, options))!;
    }

    private sealed class Refusing<T>(JsonConverter<T> byName) : JsonConverter<T> where T : struct, Enum
    {
        private readonly JsonConverter<T> byName = byName;

        /// <summary>
        /// Only reads are checked; writes pass straight to the name converter.
        /// </summary>
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => Defined(byName.Read(ref reader, typeToConvert, options));

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            => byName.Write(writer, value, options);

        public override T ReadAsPropertyName(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => Defined(byName.ReadAsPropertyName(ref reader, typeToConvert, options));

        public override void WriteAsPropertyName(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
            => byName.WriteAsPropertyName(writer, value, options);

        private static T Defined(T value)
        {
            // A comma-joined list of names parses to the combined value, for example 1 | 2 = 3,
            // which is rejected unless 3 is itself a declared member.
            if (!Enum.IsDefined(value))
            {
                throw new InvalidOperationException(
                    $"{typeof(T).Name} has no member {value:D}; the file names a combination of members or a value outside the set.");
            }

            return value;
        }
    }
}
