using System.Collections.Immutable;
using ZalroNo.Section.Core.Models;
using ZalroNo.UI.Models;

namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// What the force arrows are drawn from: which arrows, where the elastic centroid and the content
/// sit, the zoom, the forces, the axis subscripts, what labels keep clear of, and the labels the
/// engineer placed by hand (null when none).
/// </summary>
public sealed record ForceArrowsInput(
    ForceArrowVisibility Visibility,
    Point2D? ElasticCentroid,
    Rect2D ContentBounds,
    double Zoom,
    DesignForceComponents Forces,
    string HorizontalAxisSubscript,
    string VerticalAxisSubscript,
    IReadOnlyList<LabelObstacle> Obstacles,
    ImmutableDictionary<string, Point2D>? LabelOverrides);
