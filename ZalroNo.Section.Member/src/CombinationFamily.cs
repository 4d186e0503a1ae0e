using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Member;

/// <summary>
/// The Alone / Shaken bookkeeping key a member is keyed by: <c>(equation, Shaken, Alone)</c>. Per CL3.GF3.16.
/// </summary>
/// <param name="Equation"><see cref="MemberCombination.Equation"/>.</param>
/// <param name="Shaken"><see cref="MemberCombination.Shaken"/>.</param>
/// <param name="Alone"><see cref="MemberCombination.Alone"/>.</param>
public readonly record struct CombinationFamily(CombinationEquationKey Equation,
                                                DynamicFactor            Shaken,
                                                LedgeAlone               Alone);
