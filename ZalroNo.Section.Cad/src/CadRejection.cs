using System.Text.Json;
using System.Text.Json.Serialization;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// What the drawing could not be resolved to, refused on the evidence in it.
/// One at a time, never accumulated, so a refusal cannot be acted on before it is
/// understood: which piece of the drawing could not be trusted, why, and — where the
/// problem was a gap in walls that join — the path traced up to it. The reason is open
/// text, because how a piece of geometry fails to hold together is input's vocabulary.
/// <para>
/// The pair of record kinds is exhaustive over whether a drawing has already been
/// traced at the moment of refusal. <c>Match</c> is the place that switches over them.
/// </para>
/// </summary>
[JsonConverter(typeof(CadRejectionJsonConverter))]
public abstract record CadRejection
{
    /// <summary>
    /// Private so that Traced and Untraced are the only kinds there can be, which keeps Match
    /// exhaustive.
    /// </summary>
    private CadRejection()
    {
    }

    public required string Entity { get; init; }

    public required string Reason { get; init; }

    /// <summary>
    /// Sealed so that neither kind generates its own record ToString; both always print "Entity:
    /// Reason".
    /// </summary>
    public sealed override string ToString() => Entity + ": " + Reason;

    /// <summary>
    /// Every kind answers by calling exactly one of the two functions, so a caller handles both or
    /// cannot compile.
    /// </summary>
    public abstract TResult Match<TResult>(Func<Traced, TResult> traced, Func<Untraced, TResult> untraced);

    /// <summary>
    /// The drawing traced fine and this much was still being read from it. The path and
    /// whether the boundary was still being read are the problem, written once.
    /// </summary>
    public sealed record Traced : CadRejection
    {
        public required TracedPath Path { get; init; }

        public required bool TheBoundaryWasStillRead { get; init; }

        public override TResult Match<TResult>(Func<Traced, TResult> traced, Func<Untraced, TResult> untraced) =>
            traced(this);
    }

    /// <summary>
    /// No trace to report — the problem was known before the drawing was traced at all.
    /// </summary>
    public sealed record Untraced : CadRejection
    {
        public override TResult Match<TResult>(Func<Traced, TResult> traced, Func<Untraced, TResult> untraced) =>
            untraced(this);
    }
}

/// <summary>
/// Every refusal in an extraction, read back from its JSON shape. Read is the whole of
/// it: extractions are produced only by <c>CadExtraction.ToJson</c>, never by the
/// serializer — and <see cref="Write"/> says so rather than failing at some later, more
/// distant use.
/// </summary>
internal sealed class CadRejectionJsonConverter : JsonConverter<CadRejection>
{
    public override CadRejection Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        using JsonDocument document = JsonDocument.ParseValue(ref reader);
        JsonElement root = document.RootElement;
        // Always yields Untraced: the path and the flag of a Traced refusal are not read back from
        // JSON.
        return new CadRejection.Untraced { Entity = Text(root, "entity"), Reason = Text(root, "reason") };

        // A missing property, a JSON null or a number all throw, naming the field and how to
        // rebuild the file.
        static string Text(JsonElement element, string name) =>
            element.TryGetProperty(name, out var property) && property.ValueKind == JsonValueKind.String
                ? property.GetString()!
                : throw new CadReadException(
                    "A refusal in this extraction has no \"" + name + "\". Regenerate the file with " +
                    "scripts/regenerate-cad-goldens.ps1.", null);
    }

    /// <summary>
    /// Fails at the serialize call itself for either kind.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, CadRejection value, JsonSerializerOptions options) =>
        throw new NotSupportedException("An extraction is written by CadExtraction.ToJson, not by the serializer.");
}
