namespace ZalroNo.Section.Core.Helpers;

/// <summary>One seat's link — the cover at the seat and the link's bend.</summary>
public sealed record SeatLink(double Cover_mm, LinkBend Bend);
