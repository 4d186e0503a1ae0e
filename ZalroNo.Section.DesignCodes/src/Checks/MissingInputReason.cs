/*
 * Pairs the caveat a banner shows for a missing input with the MissingInputGap that names which
 * input was missing. The constructor is private, so every instance comes from a static factory
 * that fixes the gap and passes the caller's caveat through unchanged. Only Combination derives
 * its gap: each of the six listed LimitState values selects its own combination gap. The switch
 * has no discard arm, so any other value makes it throw SwitchExpressionException. Being a record,
 * two reasons are equal only when both caveat and gap match.
 */
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// A missing input with the <see cref="MissingInputGap"/> that blocked it.
/// </summary>
public sealed record MissingInputReason
{
    /// <summary>
    /// Private, so a gap can be chosen only by calling the factory named after it, never paired
    /// freely with a caveat.
    /// </summary>
    private MissingInputReason(string caveat, MissingInputGap gap)
    {
        Caveat = caveat;
        Gap = gap;
    }

    /// <summary>The caveat the banner reads.</summary>
    public string Caveat { get; }

    /// <summary>The input's identity.</summary>
    public MissingInputGap Gap { get; }

    /// <remarks>
    /// One kind per demanded limit state.
    /// </remarks>
    public static MissingInputReason Combination(LimitState needed, string caveat) => new(
        caveat,
        needed switch
        {
            LimitState.ULS => MissingInputGap.UlsCombination,
            LimitState.SLS_Characteristic => MissingInputGap.SlsCharacteristicCombination,
            LimitState.SLS_Frequent => MissingInputGap.SlsFrequentCombination,
            LimitState.SLS_QuasiPermanent => MissingInputGap.SlsQuasiPermanentCombination,
            LimitState.EQU => MissingInputGap.EquCombination,
            LimitState.ACC => MissingInputGap.AccidentalCombination
        });

    /// <summary>
    /// From here on, each factory takes only the caveat and maps to one fixed gap. The gap
    /// therefore reflects which method was called, not what the caveat says.
    /// </summary>
    public static MissingInputReason ShearForce(string caveat) => new(caveat, MissingInputGap.ShearForce);

    /// <summary>
    /// A separate gap from ShearForce, so reasons from the two factories compare unequal even with
    /// identical caveat text.
    /// </summary>
    public static MissingInputReason CombinedShearAndTorsion(string caveat) =>
        new(caveat, MissingInputGap.CombinedShearAndTorsion);

    public static MissingInputReason BendingDemand(string caveat) =>
        new(caveat, MissingInputGap.BendingDemand);

    public static MissingInputReason Reinforcement(string caveat) =>
        new(caveat, MissingInputGap.Reinforcement);

    public static MissingInputReason BarsOnBothSides(string caveat) =>
        new(caveat, MissingInputGap.BarsOnBothSides);

    public static MissingInputReason SlabReinforcementLayers(string caveat) =>
        new(caveat, MissingInputGap.SlabReinforcementLayers);

    public static MissingInputReason CatalogReference(string caveat) =>
        new(caveat, MissingInputGap.CatalogReference);

    public static MissingInputReason StrandReference(string caveat) =>
        new(caveat, MissingInputGap.StrandReference);

    public static MissingInputReason AnalysableSection(string caveat) =>
        new(caveat, MissingInputGap.AnalysableSection);

    public static MissingInputReason ReleaseTensileStrength(string caveat) =>
        new(caveat, MissingInputGap.ReleaseTensileStrength);

    public static MissingInputReason FireClass(string caveat) => new(caveat, MissingInputGap.FireClass);

    public static MissingInputReason FireCombination(string caveat) =>
        new(caveat, MissingInputGap.FireCombination);

    public static MissingInputReason FireExposure(string caveat) =>
        new(caveat, MissingInputGap.FireExposure);

    public static MissingInputReason SupportCondition(string caveat) =>
        new(caveat, MissingInputGap.SupportCondition);

    public static MissingInputReason BucklingLengthInFire(string caveat) =>
        new(caveat, MissingInputGap.BucklingLengthInFire);

    public static MissingInputReason Bracing(string caveat) => new(caveat, MissingInputGap.Bracing);

    public static MissingInputReason WallFireExposure(string caveat) =>
        new(caveat, MissingInputGap.WallFireExposure);

    public static MissingInputReason DryingExposure(string caveat) =>
        new(caveat, MissingInputGap.DryingExposure);

    public static MissingInputReason PrestressLosses(string caveat) =>
        new(caveat, MissingInputGap.PrestressLosses);

    /// <summary>φ(t,t₀), the age-dependent creep coefficient.</summary>
    public static MissingInputReason CreepCoefficient(string caveat) =>
        new(caveat, MissingInputGap.CreepCoefficient);

    /// <summary>
    /// Its own gap, distinct from PrestressLosses and CreepCoefficient, so a banner can tell which
    /// of the three prestress-related inputs blocked the check.
    /// </summary>
    public static MissingInputReason PrestressAgeAtTransfer(string caveat) =>
        new(caveat, MissingInputGap.PrestressAgeAtTransfer);

    public static MissingInputReason LoadingCondition(string caveat) =>
        new(caveat, MissingInputGap.LoadingCondition);

    /// <summary>
    /// The contact interface's roughness.
    /// </summary>
    public static MissingInputReason InterfaceRoughness(string caveat) =>
        new(caveat, MissingInputGap.InterfaceRoughness);

    public static MissingInputReason ToppingCastingAge(string caveat) =>
        new(caveat, MissingInputGap.ToppingCastingAge);

    public static MissingInputReason BearingSupport(string caveat) =>
        new(caveat, MissingInputGap.BearingSupport);

    /// <summary>
    /// No two factories here produce the same gap, so each gap value traces back to exactly one
    /// method, or to one limit state in Combination.
    /// </summary>
    public static MissingInputReason SlabSpan(string caveat) => new(caveat, MissingInputGap.SlabSpan);
}
