namespace ZalroNo.Section.Core.Visualization;

/// <summary>A strand to draw: its centre and its area (mm, mm²).</summary>
public sealed record StrandPlacement(double X, double Y, double Area);
