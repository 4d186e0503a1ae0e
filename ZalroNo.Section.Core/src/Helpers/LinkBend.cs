namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// The link loop's bend: the cover measured to the bend's inner face, and the bend's
/// diameter.
/// </summary>
public sealed record LinkBend(double InnerFaceCover_mm, double BendDiameter_mm);
