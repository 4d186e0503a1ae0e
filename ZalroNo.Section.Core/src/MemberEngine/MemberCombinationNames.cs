using ZalroNo.Section.DesignCodes.Combinations;
using ZalroNo.Section.Member;

namespace ZalroNo.Section.Core.MemberEngine;

/// <summary>
/// The names a member run gives its combinations: one per combination equation. A member check's governing
/// load case name starts with its equation's name, so <see cref="EquationOf"/> reads the equation back.
/// </summary>
public static class MemberCombinationNames
{
    private static readonly CombinationEquationKey[] Keys = Enum.GetValues<CombinationEquationKey>();

    /// <summary>The name of the combination struck by <paramref name="equation"/>.</summary>
    public static string Of(CombinationEquationKey equation) => equation switch
    {
        CombinationEquationKey.Uls610 => "ULS (6.10)",
        CombinationEquationKey.Uls610a => "ULS (6.10a)",
        CombinationEquationKey.Uls610b => "ULS (6.10b)",
        CombinationEquationKey.UlsPermanentOnly => "ULS, permanent only",
        CombinationEquationKey.Equ610 => "EQU (6.10)",
        CombinationEquationKey.Sls614 => "SLS characteristic (6.14b)",
        CombinationEquationKey.Sls615 => "SLS frequent (6.15b)",
        CombinationEquationKey.Sls616 => "SLS quasi-permanent (6.16b)",
        CombinationEquationKey.Acc611 => "Accidental (6.11b)",
        CombinationEquationKey.AccFire => "Fire (6.11b)",
        _ => throw new ArgumentOutOfRangeException(nameof(equation), equation, null),
    };

    /// <summary>
    /// The equation a governing load case name was struck under, or <c>null</c> when the name does not start
    /// with an equation's name (a user's combination, "-", or nothing).
    /// </summary>
    public static CombinationEquationKey? EquationOf(string? loadCaseName)
    {
        if (string.IsNullOrEmpty(loadCaseName)) return null;
        CombinationEquationKey? found = null;
        var longest = 0;
        foreach (var key in Keys)
        {
            var name = Of(key);
            if (name.Length > longest && loadCaseName.StartsWith(name, StringComparison.Ordinal))
            {
                found = key;
                longest = name.Length;
            }
        }
        return found;
    }

    /// <summary>The combination part of a governing load case name: its equation's name, or the whole name.</summary>
    public static string CombinationOnly(string loadCaseName) =>
        EquationOf(loadCaseName) is { } key ? Of(key) : loadCaseName;

    /// <summary>The clause naming a combination that loads one ledge alone.</summary>
    public static string OnOneLedge(LedgeAlone alone) =>
        $"{alone.Side.ToString().ToLowerInvariant()} ledge loaded alone";

    /// <summary>The clause naming a combination under a dynamic factor.</summary>
    public static string Shaken(DynamicFactor factor) => factor switch
    {
        DynamicFactor.Up up => $"dynamic factor {up.Factor:0.##} upward",
        DynamicFactor.Down down => $"dynamic factor {down.Factor:0.##} downward",
        _ => $"dynamic factor {factor.Factor:0.##}",
    };
}
