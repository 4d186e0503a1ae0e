using System.Diagnostics;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// What fixes an NA's inclined steel-stress branch, EN 1992-1-1 9.2.3(P1)(b): the strain ε_ud at which
/// the branch ends. Its own type rather than a bare double, because an ε_ud is not a stress ratio. The
/// two cases it names in one text below are NA-2021's fraction of a tabulated strain and NA-2023's three
/// tabulated ductility-class strains beyond the rupture strain.
/// </summary>
public abstract record InclinedBranchStrainLimit
{
    /// <summary>
    /// The private constructor keeps the case set closed to the two nested records, which is why
    /// Match treats any other type as unreachable.
    /// </summary>
    private InclinedBranchStrainLimit() { }

    /// <summary>
    /// Exhaustive fold over the two cases. Adding a case means adding a parameter here, so every
    /// caller must handle it.
    /// </summary>
    public T Match<T>(Func<FractionOfUltimateStrain, T> fractionOfUltimateStrain, Func<PerDuctilityClass, T> perDuctilityClass) => this switch
    {
        FractionOfUltimateStrain fraction => fractionOfUltimateStrain(fraction),
        PerDuctilityClass perClass => perDuctilityClass(perClass),
        _ => throw new UnreachableException(),
    };

    public sealed record FractionOfUltimateStrain : InclinedBranchStrainLimit
    {
        /// <summary>
        /// The range check is written as !(in range) so a NaN factor fails too, since every
        /// comparison with NaN is false.
        /// </summary>
        public FractionOfUltimateStrain(double factor)
        {
            // Zero is excluded and one is allowed. Example: 0.9 × ε_uk of 0.065 gives ε_ud =
            // 0.0585.
            if (!(factor > 0 && factor <= 1))
                throw new ArgumentOutOfRangeException(nameof(factor), factor, "ε_ud is a fraction of ε_uk, so the factor lies in (0, 1].");

            Factor = factor;
        }

        /// <summary>
        /// The NA's fraction of the characteristic strain at maximum stress, ε_ud = factor x ε_uk:
        /// 2021.5.7.2 "taken as (37/40) for steels of classes XD3, P and T and 9/10 for all other steels"
        /// in the uk's encoding, 0.9 for B500. Multiplying by that arm's ε_uk, 2021.c.8.2.3 "assumed
        /// 6.5%" under the UK's S<0.07, so 5.85% for B500. Arm choice is input-driven: f_tk 1.08 f_yk
        /// selects the bi-linear arm, whose endpoint is ε_ud taken as 0.9 ε_uk (2021.c.8.2.1 assumed
        /// that InfoNote discharged as the 2021.5.7.2 cell).
        /// </summary>
        public double Factor { get; }
    }

    /// <summary>
    /// ClassA, ClassB and ClassC hold one branch end per ductility class. Each InclinedBranchEnd
    /// has already checked its own strain and stress ratio.
    /// </summary>
    public sealed record PerDuctilityClass(InclinedBranchEnd ClassA, InclinedBranchEnd ClassB, InclinedBranchEnd ClassC, string Reference) : InclinedBranchStrainLimit
    {
        /// <summary>
        /// Redeclaring Reference replaces the positional property so the null or blank check runs
        /// at construction. A tabulated limit therefore always carries a non-blank citation.
        /// </summary>
        public string Reference { get; } = string.IsNullOrWhiteSpace(Reference)
            ? throw new ArgumentException("A tabulated ε_ud cites the table that prints it.", nameof(Reference))
            : Reference;
    }
}
