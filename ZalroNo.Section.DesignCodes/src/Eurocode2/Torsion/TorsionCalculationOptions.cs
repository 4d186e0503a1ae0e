namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

/// <summary>
///     Torsion design options.
/// </summary>
public record TorsionCalculationOptions(
    Pressure? CharacteristicConcreteStrength = null,
    CrackedUncrackedRegime? Regime = null,
    double? CotTheta = null,
    bool OptimizeForMinimumReinforcement = true,
    Force? AppliedAxialForce = null,
    Force? AppliedShearForce = null) {
  /// <summary>
  ///     Effective regime; null defaults to cracked.
  /// </summary>
  public CrackedUncrackedRegime EffectiveRegime => Regime ?? new CrackedUncrackedRegime.Cracked(null);

  /// <summary>
  ///     Hollow-wall longitudinal steel (own or composition-shared).
  /// </summary>
  public required TorsionWallSteel WallSteel { get; init; }

  /// <summary>
  ///     Ductility class of the links.
  /// </summary>
  public required DuctilityClass LinkDuctility { get; init; }

  /// <summary>
  ///     Transfer side for pretensioned members.
  /// </summary>
  public PretensionedTransferPosition? TransferPosition { get; init; }

  /// <summary>
  ///     Composition-created shared axial-stress nodes; null creates a fresh instance.
  /// </summary>
  internal SectionAxialStress.Nodes? SharedAxialStress { get; init; }

  /// <summary>
  ///     Strut-angle request built from CotTheta and OptimizeForMinimumReinforcement.
  /// </summary>
  internal StrutAngleRequest StrutAngle =>
      StrutAngleRequest.From(CotTheta, OptimizeForMinimumReinforcement);

  /// <summary>
  /// Pairs the applied axial and shear forces into the actions the strut-angle request works with.
  /// Either force may be null and is passed on unchanged. The property is recomputed on every read,
  /// so a copy made with `with` and new forces never carries stale actions.
  /// </summary>
  internal StrutAngleActions StrutAngleActions => new(AppliedAxialForce, AppliedShearForce);

  /// <summary>
  ///     Composition-created shared namespaced strut-angle symbol; null creates a fresh one.
  /// </summary>
  internal Expr? SharedStrutAngle { get; init; }
}
