/*
 * Bundles the inputs for a shear-strength calculation into an immutable record: the required axis,
 * aggregate, shear axis, units and link ductility, and optional overrides that default to null.
 * Derived properties turn the overrides into a regime, strut-angle request and strut actions.
 */
using ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;
using ZalroNo.Section.DomainObjects.Expressions;
using ZalroNo.Section.DomainObjects.Materials;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;

public record ShearCalculationOptions(
    SectionAxisLetters AxisLetters,
    ShearAggregate AggregateForNationalAnnex,
    ShearAxis ShearAxis,
    PerMetreUnits Units,
    Pressure? CharacteristicConcreteStrength = null,
    CrackedUncrackedRegime? Regime = null,
    double? CotTheta = null,
    bool OptimizeForMinimumReinforcement = true,
    bool IncludeLoadReduction = true,
    ProvidedShearReinforcement? ProvidedStirrups = null,
    Force? AppliedAxialForce = null,
    ShearTensilePartition? TensilePartitionOverride = null,
    PretensionedTransferPosition? TransferPosition = null,
    Length? HollowCoreDepth = null,
    SectionMoments? AppliedMoments = null,
    Force? AppliedShearForce = null,
    ShearTopping? Topping = null)
{
    /// <summary>
    /// Required, so every construction must set it in an object initializer or compilation fails.
    /// </summary>
    public required DuctilityClass LinkDuctility { get; init; }
    public StagedShear? Staged { get; init; }

    /// <summary>
    /// With no regime given, this falls back to the cracked regime with a null argument.
    /// </summary>
    public CrackedUncrackedRegime EffectiveRegime =>
        Regime ?? new CrackedUncrackedRegime.Cracked(null);

    internal SectionAxialStress.Nodes? SharedAxialStress { get; init; }
    internal Expr? SharedStrutAngle { get; init; }

    /// <summary>
    /// Recomputed on each read from CotTheta and the optimization flag.
    /// </summary>
    internal StrutAngleRequest StrutAngle => StrutAngleRequest.From(CotTheta, OptimizeForMinimumReinforcement);

    /// <summary>
    /// A new instance on each read; either force may be null.
    /// </summary>
    internal StrutAngleActions StrutAngleActions => new(AppliedAxialForce, AppliedShearForce);
}
