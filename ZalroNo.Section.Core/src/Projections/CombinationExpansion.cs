using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Projections;

/// <summary>Extreme member forces over the sub-combinations of an <see cref="CombinationExpansion.Expanded"/> combination. These are the normal force N, the bending moments and shears in both principal directions, and the torsion. The largest and smallest values need not come from the same sub-combination.</summary>
public sealed record CombinationForceRange
{
    /// <summary>Largest normal force N over the sub-combinations (kN).</summary>
    public required double N_max_kN { get; init; }

    /// <summary>Smallest normal force N over the sub-combinations (kN).</summary>
    public required double N_min_kN { get; init; }

    /// <summary>Largest bending moment about the principal x axis (kNm).</summary>
    public required double Mx_max_kNm { get; init; }

    /// <summary>Smallest bending moment about the principal x axis (kNm).</summary>
    public required double Mx_min_kNm { get; init; }

    /// <summary>Largest bending moment about the principal y axis (kNm).</summary>
    public required double My_max_kNm { get; init; }

    /// <summary>Smallest bending moment about the principal y axis (kNm).</summary>
    public required double My_min_kNm { get; init; }

    /// <summary>Largest shear along the principal x axis (kN).</summary>
    public required double Vx_max_kN { get; init; }

    /// <summary>Smallest shear along the principal x axis (kN).</summary>
    public required double Vx_min_kN { get; init; }

    /// <summary>Largest shear along the principal y axis (kN).</summary>
    public required double Vy_max_kN { get; init; }

    /// <summary>Smallest shear along the principal y axis (kN).</summary>
    public required double Vy_min_kN { get; init; }

    /// <summary>Largest torsion (kNm).</summary>
    public required double T_max_kNm { get; init; }

    /// <summary>Smallest torsion (kNm).</summary>
    public required double T_min_kNm { get; init; }

    /// <summary>The extremes over a non-empty list of resolved sub-combinations.</summary>
    public static CombinationForceRange Over(ImmutableList<GeneratedSubCombination> subCombinations) => new()
    {
        N_max_kN = subCombinations.Max(sc => sc.N_kN),
        N_min_kN = subCombinations.Min(sc => sc.N_kN),
        Mx_max_kNm = subCombinations.Max(sc => sc.Mx_kNm),
        Mx_min_kNm = subCombinations.Min(sc => sc.Mx_kNm),
        My_max_kNm = subCombinations.Max(sc => sc.My_kNm),
        My_min_kNm = subCombinations.Min(sc => sc.My_kNm),
        Vx_max_kN = subCombinations.Max(sc => sc.Vx_kN),
        Vx_min_kN = subCombinations.Min(sc => sc.Vx_kN),
        Vy_max_kN = subCombinations.Max(sc => sc.Vy_kN),
        Vy_min_kN = subCombinations.Min(sc => sc.Vy_kN),
        T_max_kNm = subCombinations.Max(sc => sc.T_kNm),
        T_min_kNm = subCombinations.Min(sc => sc.T_kNm),
    };
}

/// <summary>How one combination is expanded. It either becomes its full set of sub-combinations, with the extreme forces those sub-combinations give (<see cref="Expanded"/>), or it is not expanded at all because it has too many loads for the limit (<see cref="NotExpanded"/>).</summary>
public abstract record CombinationExpansion
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type, so Expanded
    /// and NotExpanded are the only cases and Match needs no other arm.
    /// </summary>
    private CombinationExpansion()
    {
    }

    /// <summary>The combination was expanded to at least one sub-combination, together with their extreme member forces.</summary>
    public sealed record Expanded : CombinationExpansion
    {
        /// <summary>Creates an expansion from its sub-combinations. The list must not be empty, because a combination that acts on nothing is not a row.</summary>
        public Expanded(ImmutableList<GeneratedSubCombination> subCombinations)
        {
            // This check must run before Range is computed, because Max and Min over an empty
            // sequence of doubles throw. It reports the empty list as an argument error with its
            // reason instead.
            if (subCombinations.IsEmpty)
            {
                throw new ArgumentException(
                    "An expanded combination has at least one sub-combination; a combination that acts on nothing is not a row (EnvelopeCombinationRow.For).",
                    nameof(subCombinations));
            }

            SubCombinations = subCombinations;
            // Range is computed once here and is not compared in Equals, since it follows from
            // SubCombinations. For example, N values of 120, -40 and 75 kN give N_max 120 and
            // N_min -40, and each force is taken on its own.
            Range = CombinationForceRange.Over(subCombinations);
        }

        /// <summary>The resolved sub-combinations the expansion produced. There is always at least one, so <see cref="Range"/> is always defined.</summary>
        public ImmutableList<GeneratedSubCombination> SubCombinations { get; }

        /// <summary>The extreme member forces over <see cref="SubCombinations"/>.</summary>
        public CombinationForceRange Range { get; }

        /// <summary>Two expansions are equal when their sub-combinations are equal in sequence.</summary>
        public bool Equals(Expanded? other) =>
            other is not null
            && SubCombinations.SequenceEqual(other.SubCombinations);

        /// <summary>A hash over the sub-combinations in sequence.</summary>
        public override int GetHashCode()
        {
            // The hash must agree with Equals, so it folds in every sub-combination in list order.
            // The same items in another order are unequal and usually hash differently.
            var hash = new HashCode();
            foreach (var subCombination in SubCombinations)
            {
                hash.Add(subCombination);
            }

            return hash.ToHashCode();
        }
    }

    /// <summary>The combination was not expanded, because its load count exceeds the limit.</summary>
    public sealed record NotExpanded(int LoadCount, int Limit) : CombinationExpansion;

    /// <summary>
    /// Callers get both cases with their data and no type test. An Expanded always passes a
    /// non-empty list and its matching Range.
    /// </summary>
    public T Match<T>(
        Func<ImmutableList<GeneratedSubCombination>, CombinationForceRange, T> expanded,
        Func<int, int, T> notExpanded) => this switch
        {
            Expanded e => expanded(e.SubCombinations, e.Range),
            NotExpanded n => notExpanded(n.LoadCount, n.Limit),
        };
}
