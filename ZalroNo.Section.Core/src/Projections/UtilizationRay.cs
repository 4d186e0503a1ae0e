using ZalroNo.Section.Core.Services;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A utilisation ray: from a load point outward to the ray's far end on the cross-section.
///
/// For a 3D direction ray this is the origin point P and the point where the ray first leaves
/// the section. Ratio is the required force factor α — the load magnitude multiplied by α just
/// reaches the bearing capacity along this direction (for common loads, utilisation = 1/α) — and
/// Status is the same resistance classification the forces table shows.
/// </summary>
public sealed record UtilizationRay(
    Interaction3DPoint LoadPoint,
    Interaction3DPoint SurfaceIntersection,
    double Ratio,
    UtilizationStatus Status);
