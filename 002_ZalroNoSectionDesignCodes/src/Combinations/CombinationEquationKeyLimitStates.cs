using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.DesignCodes.Combinations;

public static class CombinationEquationKeyLimitStates
{
    /// <summary>
    /// Values are fully qualified because this method's name hides the LimitState type inside its
    /// body. With no discard arm, a key not listed here throws SwitchExpressionException. Fire and
    /// 6.11 both map to Accidental.
    /// </summary>
    public static LimitState LimitState(this CombinationEquationKey equationKey) =>
        equationKey switch
        {
            CombinationEquationKey.Uls610 => DomainObjects.LoadCases.LimitState.Uls,
            CombinationEquationKey.Uls610a => DomainObjects.LoadCases.LimitState.Uls,
            CombinationEquationKey.Uls610b => DomainObjects.LoadCases.LimitState.Uls,
            CombinationEquationKey.UlsPermanentOnly => DomainObjects.LoadCases.LimitState.Uls,

            CombinationEquationKey.Equ610 => DomainObjects.LoadCases.LimitState.Equ,

            CombinationEquationKey.Sls614 => DomainObjects.LoadCases.LimitState.SlsCharacteristic,
            CombinationEquationKey.Sls615 => DomainObjects.LoadCases.LimitState.SlsFrequent,
            CombinationEquationKey.Sls616 => DomainObjects.LoadCases.LimitState.SlsQuasiPermanent,

            CombinationEquationKey.Acc611 => DomainObjects.LoadCases.LimitState.Accidental,
            CombinationEquationKey.AccFire => DomainObjects.LoadCases.LimitState.Accidental
        };
}
