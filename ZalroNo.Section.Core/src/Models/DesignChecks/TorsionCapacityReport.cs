/*
 * Models a torsion check outcome as a closed set of cases: only Figures carries a computed result,
 * and every case carries its clauses.
 */
using ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

namespace ZalroNo.Section.Core.Models.DesignChecks;

public abstract record TorsionCapacityReport
{
    /// <summary>
    /// The private constructor lets only the nested records derive, so a switch over these four
    /// cases covers every outcome.
    /// </summary>
    private TorsionCapacityReport()
    {
    }

    public sealed record Figures(TorsionCapacityResult Result) : TorsionCapacityReport;

    public sealed record NotImplemented : TorsionCapacityReport;

    public sealed record NotEvaluated : TorsionCapacityReport;

    public sealed record AxialStressNotBelowFcd : TorsionCapacityReport;

    public required TorsionClauses Clauses { get; init; }
}
