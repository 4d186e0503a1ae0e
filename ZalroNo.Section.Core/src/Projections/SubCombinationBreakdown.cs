using ZalroNo.Section.Core.State;
using ZalroNo.Section.DomainObjects.Formatting;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The per-term decomposition of one combination sub-case: each load of the combination with the
/// factor the sub-case applies to it and the resulting factored forces.
/// Carries the sub-case's own totals and the <see cref="Columns"/> value-bearing visibility, so the
/// breakdown surface needs no separate sub-case value.
/// </summary>
public sealed record SubCombinationBreakdown
{
    /// <summary>The sub-case's own name.</summary>
    public required string Name { get; init; }

    /// <summary>Each load of the combination: its name, action symbol, ψ, factors, applied factor, and factored forces.</summary>
    public required System.Collections.Immutable.ImmutableList<SubCombinationBreakdownRow> Loads { get; init; }

    /// <summary>The combination's safety-class disclosure line.</summary>
    public required SafetyClassDisclosure SafetyClass { get; init; }

    /// <summary>The sub-case's total axial force (kN).</summary>
    public required double N_kN { get; init; }

    /// <summary>The sub-case's total moment about the local x-axis (kN·m).</summary>
    public required double Mx_kNm { get; init; }

    /// <summary>The sub-case's total moment about the local y-axis (kN·m).</summary>
    public required double My_kNm { get; init; }

    /// <summary>The sub-case's total shear along the local x-axis (kN).</summary>
    public required double Vx_kN { get; init; }

    /// <summary>The sub-case's total shear along the local y-axis (kN).</summary>
    public required double Vy_kN { get; init; }

    /// <summary>The sub-case's total torsion (kN·m).</summary>
    public required double T_kNm { get; init; }

    /// <summary>Which force columns carry a displayed value.</summary>
    public BreakdownForceColumns Columns => new(
        CarriesAValue(row => row.N_kN, N_kN),
        CarriesAValue(row => row.Mx_kNm, Mx_kNm),
        CarriesAValue(row => row.My_kNm, My_kNm),
        CarriesAValue(row => row.Vy_kN, Vy_kN),
        CarriesAValue(row => row.Vx_kN, Vx_kN),
        CarriesAValue(row => row.T_kNm, T_kNm));

    /// <summary>Carried when the total or any term value is not <c>ToZeroString</c>-zero.</summary>
    private bool CarriesAValue(global::System.Func<SubCombinationBreakdownRow, double> component, double total)
        => !IsDisplayedAsZero(total) || this.Loads.Any(row => !IsDisplayedAsZero(component(row)));

    /// <summary>
    /// Uses the display precision, so a value that rounds to zero on the page counts as zero and
    /// does not make its column visible.
    /// </summary>
    private static bool IsDisplayedAsZero(double value) => ForcesPagePrecision.ShowsAsZero(value);

    /// <summary>
    /// Builds a sub-case's term decomposition by joining the combination's load entries with the
    /// sub-case's factor entries by load id. A load without a factor entry is listed with a factor
    /// of zero.
    /// </summary>
    public static SubCombinationBreakdown For(GeneratedSubCombination sub, EnvelopeCombinationRow combination)
    {
        // ToDictionary throws if the sub-case has two factor entries with the same load id. Factor
        // entries for loads that are not in the combination are never looked up.
        var factorsByLoad = sub.FactorEntries.ToDictionary(e => e.LoadId);

        // Rows keep the order of the combination's load entries, not the order of the sub-case's
        // factor entries.
        var terms = System.Collections.Immutable.ImmutableList.Create(
            combination.LoadEntries.Select(load =>
            {
                factorsByLoad.TryGetValue(load.LoadId, out var factorEntry);
                // A load without a factor entry gets factor 0. All its factored forces become
                // zero, and IsInferior is false.
                var factor = factorEntry?.Factor ?? 0.0;
                // Each force is scaled by the same factor. For example, N = 120 kN with factor
                // 1.35 gives 162 kN.
                return new SubCombinationBreakdownRow
                {
                    LoadName = load.Name,
                    Symbol = load.Action.ActionSymbol(),
                    Psi = load.Psi,
                    Factors = load.Factors,
                    Factor = factor,
                    IsInferior = factorEntry?.IsInferior ?? false,
                    N_kN = load.N_kN * factor,
                    Mx_kNm = load.Mx_kNm * factor,
                    My_kNm = load.My_kNm * factor,
                    Vx_kN = load.Vx_kN * factor,
                    Vy_kN = load.Vy_kN * factor,
                    T_kNm = load.T_kNm * factor,
                };
            })
            .ToArray());

        // The totals come from the sub-case itself, not from summing the rows. Because of this,
        // Columns tests the total and the rows separately.
        return new SubCombinationBreakdown
        {
            Name = sub.Name,
            Loads = terms,
            SafetyClass = combination.SafetyClass,
            N_kN = sub.N_kN,
            Mx_kNm = sub.Mx_kNm,
            My_kNm = sub.My_kNm,
            Vx_kN = sub.Vx_kN,
            Vy_kN = sub.Vy_kN,
            T_kNm = sub.T_kNm,
        };
    }
}
