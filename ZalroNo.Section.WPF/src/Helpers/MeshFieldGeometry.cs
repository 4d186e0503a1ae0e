using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.Core.Visualization.MeshField;
using ZalroNo.Section.WPF.Theming;

namespace ZalroNo.Section.WPF.Helpers;

/// <summary>
/// One colour-box in the legend, topmost row first.
/// </summary>
/// <remarks>
/// A row without a fill marks a break in the scale: it states the value the band above it
/// begins from.
/// </remarks>
public sealed record MeshFieldLegendRow(Brush? Fill, string UpperLabel);

/// <summary>
/// The whole drawing: the band geometries, the legend rows and the captions.
/// </summary>
public sealed record MeshFieldDrawing(
    IReadOnlyList<MeshFieldBandVisual> Bands,
    IReadOnlyList<MeshFieldLegendRow> LegendRows,
    string Title,
    string MaximumLabel,
    string MinimumLabel,
    string BasisNote);

/// <summary>
/// `MeshFieldRenderModel` made into WPF geometry — the same projection, metres scaled to
/// millimetres, as `MeshFigureGeometry` uses for the mesh.
/// </summary>
public static class MeshFieldGeometry
{
    /// <summary>
    /// Every point is drawn relative to the origin of `bounds`.
    /// </summary>
    public static MeshFieldDrawing Build(MeshFieldRenderModel model, Rect bounds)
    {
        var bands = new List<MeshFieldBandVisual>(model.Bands.Count);
        var rows = new List<MeshFieldLegendRow>(model.Bands.Count);

        foreach (var band in model.Bands)
        {
            var fill = MeshFieldPalette.BrushAt(band.RampPosition);
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                foreach (var polygon in band.Polygons)
                {
                    // A run of fewer than three points encloses no area, so it begins no figure.
                    if (polygon.Count < 3) continue;

                    // The figure is closed, so the edge from the last point back to the first is
                    // drawn without repeating polygon[0] in the list.
                    ctx.BeginFigure(ToCanvas(polygon[0].X, polygon[0].Y, bounds), isFilled: true, isClosed: true);
                    for (var i = 1; i < polygon.Count; i++)
                        ctx.LineTo(ToCanvas(polygon[i].X, polygon[i].Y, bounds), isStroked: true, isSmoothJoin: false);
                }
            }
            // Once frozen, the geometry is read-only and can be used from threads other than the
            // one that built it.
            geometry.Freeze();
            bands.Add(new MeshFieldBandVisual(geometry, fill, $"{model.Format(band.Lower)} to {model.Format(band.Upper)}"));
        }

        // Listed topmost band first, so the highest intensity sits at the top of the legend.
        for (var i = model.Bands.Count - 1; i >= 0; i--)
        {
            var upper = model.Format(model.Bands[i].Upper);
            // bands was filled in the same order as model.Bands, so index i gives this band's own
            // brush.
            rows.Add(new MeshFieldLegendRow(bands[i].Fill, upper));

            // Where the scale ends a range below this band, an unfilled row states the value
            // this band begins from, unless it reads the same as its upper end.
            if (i > 0 && model.Scale.EndsRange(i - 1))
            {
                var lower = model.Format(model.Bands[i].Lower);
                rows.Add(new MeshFieldLegendRow(null, lower == upper ? string.Empty : lower));
            }
        }

        return new MeshFieldDrawing(
            bands,
            rows,
            Title: $"{model.Symbol} [{model.Unit}]",
            MaximumLabel: $"{model.Format(model.Maximum)} {model.Unit}",
            MinimumLabel: $"{model.Format(model.Minimum)} {model.Unit}",
            BasisNote: model.BasisNote);
    }

    /// <summary>
    /// Metres become millimetres, then shift by the bounds origin: x = 0.25 m with bounds.X = 100
    /// gives 250 − 100 = 150.
    /// </summary>
    private static Point ToCanvas(double x_m, double y_m, Rect bounds) =>
        new((x_m * 1000.0) - bounds.X, (y_m * 1000.0) - bounds.Y);
}
