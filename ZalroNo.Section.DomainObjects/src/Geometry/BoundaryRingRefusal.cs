namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Why a list of points is not a section boundary; <see cref="None"/> when it is one.
/// </summary>
public enum BoundaryRingRefusal
{
    None,
    TooFewCorners,
    NotClosed,
    NoArea,
    SelfCrossing,
    Clockwise,
}
