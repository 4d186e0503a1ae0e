using ZalroNo.Section.Core.Models.Design;
using ZalroNo.Section.Core.Models.DesignChecks;
using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// What a verification run resolved: its largest measured utilization, the check that holds it,
/// and whether the section is feasible.
/// </summary>
public sealed record DesignVerdict(double MaxEta, DesignCheckType? Governing, ProposalFeasibility Feasibility)
{
    public static DesignVerdict Read(DesignCheckRun run)
    {
        var measured = ConstraintViolation.Measured(run.Results)
            .Where(r => r.Utilization is RowUtilization.Measured)
            .ToList();
        var governing = measured.MaxBy(r => ((RowUtilization.Measured)r.Utilization).Ratio);
        var feasibility = ConstraintViolation.FromVerification(run).IsFeasible
            ? (ProposalFeasibility)ProposalFeasibility.Feasible.Instance
            : ProposalFeasibility.Infeasible.Instance;
        return new DesignVerdict(
            governing is null ? 0 : ((RowUtilization.Measured)governing.Utilization).Ratio,
            governing?.CheckType,
            feasibility);
    }
}
