using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// A complete set of national-annex parameters for EN 1992-1-1 with a
/// country's designated Nationally Determined Parameters applied. The type is
/// the same regardless of country or design context — only the values differ.
/// Stresses are held as Pressure and distances as Length.
/// </summary>
public sealed record NationalAnnexProfile
{
    /// <summary>Country name.</summary>
    public required string Name { get; init; }

    /// <summary>ISO 3166-1 alpha-2 country code.</summary>
    public required string CountryCode { get; init; }

    /// <summary>Annex version code.</summary>
    public string? VersionCode { get; init; }

    /// <summary>Partial factor for concrete, γ<sub>C</sub>.</summary>
    public required double GammaConcrete { get; init; }

    /// <summary>Partial factor for reinforcing steel, γ<sub>S</sub>.</summary>
    public required double GammaSteel { get; init; }

    /// <summary>Partial factor for concrete in accidental situations.</summary>
    public required double GammaConcreteAccidental { get; init; }

    /// <summary>Partial factor for reinforcing steel in accidental actions.</summary>
    public required double GammaSteelAccidental { get; init; }

    /// <summary>Coefficient for long-term compressive strength effects, α<sub>cc</sub>.</summary>
    public required double AlphaCC { get; init; }

    /// <summary>Coefficient for long-term tensile strength effects, α<sub>ct</sub>.</summary>
    public required double AlphaCT { get; init; }

    /// <summary>Minimum yield strength of the designated reinforcing steel.</summary>
    public required Pressure MinimumYieldStrength { get; init; }

    /// <summary>Maximum yield strength of the designated reinforcing steel.</summary>
    public required Pressure MaximumYieldStrength { get; init; }

    /// <summary>Fabrication tolerance for nominal cover.</summary>
    public required Length CoverTolerance { get; init; }

    /// <summary>The admissible lower bound for cot θ, cot θ<sub>min</sub> (EN 1992-1-1 §6.2.3(2)).</summary>
    public required double CotThetaMin { get; init; }

    /// <summary>The admissible upper bound for cot θ, cot θ<sub>max</sub> (EN 1992-1-1 §6.2.3(2)).</summary>
    public required double CotThetaMax { get; init; }

    /// <summary>The upper bound for cot θ of a prestressed member where the annex sets its own; null otherwise.</summary>
    public double? CotThetaMaxPrestressed { get; init; }

    /// <summary>The cot θ<sub>f</sub> range for members with a compressed flange (EN 1992-1-1 §6.2.3(7)).</summary>
    public required CotThetaFRange CotThetaFCompressionFlange { get; init; }

    /// <summary>The cot θ<sub>f</sub> range for members with a tensioned flange (EN 1992-1-1 §6.2.3(7)).</summary>
    public required CotThetaFRange CotThetaFTensionFlange { get; init; }

    /// <summary>The `k` factor in the web–flange compression interface check (EN 1992-1-1 §6.2.4).</summary>
    public required double WebFlangeShearK { get; init; }

    /// <summary>Whether the structural-class reduction (EN 1992-1-1 §4.4.1.3) is applied.</summary>
    public required bool IsStructuralClassUsed { get; init; }

    /// <summary>Whether the EN 1990 Annex C safety class factors apply.</summary>
    public required bool UsesSafetyClassFactor { get; init; }

    /// <summary>The national annex's unbonded-tendon stress increase Δσ<sub>p</sub> (EN 1992-1-1 §5.10.8(1)). The recommended value is 100 MPa; a national annex may give a different one.</summary>
    public Pressure UnbondedTendonStressIncrease { get; init; } = Pressure.FromMegapascals(100.0);

    /// <summary>The partial safety factor applied to the strength of prestressing tendons.</summary>
    public double PrestressingSteelSafetyFactor { get; init; } = 1.15;

    /// <summary>The national annex's crack-control scheme for bonded prestressed members, or null where EN 1992-1-1's own rule is used unmodified.</summary>
    public required PrestressBondedCrackControlScheme? PrestressBondedCrackControlScheme { get; init; }

