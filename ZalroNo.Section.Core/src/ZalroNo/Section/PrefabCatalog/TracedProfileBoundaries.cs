using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using ZalroNo.Section.Cad;

namespace ZalroNo.Section.PrefabCatalog;

/// <summary>
/// The traced CAD boundaries of the plant drawings — every embedded extraction under
/// <c>data/prefab/&lt;family&gt;-hdf/</c> (panels melnolin-hdf, beams evvera-hdf), read on demand
/// by name.
/// </summary>
public static class TracedProfileBoundaries
{
    /// <summary>
    /// Drawings and Load both build names from this prefix. Drawings cuts the last five characters
    /// off as ".json", so every resource under the prefix must end that way.
    /// </summary>
    private const string ResourcePrefix = "ZalroNo.Section.Core.PrefabCatalog.Extractions.";

    private static readonly ConcurrentDictionary<string, TracedProfileBoundary> Loaded = new(StringComparer.Ordinal);

    /// <summary>The drawing names the catalog embeds an extraction for.</summary>
    public static ImmutableArray<string> Drawings { get; } =
        typeof(TracedProfileBoundaries).Assembly.GetManifestResourceNames()
            .Where(n => n.StartsWith(ResourcePrefix, StringComparison.Ordinal))
            .Select(n => n[ResourcePrefix.Length..^".json".Length])
            .OrderBy(n => n, StringComparer.Ordinal)
            .ToImmutableArray();

    /// <summary>The traced CAD boundary of one drawing, keyed by its name.</summary>
    /// <exception cref="ArgumentException"><paramref name="drawing"/> is absent or empty.</exception>
    /// <exception cref="InvalidOperationException">No embedded extraction has that name, or it does not hold exactly one region.</exception>
    public static TracedProfileBoundary For(string drawing)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(drawing);
        // If Load throws, GetOrAdd stores nothing, so the next call tries again. Two first calls
        // at the same time may both run Load, and only one result is kept.
        return Loaded.GetOrAdd(drawing, Load);
    }

    private static TracedProfileBoundary Load(string drawing)
    {
        var resourceName = ResourcePrefix + drawing + ".json";
        using var stream = typeof(TracedProfileBoundaries).Assembly.GetManifestResourceStream(resourceName)
                           ?? throw new InvalidOperationException(
                               $"No CAD extraction is embedded under the name '{drawing}'. The catalog embeds " +
                               $"data/prefab/melnolin-hdf/ and data/prefab/evvera-hdf/; they hold: " +
                               string.Join(", ", Drawings) + '.');
        using var reader = new StreamReader(stream);
        var extraction = CadExtraction.FromJson(reader.ReadToEnd());
        if (extraction.Regions.Length != 1)
        {
            throw new InvalidOperationException(
                $"The extraction for '{drawing}' holds {extraction.Regions.Length} regions; a catalog " +
                "profile is the one region tools/CadGoldens wrote down for that drawing.");
        }

        // The rebuilt region on a bottom-left origin.
        var region = extraction.Rebuild()[0].OnBottomLeftOrigin();
        // cores keeps the order of region.Holes, because the centroid sum below pairs hole i with
        // cores[i].
        var outline = region.Outline.ToFlatMillimeters();
        var cores = region.Holes.Select(hole => hole.ToFlatMillimeters()).ToArray();

        var overallWidth = region.Outline.Bounds.Width.Millimeters;
        var overallDepth = region.Outline.Bounds.Height.Millimeters;
        var outerArea = region.Outline.EnclosedArea.SquareMillimeters;
        var holeAreaTotal = region.Holes.Sum(hole => hole.EnclosedArea.SquareMillimeters);
        var netArea = outerArea - holeAreaTotal;

        // The net concrete centroid X, area-weighted over the outline minus the holes.
        var rawCentroidX = (outerArea * CentroidX(outline) - region.Holes.Select((hole, i) =>
        {
            var area = hole.EnclosedArea.SquareMillimeters;
            return area * CentroidX(cores[i]);
        }).Sum()) / netArea;

        // Moving the holes by the shift moves the net centroid by -holeAreaTotal * shift / netArea;
        // this shift brings it onto the box centre.
        var shift = holeAreaTotal > 0 ? netArea * (rawCentroidX - overallWidth / 2) / holeAreaTotal : 0;
        // Example: width 1000, raw centroid 510, net area 300000 mm² and hole area 100000 mm² give
        // a shift of 30. Moving the holes by +30 moves the centroid by -10, onto 500. The outline
        // and the raw centroid keep their unshifted values.
        return new TracedProfileBoundary
        {
            Outline_mm = outline,
            Cores_mm = [.. cores.Select(core => ShiftedInX(core, shift))],
            OverallWidth_mm = overallWidth,
            OverallDepth_mm = overallDepth,
            NetArea_mm2 = netArea,
            RawConcreteCentroidX_mm = rawCentroidX,
            CoreCentringShift_mm = shift,
            Closures = region.RecordedClosures,
        };
    }

    private static double CentroidX(ImmutableArray<double> ring)
    {
        // Σ cross = 2 * signed area; Σ (x_i + x_j) * cross = 6 * signed area * centroid.
        double crossSum = 0, weighted = 0;
        // Only consecutive pairs are summed. There is no edge from the last point back to the
        // first, so each ring must repeat its first point at the end.
        for (var i = 0; i + 3 < ring.Length; i += 2)
        {
            var cross = ring[i] * ring[i + 3] - ring[i + 2] * ring[i + 1];
            crossSum += cross;
            weighted += (ring[i] + ring[i + 2]) * cross;
        }

        // Dividing by 3 * crossSum cancels the sign, so clockwise and anticlockwise rings give the
        // same result. Unit square closed back to (0,0): crossSum 2, weighted 3, centroid 0.5.
        return weighted / (3 * crossSum);
    }

    private static ImmutableArray<double> ShiftedInX(ImmutableArray<double> ring, double shift_mm)
        => shift_mm == 0 ? ring : [.. ring.Select((v, i) => i % 2 == 0 ? v + shift_mm : v)];
}
