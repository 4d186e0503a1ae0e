using ZalroNo.Section.DesignCodes.Fire;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// EN 1168 Table G.2: the share <c>r</c> of the cold shear resistance that is kept in fire.
/// </summary>
public static class HollowCoreFireShear
{
  /// <summary>The clause the reading cites.</summary>
  public const string Clause = "EN 1168 G.2";

  /// <summary>
  /// Every step this class builds cites this table.
  /// </summary>
  private const string TableG2 = "EN 1168 Table G.2";

  /// <summary>Table G.2's depth columns, 160 to 400 in 40 mm.</summary>
  private static readonly double[] Edges_mm = [160, 200, 240, 280, 320, 360, 400];

  /// <summary>Table G.2's shallowest depth.</summary>
  public const double MinDepth_mm = 160;

  /// <summary>Table G.2's deepest depth.</summary>
  public const double MaxDepth_mm = 400;

  /// <summary>The support length that Table G.2 is tabulated for.</summary>
  public const double TabulatedSupportLength_mm = 70;

  /// <summary>The row that a fire resistance class reads Table G.2 at, or null when it owes none.</summary>
  public static IReadOnlyList<double>? RowAt(FireDuration duration) => duration switch
  {
    FireDuration.Minutes30 => null,
    FireDuration.Minutes60 => [0.70, 0.65, 0.60, 0.60, 0.60, 0.55, 0.55],
    FireDuration.Minutes90 => [0.65, 0.60, 0.60, 0.60, 0.55, 0.50, 0.50],
    FireDuration.Minutes120 => [0.60, 0.60, 0.55, 0.55, 0.50, 0.50, 0.50],
    FireDuration.Minutes180 => [0.45, 0.50, 0.50, 0.50, 0.45, 0.45, 0.45],
  };

  /// <summary>
  /// Table G.2's <c>r</c> from <paramref name="row"/> at the depth <paramref name="h"/>. Between two depth columns it
  /// is read linearly.
  /// </summary>
  /// <remarks>
  /// Null outside the table's 160 to 400 mm.
  /// </remarks>
  public static StepExpr? R(IReadOnlyList<double> row, Length h)
  {
    var depth_mm = h.Millimeters;
    // Both ends count as inside: 160 and 400 mm are read, 159.9 mm is not.
    if (depth_mm is < MinDepth_mm or > MaxDepth_mm)
      return null;

    // With depth at most 400 mm, the loop stops by index 5, so indexUnder + 1 stays within the
    // seven columns. A depth on an edge lands as the upper end of its interval: 200 mm gives index
    // 0.
    var indexUnder = 0;
    while (depth_mm > Edges_mm[indexUnder + 1]) indexUnder++;

    var depth_1mm = Edges_mm[indexUnder];
    var depth_2mm = Edges_mm[indexUnder + 1];
    // The row must hold one entry per depth column, seven in all.
    var r1 = row[indexUnder];
    var r2 = row[indexUnder + 1];

    // Equal neighbours or a depth on a column need no interpolation and carry no explanation.
    if (r1 == r2 || depth_mm == depth_1mm || depth_mm == depth_2mm)
      return Step(new Const(depth_mm == depth_2mm ? r2 : r1), null);

    // The depths enter in metres. Only their ratio is used, so the unit cancels.
    var depth = Expr.Var("h", h, LengthUnit.Meter) with { Label = "slab depth" };
    var depth_1 = Expr.Var("h_1", Length.FromMillimeters(depth_1mm), LengthUnit.Meter)
      with { Label = "lower tabulated depth" };
    var depth_2 = Expr.Var("h_2", Length.FromMillimeters(depth_2mm), LengthUnit.Meter)
      with { Label = "upper tabulated depth" };
    var r_1 = Expr.Var("r_1", r1, 2) with { Label = "shear share at lower depth" };
    var r_2 = Expr.Var("r_2", r2, 2) with { Label = "shear share at upper depth" };

    // Example, R 60 at 220 mm: 0.65 + (0.22 − 0.20)/(0.24 − 0.20)·(0.60 − 0.65) = 0.625.
    return Step(
      r_1 + (depth - depth_1) / (depth_2 - depth_1) * (r_2 - r_1), HollowCoreFireCopy.Interpolated);
  }

  private static StepExpr Step(Expr inner, string? explanation) =>
    Expr.Step("r", inner, "Share of the cold shear resistance kept in fire",
      UnitConversion.Dimensionless, mandatoryDecimals: 2, optionalDecimals: 1) with
    { EurocodeRef = TableG2, Explanation = explanation };
}
