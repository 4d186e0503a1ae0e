using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The empty states and the bending utilization of the two interaction charts, written once
/// and read back by the type line, the graph and its tooltip.
/// </summary>
public static class InteractionChartCopy
{
    public const string DiagramUnavailableHeading = "Interaction diagram unavailable";
    public const string NoDiagramHeading = "No interaction diagram available";

    /// <summary>
    /// Used whenever the section has no capacity reinforcement, even if a section error is also
    /// present.
    /// </summary>
    public const string NoReinforcementSubtitle =
        "No bars or strands yet. Add bars on the Longitudinal page or strands on the Prestressing page.";

    /// <summary>
    /// Heads the axial capacity message in ForMxMy, which is reached only when the plain chart has
    /// no empty state of its own.
    /// </summary>
    public const string NoMxMyCapacityHeading = "No Mx-My capacity at this axial force";

    /// <summary>
    /// What a point on the curve is held to, and what a shortfall is called. This is the
    /// bending limit or capacity, and never an interaction share.
    /// </summary>
    public const string BendingLabel = "Bending";

    /// <summary>
    /// The phrase for a direction the chart shows no bending capacity in.
    /// </summary>
    public const string NoBendingCapacity = "no bending capacity in this direction";

    /// <summary>
    /// The bending-only share at the operating tuple on this direction's chart, as
    /// <c>bending 52%</c>. Null where there is no ratio.
    /// </summary>
    public static string? BendingUtilization(double? ratio)
        => ratio is { } u ? $"{BendingLabel.ToLowerInvariant()} {Expr.FormatPercentText(u)}" : null;
}
