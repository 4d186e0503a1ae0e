using ZalroNo.Section.Core.Models;
namespace ZalroNo.Section.Core.Visualization;

/// <summary>One refused boundary edge - the path, the refused gap's midpoint (null when it has none), and whether the
/// edge is highlighted.</summary>
public sealed record RefusedBoundaryVisual(SectionFigure.Path Path, Point2D? GapMark, bool IsHighlighted);
