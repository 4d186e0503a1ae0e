namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The identity of a design check: the category it is presented under, what the check is called, and the
/// clause it cites.</summary>
/// <param name="Category">The category the check is presented under, e.g. <see cref="DesignCheckCategory.ULS"/> for
/// an ultimate limit state check or <see cref="DesignCheckCategory.SLS"/> for serviceability.</param>
/// <param name="DisplayName">What the check is called.</param>
/// <param name="Ec2Paragraph">The clause this project cites for it.</param>
public sealed record CheckIdentity(
  DesignCheckCategory Category,
  string DisplayName,
  string Ec2Paragraph);

/// <summary>The design check identities this project holds.</summary>
public static class DesignCheckCatalog
{
  /// <summary>The citation used for the restrained-member crack-width route drawn from CIRIA C766.</summary>
  public const string CiriaC766Citation = "CIRIA C766";

  /// <summary>The display name, category, and clause this project cites for a check type.</summary>
  public static CheckIdentity Identity(DesignCheckType type) => type switch
  {
    DesignCheckType.UlsBending => new(DesignCheckCategory.ULS, "Bending", "6.1"),
    DesignCheckType.UlsShear => new(DesignCheckCategory.ULS, "Shear", "6.2"),

    DesignCheckType.UlsTorsion => new(DesignCheckCategory.ULS, "Torsion", "6.3"),
    DesignCheckType.UlsShearTorsionInteraction => new(DesignCheckCategory.ULS, "Shear-torsion", "6.3.2(4)"),
    DesignCheckType.UlsTorsionLinks => new(DesignCheckCategory.ULS, "Torsion links", "6.3.2(2)"),
    DesignCheckType.PrestressBrittleFailure => new(DesignCheckCategory.ULS, "Brittle failure", "5.10.1(6)"),

    DesignCheckType.UlsInterfaceShear => new(DesignCheckCategory.ULS, "Interface shear", "6.2.5"),

    DesignCheckType.MemberCrackedState => new(DesignCheckCategory.SLS, "Cracking", "7.1(2)"),
    // End anchorage is a detailing/ULS design check (EC2 §9.2.1.4), not serviceability.
    DesignCheckType.MemberEndAnchorage => new(DesignCheckCategory.ULS, "End anchorage", "9.2.1.4"),

    DesignCheckType.MemberBearingLength => new(DesignCheckCategory.Detailing, "Bearing length", "10.9.5.2"),
    DesignCheckType.LedgeSlabBearing => new(DesignCheckCategory.Detailing, "Slab bearing on the ledge", "10.9.5.2"),
    DesignCheckType.LedgeTie => new(DesignCheckCategory.ULS, "Ledge tie", "6.5.3"),
    DesignCheckType.LedgeHangers => new(DesignCheckCategory.ULS, "Hanger links", "9.2.5"),
    DesignCheckType.LinksNearASupport =>
      new(DesignCheckCategory.ULS, "Links under a load near a support", "6.2.3(8)"),
    DesignCheckType.LedgeNode => new(DesignCheckCategory.ULS, "Ledge node", "6.5.4"),

    DesignCheckType.BeamSplittingAtRelease =>
      new(DesignCheckCategory.Prestress, "Splitting at release", "fib Model Code 2010 §7.13.6.5.4"),
    DesignCheckType.BeamBurstingAtRelease =>
      new(DesignCheckCategory.Prestress, "Bursting at release", "fib Model Code 2010 §7.13.6.5.2"),
    DesignCheckType.BeamSpallingAtRelease =>
      new(DesignCheckCategory.Prestress, "Spalling at release", "EN 1992-1-1 §8.10.2.2(4), §8.10.3(4)"),

    // Serviceability movement and deflection criteria.
    DesignCheckType.MemberSag => new(DesignCheckCategory.SLS, "Sag (QP)", "7.4.1(4)"),
    DesignCheckType.MemberMovementAfterFinishes =>
      new(DesignCheckCategory.SLS, "Movement after the finishes", "7.4.1(5)"),
    DesignCheckType.BeamLateralStability => new(DesignCheckCategory.Detailing,
      "Lateral stability screening", "EN 1992-1-1 5.9(3)"),
    DesignCheckType.LedgeNibLinks => new(DesignCheckCategory.Detailing, "Ledge links", "J.3"),

    DesignCheckType.MemberTopFibreTension => new(DesignCheckCategory.SLS, "Top-fibre tension", "7.1(2)"),
    DesignCheckType.SlsConcreteStress => new(DesignCheckCategory.SLS, "Concrete stress", "7.2(2)"),
    DesignCheckType.SlsConcreteStressQuasiPermanent => new(DesignCheckCategory.SLS, "Concrete stress (QP)", "7.2(3)"),
    DesignCheckType.SlsSteelStress => new(DesignCheckCategory.SLS, "Steel stress", "7.2(5)"),
    DesignCheckType.SlsCrackWidth => new(DesignCheckCategory.SLS, "Crack width", "7.3"),

    // Reinforcement detailing.
    DesignCheckType.DetailingReinforcement =>
      new(DesignCheckCategory.Detailing, "Reinforcement limits", "9.2.1.1"),
    DesignCheckType.DetailingBarSpacing => new(DesignCheckCategory.Detailing, "Minimum clear spacing", "8.2"),
    DesignCheckType.DetailingTendonSpacing => new(DesignCheckCategory.Detailing, "Tendon spacing", "8.10.1.2"),
    DesignCheckType.DetailingCover => new(DesignCheckCategory.Detailing, "Cover", "4.4.1"),
    DesignCheckType.DetailingStirrups => new(DesignCheckCategory.Detailing, "Stirrup detailing", "9.2.2"),
    DesignCheckType.DetailingLinkMandrel => new(DesignCheckCategory.Detailing, "Link mandrel diameter", "8.3(2)"),

    // Prestress.
    DesignCheckType.PrestressJacking => new(DesignCheckCategory.Prestress, "Jacking stress", "5.10.2.1"),
    DesignCheckType.PrestressInitialForce => new(DesignCheckCategory.Prestress, "Initial prestress", "5.10.3"),
    DesignCheckType.PrestressTransferConcrete =>
      new(DesignCheckCategory.Prestress, "Transfer concrete stress", "5.10.2.2(5)"),
    // Long-term tendon stress is a serviceability verification, so it lives under the SLS category.
    DesignCheckType.SlsPrestressTendonStress => new(DesignCheckCategory.SLS, "Tendon stress", "7.2(5)"),
    DesignCheckType.PrestressDecompression => new(DesignCheckCategory.SLS, "Decompression", "7.3.1"),

    // Slab serviceability / detailing.
    DesignCheckType.DetailingSlabMaxSpacing => new(DesignCheckCategory.Detailing, "Maximum bar spacing", "9.3.1.1(3)"),
    // Minimum reinforcement for crack control.
    DesignCheckType.SlsMinReinforcementCrackControl =>
      new(DesignCheckCategory.SLS, "Crack control reinforcement", "7.3.2"),
    // Side-face reinforcement, Cl. 7.3.3(3).
    DesignCheckType.SlsSkinReinforcement => new(DesignCheckCategory.SLS, "Side reinforcement", "7.3.3(3)"),
    // Crack width under restrained imposed deformation, EN 1992-3 Annex M.
    DesignCheckType.SlsRestraintCrackWidth => new(DesignCheckCategory.SLS, "Restraint crack width", "EN 1992-3 M.1"),

    DesignCheckType.UlsLongitudinalChordAdequacy => new(DesignCheckCategory.ULS, "Tension chord", "6.2.3(7)"),
    DesignCheckType.UlsWebFlangeShear => new(DesignCheckCategory.ULS, "Web-flange shear", "6.2.4"),

    // Hollow-core product standard (EN 1168).
    DesignCheckType.HollowCoreWebShear =>
      new(DesignCheckCategory.ULS, "Web shear tension", "EN 1168 §4.3.3.2.2.3"),
    DesignCheckType.HollowCoreFilledCores =>
      new(DesignCheckCategory.ULS, "Filled-core shear", "EN 1168 Annex F.3 (informative)"),
    DesignCheckType.HollowCoreToppingShearTension =>
      new(DesignCheckCategory.ULS, "Composite web shear tension", "EN 1168 Annex F.2.2 (informative)"),

    DesignCheckType.HollowCoreSpallingAtRelease =>
      new(DesignCheckCategory.Prestress, "Spalling at release", "EN 1168 §4.3.3.2.1"),
    DesignCheckType.ProductStandardNotIdentified => new(DesignCheckCategory.ULS, "Product standard", ""),
    // Fire resistance.
    DesignCheckType.FireSlabThickness => new(DesignCheckCategory.ULS, "Fire slab thickness", "EN 1168 G.2"),
    DesignCheckType.FireStrandAxisDistance =>
      new(DesignCheckCategory.ULS, "Fire axis distance", "EN 1992-1-2 Table 5.8"),
    DesignCheckType.FireShearAtSupport => new(DesignCheckCategory.ULS, "Fire shear at support", "EN 1168 Table G.2"),
    DesignCheckType.FireSolidSlabThickness =>
      new(DesignCheckCategory.ULS, "Fire slab thickness", "EN 1992-1-2 Table 5.8"),
    DesignCheckType.FireAxisDistance =>
      new(DesignCheckCategory.ULS, "Fire resistance, slab", "EN 1992-1-2 Table 5.8"),
    DesignCheckType.FireBeamAxisDistance =>
      new(DesignCheckCategory.ULS, "Fire resistance, beam", "EN 1992-1-2 Tables 5.5, 5.6"),
    DesignCheckType.FireColumn =>
      new(DesignCheckCategory.ULS, "Fire resistance, column", "EN 1992-1-2 Tables 5.2a, 5.2b, Annex C"),
    DesignCheckType.FireWall => new(DesignCheckCategory.ULS, "Fire resistance, wall", "EN 1992-1-2 Table 5.4"),

    // The results page's default rows.
    DesignCheckType.BondAnchorage => new(DesignCheckCategory.Detailing, "Bond and anchorage", "8.4"),
    DesignCheckType.ShearSection => new(DesignCheckCategory.ULS, "Shear, section", "6.2.2"),
    DesignCheckType.BeamShear => new(DesignCheckCategory.ULS, "Shear, beam", "6.2.3"),
    DesignCheckType.ShearInteraction => new(DesignCheckCategory.ULS, "Shear interaction", "6.2.3(7)"),
    DesignCheckType.SlabVEdPunchingShear => new(DesignCheckCategory.ULS, "Punching shear", "6.4.3"),
    DesignCheckType.SlabPunchingShearSet => new(DesignCheckCategory.ULS, "Punching shear reinforcement", "6.4.5"),
    DesignCheckType.TransverseReinforcement => new(DesignCheckCategory.Detailing, "Transverse reinforcement", "9.3.1.1(2)"),
    DesignCheckType.SlabReinforcementDesign => new(DesignCheckCategory.Detailing, "Slab reinforcement", "9.3.1"),
    DesignCheckType.CrackWidthForSlabs => new(DesignCheckCategory.SLS, "Crack width, slab", "7.3.4"),
    DesignCheckType.CrackWidthAtSetOfBars => new(DesignCheckCategory.SLS, "Crack width at a set of bars", "7.3.4"),
    DesignCheckType.BeamDeflection => new(DesignCheckCategory.SLS, "Deflection, beam", "7.4"),
    DesignCheckType.SlabDeflection => new(DesignCheckCategory.SLS, "Deflection, slab", "7.4"),
    DesignCheckType.MaximumLongitudinalF => new(DesignCheckCategory.Detailing, "Maximum longitudinal reinforcement", "9.2.1.1(3)"),
  };

  /// <summary>The restrained-member crack width computed by the CIRIA C766 route, presented under
  /// <see cref="DesignCheckCategory.CiriaC766"/>.</summary>
  public static CheckIdentity RestraintCrackWidthUnderCiriaC766 { get; } =
    new(DesignCheckCategory.CiriaC766, "Restraint crack width", "CIRIA C766");

  /// <summary>The compression chord check, EC2 §6.3.2(3).</summary>
  public static CheckIdentity ChordWhereTheCompressionChordGoverns { get; } =
    new(DesignCheckCategory.ULS, "Compression chord", "6.3.2(3)");
}
