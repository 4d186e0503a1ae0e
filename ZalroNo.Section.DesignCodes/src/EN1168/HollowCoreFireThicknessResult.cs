using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.EN1168;

/// <summary>
/// The fire bending utilization of the hollow core, the needed slab depth and the shear/torsion limit checks, as the
/// panel reads them.
/// </summary>
/// <param name="Utilization">The fire bending ratio with its verdict.</param>
/// <param name="T_e">The needed overall depth. Null when none is prescribed.</param>
/// <param name="LimitChecks">The shear/torsion limit checks. Empty when there are none.</param>
public sealed record HollowCoreFireThicknessResult(
  RatioCheck Utilization,
  CalcValue<Length>? T_e,
  IReadOnlyList<LimitCheck> LimitChecks) : IPopupDesignResult
{
  /// <summary>The utilization as an expression.</summary>
  public Expr UtilizationExpr => Utilization.Eta;

  /// <summary>The utilization as a number.</summary>
  public double UtilizationRatio => Utilization.Ratio;
}
