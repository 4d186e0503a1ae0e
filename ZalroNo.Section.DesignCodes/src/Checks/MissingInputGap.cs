/*
 * Names the inputs a design check can wait on: load combinations per limit state, actions,
 * reinforcement and catalogue data, fire, creep and prestress data, and support and span data.
 */
namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>The input a check waits on.</summary>
public enum MissingInputGap
{
    /// <summary>
    /// Values are implicit from 0 in declaration order, so inserting a member renumbers every later
    /// one.
    /// </summary>
    UlsCombination,
    SlsCharacteristicCombination,
    SlsFrequentCombination,
    SlsQuasiPermanentCombination,
    EquCombination,
    AccidentalCombination,
    ShearForce,
    CombinedShearAndTorsion,
    BendingDemand,
    Reinforcement,
    BarsOnBothSides,
    SlabReinforcementLayers,
    CatalogReference,
    StrandReference,
    AnalysableSection,
    ReleaseTensileStrength,
    FireClass,
    FireCombination,
    FireExposure,
    SupportCondition,
    BucklingLengthInFire,
    Bracing,
    WallFireExposure,
    DryingExposure,
    PrestressLosses,
    CreepCoefficient,
    PrestressAgeAtTransfer,
    LoadingCondition,
    InterfaceRoughness,
    ToppingCastingAge,
    BearingSupport,
    SlabSpan
}
