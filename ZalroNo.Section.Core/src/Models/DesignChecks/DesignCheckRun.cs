using System.Collections.Immutable;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.Section.DomainObjects.Insights;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
///     The pure result of a design-check run: the basis it was computed from, the check results, the
///     rich results, the design insights and the capacity report.
///     <para>
///         Call sites destructure the run positionally
///         (<c>var (inputs, results, rich, insights) = run;</c>).
///     </para>
/// </summary>
public sealed record DesignCheckRun(DesignCheckBasis Inputs,
                                    ImmutableList<DesignCheckResult> Results,
                                    RichResults Rich,
                                    ImmutableList<DesignInsight> Insights)
{
    /// <summary>The capacity report of the run.</summary>
    public CapacityReport Capacity { get; init; }
}
