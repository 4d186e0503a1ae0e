using SectionFigure = ZalroNo.Section.Core.Visualization.SectionFigure;

namespace ZalroNo.Section.Core.Visualization.StrainForce;

/// <summary>
/// The figures of the force diagram for one section condition: the stress block, the
/// neutral-axis line, the baseline, the force arrows, the top and bottom labels, and
/// the stress marks.
/// </summary>
public sealed record StrainForceForcePanel(
    DiagramRegion StressBlock,
    SectionFigure.Segment NeutralAxisLine,
    SectionFigure.Segment Baseline,
    IReadOnlyList<DiagramForceArrow> Arrows,
    DiagramLabel TopLabel,
    DiagramLabel BottomLabel,
    StrainForceStressMarks Marks)
{
    /// <summary>
    /// One shared instance, created once and returned on every read. Only Arrows is set, to an
    /// empty list. The stress block, lines, labels and Marks are all null, so code given this
    /// instance must not reach into Marks or any figure.
    /// </summary>
    public static StrainForceForcePanel Empty { get; } = new(null!, null!, null!, [], null!, null!, null!);
}

/// <summary>The label of one force-diagram stress mark — its symbol, its index
/// subscript, its figure, and its position.</summary>
public sealed record DiagramStressMarkLabel(string Symbol, string Index, string Figure, ZalroNo.Section.Core.Models.Point2D Position);

/// <summary>The two stress marks for one section condition — a demand tick and a limit
/// line with their labels, and whether the demand fails.</summary>
public sealed record StrainForceStressMarks(
    SectionFigure.Segment DemandTick,
    SectionFigure.Segment LimitLine,
    DiagramStressMarkLabel DemandLabel,
    DiagramStressMarkLabel LimitLabel,
    bool Fails);
