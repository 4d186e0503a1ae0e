using SectionFigure = ZalroNo.Section.Core.Visualization.SectionFigure;

namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// The figures of the strain diagram for one section condition: the profile, the zero
/// line, the neutral-axis line, the ticks and connectors, the top and bottom labels,
/// and the line beside them.
/// </summary>
public sealed record StrainForceStrainPanel(
    SectionFigure.Path Profile,
    SectionFigure.Segment ZeroLine,
    SectionFigure.Segment NeutralAxisLine,
    IReadOnlyList<SectionFigure.Segment> Ticks,
    IReadOnlyList<SectionFigure.Segment> Connectors,
    DiagramLabel TopLabel,
    DiagramLabel BottomLabel,
    SectionFigure.Segment Line)
{
    /// <summary>
    /// A single shared instance in which only Ticks and Connectors are set, both empty; every
    /// figure and label is null, so read none here.
    /// </summary>
    public static StrainForceStrainPanel Empty { get; } = new(null!, null!, null!, [], [], null!, null!, null!);
}
