namespace ZalroNo.Section.Core.Visualization;

/// <summary>
/// The flange reinforcement laid out along the member — a
/// 1 m plan of transverse sections derived from the stated diameter and
/// spacing. Each station is the x-coordinate (mm along the plan) of one transverse
/// section cut.
/// </summary>
/// <param name="FlangeWidth_mm">The section's flange width mm.</param>
/// <param name="WebLeft_mm">The web's left face mm, from the flange's left end.</param>
/// <param name="WebRight_mm">The web's right face mm, from the flange's left end.</param>
/// <param name="Cover_mm">The outer cover mm.</param>
/// <param name="Stations_mm">The transverse-section cuts along the plan, mm from its start, evenly spaced and centred.</param>
public sealed record JunctionPlan(double FlangeWidth_mm,
    double WebLeft_mm, double WebRight_mm, double Cover_mm, IReadOnlyList<double> Stations_mm);
