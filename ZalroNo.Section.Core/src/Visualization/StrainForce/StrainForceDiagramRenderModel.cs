namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// One strain and force diagram, ready to draw: where each panel sits and how big it is.
/// </summary>
public sealed record StrainForceDiagramRenderModel(

    StrainForceSectionPanel Section,

    StrainForceStrainPanel Strain,

    StrainForceForcePanel Force,

    double FigureTop,

    double FigureZoom)
{
    /// <summary>
    /// Placeholder with empty panels; a zoom of 1 leaves sizes unscaled, and the figure starts at
    /// the top.
    /// </summary>
    public static StrainForceDiagramRenderModel Empty { get; } = new(
        StrainForceSectionPanel.Empty,
        StrainForceStrainPanel.Empty,
        StrainForceForcePanel.Empty,
        FigureTop: 0d,
        FigureZoom: 1d);
}
