using System.Collections.Immutable;
using System.Text.Json;
using System.Text.Json.Nodes;
using ZalroNo.Section.DomainObjects.Geometry;

namespace ZalroNo.Section.Cad;

/// <summary>
/// A drawing's extraction written down: the regions read from it (outline and holes as millimetre
/// <c>x, y</c> pairs, with their areas and the closures the reader recorded) and the entities it refused.
/// Extractions are written by <see cref="ToJson"/> and read back by <see cref="FromJson"/>;
/// <see cref="Rebuild"/> turns the stored regions back into <see cref="CadRegion"/>s.
/// </summary>
public sealed record CadExtraction
{
    private static readonly JsonSerializerOptions Options = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };

    /// <summary>The regions, in the order the reader found them.</summary>
    public required ImmutableArray<CadExtractedRegion> Regions { get; init; }

    /// <summary>The entities the reader refused, each with its reason.</summary>
    public ImmutableArray<CadRejection> Rejections { get; init; } = [];

    /// <summary>The extraction of <paramref name="regions"/> as read by the drawing reader.</summary>
    public static CadExtraction Of(IEnumerable<CadRegion> regions, IEnumerable<CadRejection>? rejections = null) => new()
    {
        Regions = [.. regions.Select(region => new CadExtractedRegion
        {
            Outline_mm = region.Outline.ToFlatMillimeters(),
            Holes_mm = [.. region.Holes.Select(hole => hole.ToFlatMillimeters())],
            OutlineArea_mm2 = region.Outline.EnclosedArea.SquareMillimeters,
            NetArea_mm2 = region.NetArea.SquareMillimeters,
            RecordedClosures = region.RecordedClosures,
        })],
        Rejections = rejections is null ? [] : [.. rejections],
    };

    /// <summary>Reads an extraction written by <see cref="ToJson"/>.</summary>
    /// <exception cref="CadReadException">The text is not an extraction.</exception>
    public static CadExtraction FromJson(string json)
    {
        ArgumentNullException.ThrowIfNull(json);
        try
        {
            return JsonSerializer.Deserialize<CadExtraction>(json, Options)
                   ?? throw new CadReadException("The extraction is empty.", null);
        }
        catch (JsonException e)
        {
            throw new CadReadException("The extraction could not be read: " + e.Message, e);
        }
    }

    /// <summary>
    /// Writes the extraction. Rejections are written as their entity and reason only, the shape
    /// <see cref="CadRejection"/>'s converter reads back.
    /// </summary>
    public string ToJson()
    {
        var root = new JsonObject
        {
            ["regions"] = JsonSerializer.SerializeToNode(Regions, Options),
            ["rejections"] = new JsonArray([.. Rejections.Select(r => (JsonNode)new JsonObject
            {
                ["entity"] = r.Entity,
                ["reason"] = r.Reason,
            })]),
        };
        return root.ToJsonString(Options);
    }

    /// <summary>The stored regions rebuilt as regions of rings (without bars, marks or layers).</summary>
    public ImmutableArray<CadRegion> Rebuild() =>
    [
        .. Regions.Select(region => new CadRegion
        {
            Outline = BoundaryRing.FromFlatMillimeters(region.Outline_mm, nameof(CadExtractedRegion.Outline_mm)),
            Holes = [.. region.Holes_mm.Select(hole => BoundaryRing.FromFlatMillimeters(hole, nameof(CadExtractedRegion.Holes_mm)))],
            Layers = [],
            Closure = region.RecordedClosures.IsDefaultOrEmpty
                ? CadClosureSummary.None
                : new CadClosureSummary(region.RecordedClosures.Length, region.RecordedClosures.Max(c => c.EndsStoodApart_mm)),
            RecordedClosures = region.RecordedClosures.IsDefault ? [] : region.RecordedClosures,
        }),
    ];
}
