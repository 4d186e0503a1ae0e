namespace ZalroNo.Section.DesignCodes.Combinations;

/// <summary>An EN 1990 combination equation, in the order the generator emits them.</summary>
public enum CombinationEquationKey
{
    Uls610,
    Uls610a,
    Uls610b,
    UlsPermanentOnly,
    Equ610,
    Sls614,
    Sls615,
    Sls616,
    Acc611,
    AccFire
}