    /// <summary>The annex's k-factor curve.</summary>
    public required KFactorCurve KFactor { get; init; }

    /// <summary>The annex's k₃ model for crack spacing, or null where EN 1992-1-1's own value is used unchanged.</summary>
    public required CrackSpacingK3Model? CrackSpacingK3Model { get; init; }

    /// <summary>The annex's coefficient for the minimum shear resistance v<sub>min</sub> (EN 1992-1-1 §6.2.2(1)).</summary>
    public required double VMinCoefficient { get; init; }

    /// <summary>The annex's C<sub>Rd,c</sub> model for the shear resistance of members without shear reinforcement (EN 1992-1-1 §6.2.2(1)), or null where none applies.</summary>
    public required CRdcModel? CRdcModel { get; init; }

    /// <summary>The annex's limit on the concrete strength used in shear, or null where none applies.</summary>
    public required ShearConcreteStrengthLimit? ShearConcreteStrengthLimit { get; init; }

    /// <summary>The annex's k₁ for the minimum clear spacing of bars, or null where none applies.</summary>
    public required BarClearSpacingK1? BarClearSpacingK1 { get; init; }

    /// <summary>The annex's upper bound on the inclined branch's strain, or null where none applies.</summary>
    public required InclinedBranchStrainLimit? InclinedBranchStrainLimit { get; init; }

    /// <summary>The annex's moment-redistribution limits (EN 1992-1-1 §5.5), or null where none apply.</summary>
    public required MomentRedistributionLimits? MomentRedistributionLimits { get; init; }

    /// <summary>The annex's replacement for EN 1992-1-1 §9.2.2(5)'s 0.08·√(f<sub>ck</sub>)/f<sub>yk</sub> formula, or null where that formula itself is used unmodified</summary>
    public required MinimumShearReinforcementCoefficient? MinimumShearReinforcementCoefficient { get; init; }

    /// <summary>The annex's beam link spacing limits (EN 1992-1-1 §9.2.2(6)/(8)), or null where none apply</summary>
    public required BeamLinkSpacingLimits? BeamLinkSpacingLimits { get; init; }

    /// <summary>The annex's k₁ for the axial-stress term in shear, or null where none applies</summary>
    public required ShearAxialStressK1? ShearAxialStressK1 { get; init; }

    /// <summary>The annex's cot θ limits under axial tension, or null where none apply</summary>
    public required CotThetaUnderAxialTension? CotThetaUnderAxialTension { get; init; }

    /// <summary>The annex's rule for biaxial shear demand, or null where none applies</summary>
    public required BiaxialShearDemand? BiaxialShearDemand { get; init; }

    /// <summary>The annex's slab spacing limits (EN 1992-1-1 §9.3.1.1(3)), or null where none apply</summary>
    public required SlabMaxSpacing? SlabMaxSpacing { get; init; }

    /// <summary>The annex's minimum column reinforcement, or null where none applies</summary>
    public required ColumnMinimumReinforcement? ColumnMinimumReinforcement { get; init; }

    /// <summary>The annex's maximum beam reinforcement, or null where none applies</summary>
    public required MaximumReinforcement? BeamMaximumReinforcement { get; init; }

    /// <summary>The annex's maximum column reinforcement, or null where none applies</summary>
    public required MaximumReinforcement? ColumnMaximumReinforcement { get; init; }

    /// <summary>The annex's column link spacing, or null where none applies</summary>
    public required ColumnLinkSpacing? ColumnLinkSpacing { get; init; }

    /// <summary>The annex's minimum column bar diameter</summary>
    public required Length ColumnMinimumBarDiameter { get; init; }

    /// <summary>The annex's minimum vertical reinforcement of walls, or null where none applies</summary>
    public required WallMinimumVerticalReinforcement? WallMinimumVerticalReinforcement { get; init; }

