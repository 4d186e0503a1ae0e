namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// One strand row that was read as a strand.
/// </summary>
public sealed record StrandRowRead(int Row, string Label, double X_mm, double Y_mm, double? Diameter_mm)
{
}

/// <summary>One strand row that couldn't be read as a strand.</summary>
public sealed record StrandRowUnread(int Row, string Label, string Reason)
{
}
