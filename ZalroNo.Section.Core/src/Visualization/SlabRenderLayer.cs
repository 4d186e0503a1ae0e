namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// A slab reinforcement layer to draw: bars of one diameter at one spacing, centred at DepthY (mm).
/// </summary>
public sealed record SlabRenderLayer(double DepthY, double Diameter, double Spacing);
