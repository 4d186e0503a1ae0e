namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// Immutable rebar record: location (Y-coordinate), cross-sectional area, and elastic modulus.
/// </summary>
public sealed record RebarLayer(double Y_m, double Area_m2, double Es_MPa);
