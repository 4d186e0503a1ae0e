/*
 * Names the stages of a design-check run that IDesignCheckProfiler.Record receives, each paired
 * with its elapsed time.
 */
namespace ZalroNo.Section.DesignCodes.Checks.Profiling;

/// <summary>A timed stage of a design-check run.</summary>
public enum DesignCheckStage
{
    /// <summary>
    /// Implicit values count from 0 in declaration order, so inserting a member renumbers every
    /// later one.
    /// </summary>
    Basis,
    UlsBending,
    UlsShear,
    UlsTorsion,
    UlsShearTorsionInteraction,
    UlsTorsionLinks,
    UlsLongitudinalChordAdequacy,
    UlsWebFlangeShear,
    UlsInterfaceShear,
    HollowCoreEn1168,
    ProductStandard,
    Fire,
    SlsConcreteStress,
    SlsConcreteStressQuasiPermanent,
    SlsSteelStress,
    SlsCrackWidth,
    SlsMinReinforcementCrackControl,
    SlsSkinReinforcement,
    SlsRestraintCrackWidth,
    PrestressJacking,
    PrestressInitialForce,
    PrestressTransferConcrete,
    SlsPrestressTendonStress,
    PrestressDecompression,
    PrestressBrittleFailure,
    Detailing,
    Insights
}
