/*
 * Holds one required value of type T for each freeze-thaw class XF1 to XF4 and returns the
 * matching one through For.
 */
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>One value per freeze-thaw (XF) class.</summary>
public sealed record FreezeThawTable<T>
{
    public required T XF1 { get; init; }

    public required T XF2 { get; init; }

    public required T XF3 { get; init; }

    public required T XF4 { get; init; }

    /// <summary>
    /// There is no default arm, so a value outside XF1 to XF4 throws SwitchExpressionException.
    /// </summary>
    public T For(FreezeThawClass xf) => xf switch
    {
        FreezeThawClass.XF1 => XF1,
        FreezeThawClass.XF2 => XF2,
        FreezeThawClass.XF3 => XF3,
        FreezeThawClass.XF4 => XF4
    };
}
