/*
 * Immutable records that describe the cross-section view of a strain–force diagram: figures, a
 * hatched compression region, the neutral axis, circle groups and labelled force arrows.
 */
using System.Collections.Generic;
using ZalroNo.Section.Core.Models;

namespace ZalroNo.Section.Core.Visualization.StrainForce;

public sealed record StrainForceSectionPanel(
    IReadOnlyList<SectionFigure> Outline,
    DiagramRegion? CompressionZone,
    SectionFigure.Segment? NeutralAxisLine,
    DiagramLabel? NeutralAxisLabel,
    IReadOnlyList<SectionFigure.Circle> Bars,
    IReadOnlyList<SectionFigure.Circle> Strands,
    IReadOnlyList<SectionFigure.Circle> AbsentStrands,
    IReadOnlyList<SectionFigure> Uncut)
{
    /// <summary>
    /// Shared instance with every list empty and every nullable member null. Record equality
    /// compares these lists by reference, so only copies of this instance equal it.
    /// </summary>
    public static StrainForceSectionPanel Empty { get; } = new(
        [], null, null, null, [], [], [], []);
}

public sealed record DiagramRegion(
    IReadOnlyList<SectionFigure> Figures,
    DiagramHatch Hatch);

public sealed record DiagramLabel(string Text, Point2D Position);

/// <summary>
/// Index and Value are stored as ready-made strings. IsCompression and IsStrand flag the kind of
/// arrow.
/// </summary>
public sealed record DiagramForceArrow(
    IReadOnlyList<ArrowFigure> Figures,
    DiagramLabel Label,
    string Index,
    string Value,
    bool IsCompression,
    bool IsStrand);
