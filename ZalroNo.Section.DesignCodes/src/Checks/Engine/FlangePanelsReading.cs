/*
 * Closed set of three outcomes for reading flange shear panels, only one of which carries the
 * panel list.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Engine;

using System.Collections.Generic;

internal abstract record FlangePanelsReading
{
  /// <summary>
  /// The private constructor lets only these nested records derive.
  /// </summary>
  private FlangePanelsReading() { }

  public sealed record Panels(IReadOnlyList<FlangeShearPanel> Each) : FlangePanelsReading;

  public sealed record BeyondBendingResistance : FlangePanelsReading;

  public sealed record Unresolved : FlangePanelsReading;
}
