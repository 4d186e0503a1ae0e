using ZalroNo.Section.DesignCodes.Checks;

namespace ZalroNo.Section.Core.ViewModels.Design;

/// <summary>
/// One row of a side-by-side limit-state comparison between the candidate
/// proposal and the baseline the engineer is comparing against.
/// </summary>
/// <param name="CheckType">The limit state both sides share.</param>
/// <param name="DisplayName">The check's presentation name.</param>
/// <param name="Ec2Paragraph">The governing code clause.</param>
/// <param name="ProposalStatus">The candidate's status for this check.</param>
/// <param name="ProposalUtilizationDisplay">The candidate's utilization, as displayed.</param>
/// <param name="BaselineStatus">
/// Null when the comparison has no baseline at all.
/// </param>
/// <param name="BaselineUtilizationDisplay">The baseline's utilization, as displayed.</param>
public sealed record ProposalCheckComparisonRow(
    DesignCheckType CheckType,
    string DisplayName,
    string Ec2Paragraph,
    DesignCheckStatus ProposalStatus,
    string ProposalUtilizationDisplay,
    DesignCheckStatus? BaselineStatus,
    string BaselineUtilizationDisplay);
