using UnitsNet;

namespace ZalroNo.Section.DomainObjects.Section;

/// <summary>
/// Represents transverse reinforcement configuration for shear design (particularly AASHTO LRFD).
/// Combines physical stirrup configuration with spacing and inclination parameters to calculate
/// the Av/s ratio for shear capacity calculations.
/// </summary>
public sealed record TransverseReinforcementConfig
{
    /// <summary>
    /// Transverse reinforcement configuration (stirrup/tie).
    /// Automatically handles multiple legs.
    /// </summary>
    public required StirrupConfig Stirrup
    {
        // The null! default only satisfies nullable analysis. The required modifier makes each
        // object initializer assign the stirrup.
        get;
        init;
    } = null!;

    /// <summary>
    /// Center-to-center spacing of transverse reinforcement (s in AASHTO equations).
    /// </summary>
    public required Length Spacing
    {
        // Create rejects non-positive spacing, which keeps Asw_over_s finite. The ratio is in
        // mm²/mm: a TotalLegArea of 157 mm² at 150 mm spacing gives about 1.05.
        get;
        init;
    }

    /// <summary>
    /// Inclination angle θ (theta) of transverse reinforcement from longitudinal axis.
    /// 90° = vertical stirrups (most common), &lt;90° = inclined.
    /// Required for AASHTO shear capacity calculations.
    /// </summary>
    public required Angle InclinationAngle
    {
        // Create substitutes 90° when no angle is passed.
        get;
        init;
    }

    /// <summary>
    /// Characteristic yield strength of transverse reinforcement (fyh).
    /// Used in AASHTO LRFD shear capacity calculations.
    /// </summary>
    public required Pressure Fywk
    {
        get;
        init;
    }

    /// <summary>
    /// Total area of transverse reinforcement per spacing interval (Av).
    /// Automatically calculated from stirrup configuration.
    /// </summary>
    public Area Asw => Stirrup.TotalLegArea;

    /// <summary>
    /// Av/s ratio = total area / spacing.
    /// This is the key parameter used in AASHTO shear capacity equations.
    /// </summary>
    public double Asw_over_s => Asw.SquareMillimeters / Spacing.Millimeters;

    /// <summary>
    /// The private constructor routes outside construction through Create, where spacing and yield
    /// strength are checked before the initializer runs.
    /// </summary>
    private TransverseReinforcementConfig()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TransverseReinforcementConfig"/> class.
    /// </summary>
    /// <param name="stirrup">Stirrup/tie configuration.</param>
    /// <param name="spacing">Spacing between stirrups.</param>
    /// <param name="fywk">Characteristic yield strength of reinforcement.</param>
    /// <param name="inclinationAngle">Optional inclination angle (defaults 90° vertical).</param>
    /// <returns>A new validated <see cref="TransverseReinforcementConfig"/> instance.</returns>
    public static TransverseReinforcementConfig Create(StirrupConfig stirrup,
        Length spacing,
        Pressure fywk,
        Angle? inclinationAngle = null) => spacing.Value <= 0
            ? throw new ArgumentException("Spacing must be positive.", nameof(spacing))
            : fywk.Value <= 0
                ? throw new ArgumentException("Yield strength must be positive.", nameof(fywk))
                : new TransverseReinforcementConfig
                {
                    Stirrup = stirrup,
                    Spacing = spacing,
                    InclinationAngle = inclinationAngle ?? Angle.FromDegrees(90.0),
                    Fywk = fywk,
                };
}
