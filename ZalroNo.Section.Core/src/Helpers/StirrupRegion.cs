namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// The rectangle a stirrup cage is placed in. Valid when both extents are positive
/// (<see cref="IsValid"/>).
/// </summary>
public readonly record struct StirrupRegion(
    double Left, double Bottom, double Width, double Height)
{
    /// <summary>
    /// Zero or negative extents, the default value among them, are invalid.
    /// </summary>
    public bool IsValid => Width > 0 && Height > 0;
}
