namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// The size of one panel, in the units the caller lays out in.
/// </summary>
public readonly record struct StrainForcePanelSize(double Width, double Height);

/// <summary>
/// How big each panel of the strain and force diagram is, and how large the whole
/// figure is drawn within them.
/// </summary>
public sealed record StrainForcePanelLayout(

    StrainForcePanelSize Section,

    StrainForcePanelSize Strain,

    StrainForcePanelSize Force,

    double FigureZoom,

    bool StackedSection = false);
