namespace ZalroNo.Section.DesignCodes.Eurocode2.Insights;

/// <summary>
/// The reusable optional-fragment sentences of the EC2 engine-scope insights.
/// </summary>
public static class InsightCopy
{
    /// <summary>
    /// Source fragment for a result taken off a curve.
    /// </summary>
    public const string FromMomentCurvature = "From the moment-curvature analysis.";

    /// <summary>
    /// Source fragment for the failure curvature of a biaxial cross-section.
    /// </summary>
    public const string UltimateCurvatureResolvedAboutTheBendingAxis =
        "Resolved about the load's bending axis, which the first-yield curvature is measured about: at failure the neutral axis is inclined to it by $\\Delta\\theta$.";

    /// <summary>
    /// Sentence for a minimum-reinforcement verdict that could not be reached.
    /// </summary>
    public const string MinimumReinforcementUnknownSummary =
        "The EC2 minimum reinforcement is unknown.";

    /// <summary>
    /// Headline for a minimum-reinforcement verdict that could not be reached.
    /// </summary>
    public static string MinimumReinforcementUnknown(string fragment) =>
        "$A_{s,min}$ is unknown: " + fragment;
}
