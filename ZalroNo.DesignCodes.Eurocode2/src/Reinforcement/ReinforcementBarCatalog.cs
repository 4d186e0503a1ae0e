namespace ZalroNo.DesignCodes.Reinforcement;

/// <summary>
/// The nominal reinforcing bar diameters offered for selection, and a bar's nominal cross-sectional area.
/// </summary>
public static class ReinforcementBarCatalog
{
    /// <summary>The longitudinal bar diameters, mm, ascending.</summary>
    public static IReadOnlyList<int> LongitudinalDiametersMm { get; } = [8, 10, 12, 16, 20, 25, 32, 40];

    /// <summary>The link and stirrup diameters, mm, ascending.</summary>
    public static IReadOnlyList<int> StirrupDiametersMm { get; } = [6, 8, 10, 12, 16];

    /// <summary>The nominal area of a bar of <paramref name="diameterMm"/>, mm²: π·φ²/4.</summary>
    public static double BarAreaMm2(double diameterMm) => Math.PI * diameterMm * diameterMm / 4.0;
}
