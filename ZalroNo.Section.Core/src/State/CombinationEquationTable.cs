using System.Collections.Immutable;

using ZalroNo.Section.DesignCodes.Combinations;

namespace ZalroNo.Section.Core.State;

/// <summary>
/// The per-document override for every combination equations key, one <see cref="CombinationEquationEntry"/> a
/// field so the set is closed over and no key can go missing.
/// </summary>
public sealed record CombinationEquationTable
{
    /// <summary>Gets the entry for the lead ULS equation key.</summary>
    public required CombinationEquationEntry Uls610 { get; init; }

    /// <summary>Gets the entry for the unfavourable-permanent ULS equation key.</summary>
    public required CombinationEquationEntry Uls610a { get; init; }

    /// <summary>Gets the entry for the favourable-permanent ULS equation key.</summary>
    public required CombinationEquationEntry Uls610b { get; init; }

    /// <summary>Gets the entry for the permanent-only ULS equation key.</summary>
    public required CombinationEquationEntry UlsPermanentOnly { get; init; }

    /// <summary>Gets the entry for the EQU combination equation key.</summary>
    public required CombinationEquationEntry Equ610 { get; init; }

    /// <summary>Gets the entry for the SLS-characteristic equation key.</summary>
    public required CombinationEquationEntry Sls614 { get; init; }

    /// <summary>Gets the entry for the SLS-frequent equation key.</summary>
    public required CombinationEquationEntry Sls615 { get; init; }

    /// <summary>Gets the entry for the SLS-quasi-permanent equation key.</summary>
    public required CombinationEquationEntry Sls616 { get; init; }

    /// <summary>Gets the entry for the accidental equation key.</summary>
    public required CombinationEquationEntry Acc611 { get; init; }

    /// <summary>Gets the entry for the accidental fire equation key.</summary>
    public required CombinationEquationEntry AccFire { get; init; }

    /// <summary>The entry the key designates.</summary>
    /// <param name="key">The <see cref="CombinationEquationKey"/>.</param>
    /// <returns>The entry the key designates.</returns>
    public CombinationEquationEntry For(CombinationEquationKey key)
        => key switch
        {
            CombinationEquationKey.Uls610           => Uls610,
            CombinationEquationKey.Uls610a          => Uls610a,
            CombinationEquationKey.Uls610b          => Uls610b,
            CombinationEquationKey.UlsPermanentOnly => UlsPermanentOnly,
            CombinationEquationKey.Equ610           => Equ610,
            CombinationEquationKey.Sls614           => Sls614,
            CombinationEquationKey.Sls615           => Sls615,
            CombinationEquationKey.Sls616           => Sls616,
            CombinationEquationKey.Acc611           => Acc611,
            CombinationEquationKey.AccFire          => AccFire
        };
}
