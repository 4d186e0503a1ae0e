namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// <paramref name="Zoom"/> is a screen‑to‑model factor.
/// <paramref name="PanX"/> / <paramref name="PanY"/> are the effective world‑pan projected into the viewport.
/// </summary>
public readonly record struct FitResult(double Zoom, double PanX, double PanY);
