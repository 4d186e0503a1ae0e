namespace ZalroNo.Section.Core.Helpers;

/// <summary>
/// One seat of a layout.
/// </summary>
/// <param name="CoverForDiameter">the cover at a seat bearing this diameter.</param>
/// <param name="Link">the link the seat's bars sit against — else null.</param>
public sealed record LayoutSeat(
    Func<double, double> CoverForDiameter,
    SeatLink? Link)
{
    /// <summary>The link's bend, where the seat has a link.</summary>
    public LinkBend? Bend => Link?.Bend;

    /// <summary>True where the seat has a link.</summary>
    public bool CoverIsTheLinks => Link is not null;
}