    /// <summary>The annex's maximum vertical reinforcement of walls, or null where none applies</summary>
    public required WallMaximumVerticalReinforcement? WallMaximumVerticalReinforcement { get; init; }

    /// <summary>The national annex's SLS lower prestress limit factor, or null where none applies.</summary>
    public required LowerPrestressFactor? LowerPrestressFactor { get; init; }

    /// <summary>The national annex's SLS upper stress-limit factors (EN 1992-1-1 §7.2), or null where none apply.</summary>
    public required UpperPrestressFactor? UpperPrestressFactor { get; init; }

    /// <summary>The national annex's SLS stress limits for reinforcement and prestressing steel, or null where none apply.</summary>
    public required ServiceabilityStressLimits? ServiceabilityStressLimits { get; init; }

    /// <summary>The national minimum concrete cover for durability, c_min,dur, per exposure class, or null where the annex carries no such table.</summary>
    public required ExposureTable<Length>? SimpleCover { get; init; }

    /// <summary>The national maximum crack width, w_max, per exposure class, or null where the annex carries no such table. A null entry marks an exposure class whose w_max is not bounded.</summary>
    public required ExposureTable<Length?>? SimpleCrackWidth { get; init; }

    /// <summary>The annex's scaling of crack width with cover, or <see langword="null"/> where none applies.</summary>
    public required CrackWidthCoverScaling? CrackWidthCoverScaling { get; init; }

    /// <summary>The national crack-control rule for reinforced concrete per exposure class, or null where none applies.</summary>
    public required ExposureTable<ReinforcedCrackWidthCombination>? ReinforcedCrackWidthCombination { get; init; }

    /// <summary>The governed-tension-depth h_s,min floor, or <see langword="null"/> where this national annex keeps EN 1992-1-1's own plain tension depth h_s unchanged.</summary>
    public required EffectiveTensionDepthFloor? EffectiveTensionDepthFloor { get; init; }

    /// <summary>The national minimum concrete strength class per exposure class, or null where the annex carries no such table.</summary>
    public required ExposureTable<(string Str, bool Family)>? ConcreteGrade { get; init; }

    /// <summary>The national maximum equivalent water–cement ratio per exposure class, or null where the annex carries no such table. A null entry marks a class without a limit.</summary>
    public required ExposureTable<double?>? MaximumVctEkv { get; init; }

    /// <summary>Freeze–thaw counterpart of <see cref="ConcreteGrade"/>, or null where the annex carries no such table.</summary>
    public required FreezeThawTable<(string Str, bool Family)>? ConcreteGradeXf { get; init; }

    /// <summary>Freeze–thaw counterpart of <see cref="MaximumVctEkv"/>, or null where the annex carries no such table.</summary>
    public required FreezeThawTable<double?>? MaximumVctEkvXf { get; init; }

    /// <summary>The annex's cited clause reference for cover durability.</summary>
    public required string MinimumCoverDurabilityReference { get; init; }

    /// <summary>The annex's cited clause reference for maximum crack width.</summary>
    public required string MaxCrackWidthReference { get; init; }

    /// <summary>The annex's cited clause reference for the SLS crack-control safety factor.</summary>
    public required string CrackSafetyFactorReference { get; init; }

    /// <summary>The annex's cited clause reference for the minimum concrete grade.</summary>
    public required string MinimumConcreteGradeReference { get; init; }

    /// <summary>The annex's descriptive note on the minimum concrete grade.</summary>
    public string MinimumConcreteGradeNote { get; init; } = string.Empty;

    /// <summary>The annex's cited clause reference for the maximum ec,eq,i limit.</summary>
    public required string MaximumVctEkvReference { get; init; }

    /// <summary>This national annex's own cover durability model, or null where no such model applies.</summary>
    public required ICoverDurabilityModel? CoverModel { get; init; }

    /// <summary>This national annex's own crack-control stress model, or null where no such model applies.</summary>
    public required ICrackingStressModel? CrackingModel { get; init; }
}
