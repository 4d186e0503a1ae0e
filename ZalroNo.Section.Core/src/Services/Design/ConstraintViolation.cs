using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// How far a section is from feasible: the excess of its strength checks over capacity, kept per check type.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Terms"/> carries each check type's excess ratio (utilization - 1) separately, and <see cref="Magnitude"/>
/// is their sum.
///
/// Feasible means zero by construction, not by comparison against an epsilon: a check at 1.0 contributes 0, and every
/// check above 1.0 contributes positively.
/// </para>
/// <para>
/// A failing row contributes at least <see cref="FailedRowFloor"/>, so a section whose failing rows sit at or below 1.0
/// never reads as feasible.
/// </para>
/// </remarks>
public sealed record ConstraintViolation
{
    /// <summary>
    /// Smallest per-row contribution once a row has failed, so a failed row stays above feasibility.
    /// </summary>
    private const double FailedRowFloor = 1e-9;

    /// <summary>No violation at all.</summary>
    public static readonly ConstraintViolation None = new() { Terms = ConstraintViolationTerms.None };

    /// <summary>
    /// Per-check-type terms of the violation.
    /// </summary>
    public required ConstraintViolationTerms Terms { get; init; }

    /// <summary>The summed excess across every term. Zero means feasible.</summary>
    public double Magnitude => Terms.Sum;

    /// <summary>
    /// Exact equality is sound here because every term is either exactly 0 or positive. TermFor
    /// clamps at 0 and turns a NaN utilization into infinity, so NaN never reaches the terms. Rows
    /// with Pass status, and measured ratios of 1.0 or less, add nothing, while a failed row adds
    /// at least 1e-9. For example, utilizations 1.0 and 0.8 give 0 and the section is feasible;
    /// 1.05 gives 0.05. A failed row at 0.98 gives 1e-9, so the section is infeasible. Comparing
    /// against any tolerance of 1e-9 or more would let such a failed row count as feasible. Only
    /// rows kept by Measured count here, so rows it filters out never affect feasibility.
    /// </summary>
    public bool IsFeasible => Magnitude == 0;

    /// <summary>
    /// The check type with the largest term.
    /// </summary>
    public DesignCheckType? BindingCheck => Terms.Largest;

    /// <summary>
    /// A term's contribution: how far the utilization is past 1.0. An undefined (NaN) utilization counts as infinite.
    /// </summary>
    public static double TermFor(double utilization) =>
        double.IsNaN(utilization) ? double.PositiveInfinity : Math.Max(0, utilization - 1);

    /// <summary>
    /// Returns a copy with one check type's utilization applied.
    /// </summary>
    public ConstraintViolation WithUtilization(DesignCheckType check, double utilization) =>
        this with { Terms = Terms.With(check, TermFor(utilization)) };

    /// <summary>
    /// A row's contribution: its excess past capacity, floored once the row has failed. <see cref="RowUtilization.Unbounded"/>
    /// rows contribute infinity.
    /// </summary>
    private static double TermForRow(DesignCheckResult row) =>
        row.Utilization switch
        {
            RowUtilization.Unbounded => double.PositiveInfinity,
            RowUtilization.Measured measured => row.Status is DesignCheckStatus.Pass ? 0 : Math.Max(TermFor(measured.Ratio), FailedRowFloor),
        };

    /// <summary>
    /// The violation of a collection of result rows: per check type, the largest row term.
    /// </summary>
    public static ConstraintViolation FromRows(IEnumerable<DesignCheckResult> rows) =>
        new()
        {
            Terms = Measured(rows)
                .GroupBy(r => r.CheckType)
                .Aggregate(ConstraintViolationTerms.None, (terms, group) => terms.With(group.Key, group.Max(TermForRow))),
        };

    /// <summary>
    /// The rows the violation is judged over: those judged on their utilization.
    /// </summary>
    public static IEnumerable<DesignCheckResult> Measured(IEnumerable<DesignCheckResult> rows) =>
        rows.Where(ZalroNo.Section.Core.Projections.DesignCheckNarrativeProjection.IsJudgedOnItsUtilization);

    /// <summary>
    /// The violation of a <see cref="DesignCheckRun"/>.
    /// </summary>
    public static ConstraintViolation FromVerification(DesignCheckRun run) => FromRows(run.Results);

    /// <summary>
    /// Returns a copy whose terms are taken over the same bars.
    /// </summary>
    public ConstraintViolation OverTheSameBars() =>
        this with { Terms = Terms.OverTheSameBars() };

    /// <summary>
    /// Returns a copy whose terms are at least those of <paramref name="overTheSameBars"/>.
    /// </summary>
    public ConstraintViolation SharpenedBy(ConstraintViolation overTheSameBars) =>
        this with { Terms = Terms.AtLeast(overTheSameBars.Terms) };
}
