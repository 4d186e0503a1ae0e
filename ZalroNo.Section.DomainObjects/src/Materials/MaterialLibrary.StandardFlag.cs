using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Which national standard a flag denotes, and therefore whose
/// <see cref="Session.Environment.Policy"/> a library ships with.
/// </summary>
/// <remarks>
/// <para>
/// A library <i>is</i> a default environment: the policy names the code, the code fixes its
/// national parameter, so the flag has nothing left to assert and survives only as the <b>identity</b>
/// of the standard — what a user selects by and a file confirms on load.
/// </para>
/// <para>
/// A <b>closed instance list</b>, not externally extendible: <c>StandardFlag.X with { Code = "no" }</c>
/// does not compile. Only this family can name a national standard.
/// </para>
/// </remarks>
[JsonConverter(typeof(StandardFlagJsonConverter))]
public sealed record StandardFlag
{
    /// <summary>
    /// The flag written out and confirmed on load. Two letters, as a library file has always carried.
    /// </summary>
    public string Code { get; }

    /// <summary>The European standard.</summary>
    public static StandardFlag EuropeanUnion { get; } = new("eu");

    /// <summary>The Swedish standard.</summary>
    public static StandardFlag Sweden { get; } = new("se");

    /// <summary>
    /// The constructor is private, so the static instances are the only flags. A new standard needs
    /// an instance here and a matching arm in FromCode, or files carrying it fail to load.
    /// </summary>
    private StandardFlag(string code) => Code = code;

    /// <summary>A known flag by its code, <see langword="null"/> for one this build does not draw.</summary>
    public static StandardFlag? FromCode(string code) =>
        code switch
        {
            var c when c == EuropeanUnion.Code => EuropeanUnion,
            var c when c == Sweden.Code => Sweden,
            _ => null,
        };
}

/// <summary>
/// Reads and writes a <see cref="StandardFlag"/> as the two-letter code a library file carries.
/// </summary>
public sealed class StandardFlagJsonConverter : JsonConverter<StandardFlag>
{
    public override StandardFlag Read(
        ref System.Text.Json.Utf8JsonReader reader,
        Type typeToConvert,
        System.Text.Json.JsonSerializerOptions options)
    {
        // With the default HandleNull, System.Text.Json assigns a JSON null without calling Read.
        // Any other non-string token reaches here and becomes a null code.
        string? code =
            reader.TokenType == System.Text.Json.JsonTokenType.String
                ? reader.GetString()
                : null;

        // Matching is exact and case-sensitive, so "EU" or " eu" is not recognised.
        var flag = code is null ? null : StandardFlag.FromCode(code);

        // The message quotes the code when there is one and otherwise names the token type, e.g.
        // Number.
        return flag ?? throw new System.Text.Json.JsonException(
            $"A library states its flag as {(code is null ? reader.TokenType.ToString() : $"'{code}'")}, " +
            $"which this build does not draw. Write '{StandardFlag.EuropeanUnion.Code}', " +
            $"'{StandardFlag.Sweden.Code}' or null.");
    }

    public override void Write(
        System.Text.Json.Utf8JsonWriter writer,
        StandardFlag value,
        System.Text.Json.JsonSerializerOptions options) =>
        writer.WriteStringValue(value.Code);
}

/// <summary>
/// A grade on the shelf, together with the library that publishes it.
/// </summary>
public sealed record PublishedGrade( ReinforcementGrade Grade, MaterialLibrary Library );
