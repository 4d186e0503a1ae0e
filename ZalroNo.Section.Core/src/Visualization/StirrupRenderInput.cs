namespace ZalroNo.Section.Core.Visualization;

using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.State;

/// <summary>
/// Per-member stirrup rendering input: bar diameter, leg topology, bend diameter, region, outer cover
/// in mm, and the cage placement.
/// </summary>
public sealed record StirrupRenderInput(
  double Diameter,
  StirrupLegs Legs,
  double BendDiameter,
  StirrupRegion Region,
  double OuterCoverMm,
  CagePlacement Placement);
