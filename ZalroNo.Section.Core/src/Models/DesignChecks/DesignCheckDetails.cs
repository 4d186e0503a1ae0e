using ZalroNo.Section.Core.Projections;
using ZalroNo.Section.DesignCodes.Checks;
using ZalroNo.UI.Models;
using Splat;
using System.Collections.Immutable;

namespace ZalroNo.Section.Core.Models.DesignChecks;

/// <summary>
/// Comprehensive analysis details for a design check, including the governing load case and details for the analyzed sections.
/// </summary>
public sealed record DesignCheckDetails(DesignCheckType CheckType, string DisplayName, string Ec2Paragraph, DesignCheckStatus Status, string NotApplicableReason, RowUtilization Utilization,
    string GoverningLoadCaseName, PopupContent Content, ImmutableList<LoadCaseUtilization> LoadCaseUtilizations)
{
    /// <summary>
    /// The policy the calculation details panel applies for this check's standing, computed once so the two expanders that display its outcome cannot drift apart.
    /// </summary>
    public RowStanding Standing { get; init; } = new RowStanding.Judged();

    /// <summary>
    /// The percentage shows only when ShowsUtilization accepts the status, flag and standing.
    /// Otherwise the text is empty if the standing withholds the figure, and a dash if it does not.
    /// </summary>
    public string UtilizationPercentage => DesignCheckNarrativeProjection.ShowsUtilization(Status, FlaggedUtilization, Standing)
        ? DesignCheckNarrativeProjection.PercentText(Utilization)
        : Standing.WithholdsFigure ? "" : "-";
    /// <summary>
    /// This defaults to false and feeds ShowsUtilization above, so setting it can change what
    /// UtilizationPercentage displays.
    /// </summary>
    public bool FlaggedUtilization { get; init; }

    /// <summary>
    /// A note stating that the governing value combines the lower and upper mark extremes, each at its own sign and bound case, rather than coming from one
    /// reading, or null when it does not. Published when any member-stress check's governing strain or stress is read at a mark (not a plate-edge CLL), so the
    /// member header may name where the value is extreme rather than mislabelling the peak planes as its location.
    /// </summary>
    public string? BreakdownNote { get; init; }

    /// <summary>
    /// The case state a tendon check insists on keeping open past its per-case snapshot because of the non-governing load cases it also reports against, or
    /// null once the main report has no further use of the model. Held on the row so the consumer releases it as soon as it has written the prestress, bond
    /// and verification sheets, without decoding the case identifier a second time.
    /// </summary>
    public OpenedCase? NonGoverningOpened { get; init; }
    /// <summary>
    /// Both DoesNotApply and Unapplicable count as not applicable. NotImplemented and NotCalculated
    /// are excluded here and have their own flags below.
    /// </summary>
    public bool IsNotApplicable =>
        Status is DesignCheckStatus.NotApplicable;
    public bool IsNotImplemented => Status is DesignCheckStatus.NotImplemented;

    public bool IsNotCalculated => Status is DesignCheckStatus.NotCalculated;
}
