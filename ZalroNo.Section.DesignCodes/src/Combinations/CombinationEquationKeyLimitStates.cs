/*
 * Maps each combination equation to the limit state it is checked under, as an extension method on
 * the key. All four Uls keys map to ULS, and both accidental keys map to ACC. Each of the three
 * SLS equations gets its own SLS variant. The switch has no default arm, so a key value outside
 * the listed members throws SwitchExpressionException.
 */
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Combinations;

public static class CombinationEquationKeyLimitStates
{
    public static LimitState LimitState(this CombinationEquationKey equationKey) =>
        equationKey switch
        {
            CombinationEquationKey.Uls610 => DomainObjects.LoadCases.LimitState.ULS,
            CombinationEquationKey.Uls610a => DomainObjects.LoadCases.LimitState.ULS,
            CombinationEquationKey.Uls610b => DomainObjects.LoadCases.LimitState.ULS,
            CombinationEquationKey.UlsPermanentOnly => DomainObjects.LoadCases.LimitState.ULS,

            CombinationEquationKey.Equ610 => DomainObjects.LoadCases.LimitState.EQU,

            CombinationEquationKey.Sls614 => DomainObjects.LoadCases.LimitState.SLS_Characteristic,
            CombinationEquationKey.Sls615 => DomainObjects.LoadCases.LimitState.SLS_Frequent,
            CombinationEquationKey.Sls616 => DomainObjects.LoadCases.LimitState.SLS_QuasiPermanent,

            CombinationEquationKey.Acc611 => DomainObjects.LoadCases.LimitState.ACC,
            CombinationEquationKey.AccFire => DomainObjects.LoadCases.LimitState.ACC
        };
}
