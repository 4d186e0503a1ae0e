namespace ZalroNo.Section.DomainObjects.Geometry;

/// <summary>
/// Why a set of voids does not fit an outline; <see cref="None"/> when they fit.
/// </summary>
public enum VoidNestingRefusal
{
    None,
    ReachesOutsideOutline,
    HolesOverlap,
}
