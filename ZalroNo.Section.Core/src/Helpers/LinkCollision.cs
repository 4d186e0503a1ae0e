namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// The overlap of a sized link bar at a centreline point (x, y), whether it lies outside, and an optional clear seat
/// point (<paramref name="ClearSeat"/> null when there is none).
/// </summary>
public sealed record LinkCollision(
    Guid BarId, double X_mm, double Y_mm, double Diameter_mm, double Overlap_mm,
    bool LiesOutside, (double X_mm, double Y_mm)? ClearSeat);
