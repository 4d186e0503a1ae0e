namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// One bar to draw, in mm. <paramref name="Label"/> overrides the diameter label; only a
/// <paramref name="Labelled"/> bar is labelled at all.
/// </summary>
public sealed record RenderBar(
    double X,
    double Y,
    double Diameter,
    string? Label = null,
    Guid? Id = null,
    bool FillByDiameter = false,
    bool Labelled = true);
