using ZalroNo.DesignCodes.Reinforcement;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>The individual slab bars for a layout - every bar it places, each at its planned position. Each bar's area is
/// its layer's area over the count of that layer's bars, so a strip running fewer than the full set weighs proportionally
/// less than a full-width copy of the same layer.</summary>
public static class SlabRepresentativeBars
{
    public const int MaxBarsPerLayer = 100;

    /// <summary>How many bars a layout with this spacing places across a width - zero when the geometry is malformed, or
    /// <c>null</c> when the count is too large to represent.</summary>
    public static int? CountFor(double spacing_mm, double width_mm)
    {
        // Malformed geometry returns zero, not null, so it draws nothing and does not count as
        // past the ceiling.
        if (spacing_mm <= 0 || width_mm <= 0) return 0;
        // AwayFromZero rounds a ratio of 2.5 up to 3 bars rather than to the even 2.
        var count = Math.Round(width_mm / spacing_mm, MidpointRounding.AwayFromZero);
        // A width under half a spacing rounds to 0, and Max keeps one bar. A count at or past
        // int.MaxValue, including infinity, gives null instead of overflowing the cast.
        return !(count >= int.MaxValue) ? Math.Max(1, (int)count) : null;
    }

    /// <summary>Whether this geometry is past the catalogue's bars-per-layer ceiling, or its count cannot be represented.</summary>
    public static bool ExceedsCeiling(double spacing_mm, double width_mm)
    {
        var count = CountFor(spacing_mm, width_mm); return count is null || count > MaxBarsPerLayer;
    }

    /// <summary>Bar positions across a width at a spacing, centred on the mid-width.</summary>
    public static IReadOnlyList<double> CentredPositions(double spacing_mm, double width_mm)
    {
        var count = CountFor(spacing_mm, width_mm);
        if (count is not > 0) return Array.Empty<double>();
        var n = count.Value;
        // Width 1000 and spacing 300 give n = 3 and first = (1000 - 600) / 2 = 200, so the bars
        // sit at 200, 500 and 800.
        var first = n > 1 ? (width_mm - ((n - 1) * spacing_mm)) / 2.0 : width_mm / 2.0;
        var positions = new double[n];
        for (var i = 0; i < n; i++) positions[i] = first + (i * spacing_mm);
        return positions;
    }

    public static IReadOnlyList<SlabRepresentativeBar> Expand(IReadOnlyList<SlabRenderLayer> layers, double width_mm)
    {
        if (width_mm <= 0 || layers.Count == 0) return Array.Empty<SlabRepresentativeBar>();
        var bars = new List<SlabRepresentativeBar>();
        foreach (var layer in layers) AddBars(bars, layer, width_mm);
        return bars;
    }

    /// <summary>The bars of a single layer across a width.</summary>
    public static IReadOnlyList<SlabRepresentativeBar> ExpandLayer(SlabRenderLayer layer, double width_mm)
    {
        var bars = new List<SlabRepresentativeBar>();
        AddBars(bars, layer, width_mm);
        return bars;
    }

    private static void AddBars(List<SlabRepresentativeBar> bars, SlabRenderLayer layer, double width_mm)
    {
        // A layer with no positive diameter contributes no bars.
        if (layer.Diameter <= 0) return;
        var xs = CentredPositions(layer.Spacing, width_mm);
        if (xs.Count == 0) return;
        // The layer's area spread over every bar it places.
        var barArea_mm2 = ReinforcementBarCatalog.BarAreaMm2(layer.Diameter) * (width_mm / layer.Spacing) / xs.Count;
        foreach (var x in xs) bars.Add(new SlabRepresentativeBar(x, layer.DepthY, layer.Diameter, barArea_mm2));
    }
}
