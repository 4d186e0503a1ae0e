namespace ZalroNo.Section.Core.Visualization;

/// <summary>How to stroke a figure: world-space width and dash pattern.</summary>
/// <param name="WorldThickness">
/// Stroke width in figure units, or <see langword="null"/> for a hairline (a fixed number of
/// device pixels). A declared thickness scales with the view, so at wall-section scale a steel
/// face is a band of metal rather than a sub-pixel needle. A hairline is the right choice for
/// annotation that must stay crisp at every zoom, such as axes, labels, gridlines and markers.
/// </param>
/// <param name="LineStyle">Dash pattern.</param>
public sealed record SectionStroke(double? WorldThickness = null, SectionLineStyle LineStyle = SectionLineStyle.Solid)
{
    /// <summary>No stroke at all, for purely structural layers and fills.</summary>
    public static SectionStroke None { get; } = new(null, SectionLineStyle.Solid);
}

/// <summary>A set of figures drawn with one pen. Layering is just an ordered list of these.</summary>
/// <param name="Figures">Figures in this layer, stroked with <paramref name="Stroke"/>.</param>
/// <param name="Stroke">Stroke thickness and dash pattern for <paramref name="Figures"/>.</param>
public sealed record SectionLayer(IReadOnlyList<SectionFigure> Figures, SectionStroke Stroke)
{
    /// <summary>An empty layer with an inert stroke.</summary>
    public static SectionLayer Empty { get; } = new([], SectionStroke.None);
}
