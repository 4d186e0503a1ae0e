namespace ZalroNo.Section.Core.ViewModels.Strands;

/// <summary>
/// A circle of a section drawing, read as a strand: either sized to a strand of the catalog, or not read,
/// with the reason. X and Y are in millimetres in the drawing's frame.
/// </summary>
public abstract record StrandCircle(string Label, double X_mm, double Y_mm)
{
    /// <summary>A circle read as a strand of the given diameter.</summary>
    public sealed record Sized(string Label, double X_mm, double Y_mm, double Diameter_mm) : StrandCircle(Label, X_mm, Y_mm);

    /// <summary>A circle that is not read as a strand.</summary>
    public sealed record NotRead(string Label, double X_mm, double Y_mm, string Reason) : StrandCircle(Label, X_mm, Y_mm);
}
