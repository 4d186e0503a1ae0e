namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// Completed render model for the MxMyN 3D chart. Every number the renderer needs is held here,
/// so no value is derived during a draw.
/// </summary>
/// <param name="ZScale">Applied to every point's Z by the renderer; Mx and My must be supplied unscaled.</param>
/// <param name="MxMax">Largest shown |Mx|.</param>
/// <param name="MyMax">Largest shown |My|.</param>
/// <param name="NMaxScaled">Extreme N in the same scaled space Z is in.</param>
/// <param name="DataBounds">Axis-aligned bounds of everything the renderer draws geometrically; null when there is nothing to draw.</param>
public sealed record MxMyN3DRenderModel(
    double ZScale,
    double MxMax,
    double MyMax,
    double NMaxScaled,
    RenderBounds3D? DataBounds,
    MxMyN3DAxesSpec? Axes,
    IReadOnlyList<LoadCaseSphereVisual> Spheres,
    IReadOnlyList<SlsContextSphereVisual> SlsContext)
{
    /// <summary>
    /// The model for a chart with nothing to show: no geometry, no axes.
    /// </summary>
    public static MxMyN3DRenderModel Empty { get; } = new(
        ZScale: 1.0,
        MxMax: 0,
        MyMax: 0,
        NMaxScaled: 0,
        DataBounds: null,
        Axes: null,
        Spheres: [],
        SlsContext: []);
}
