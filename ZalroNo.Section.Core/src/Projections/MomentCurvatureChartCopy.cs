using System.Collections.Immutable;
using System.Reactive.Linq;

using ZalroNo.Section.Analysis;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The heading stays fixed when no curve is drawn. One of the subtitles below it says which reason
/// kept the curve from being drawn. Use NoReinforcementSubtitle when no other reason applies.
/// </summary>
public static class MomentCurvatureChartCopy {
    public const string NoCurveHeading = "No moment-curvature curve available";

    /// <summary>The subtitle under the heading for a section reinforced with prestressing strands only.</summary>
    public const string StrandOnlySubtitle =
        "The moment-curvature curve is not yet calculated for a section reinforced with prestressing strands only; add conventional reinforcement to view it.";

    /// <summary>The default subtitle when the section has no reinforcement or no load case is selected.</summary>
    public const string NoReinforcementSubtitle = "Add reinforcement bars and select a load case to view M-κ";

    /// <summary>The subtitle for a target whose axial force is at or beyond the section's tension resistance.</summary>
    public const string AxialForceReachesTheTensionResistanceSubtitle =
        "The axial force reaches or exceeds the tension resistance of the section.";

    /// <summary>The subtitle for a target whose axial force is at or beyond the section's compression resistance.</summary>
    public const string AxialForceReachesTheCompressionResistanceSubtitle =
        "The axial force reaches or exceeds the compression resistance of the section.";

    /// <summary>The subtitle for a target whose failure curvature could not be determined.</summary>
    public const string FailureCurvatureUndeterminedSubtitle =
        "The curvature at which the section fails could not be determined at this axial force.";

    /// <summary>
    /// Labels for the marked points along the curve: cracking, then first yield, then ultimate, in
    /// order of rising curvature.
    /// </summary>
    public const string CrackingPointName = "Cracking";
    public const string FirstYieldPointName = "First yield";
    public const string UltimatePointName = "Ultimate";
}
