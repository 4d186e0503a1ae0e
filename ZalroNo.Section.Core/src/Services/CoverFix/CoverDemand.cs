namespace ZalroNo.Section.Core.Services.CoverFix;

/// <summary>
/// The demand one reinforcement piece carries inside the sweep: what the rules entitle it to go below, and what its
/// kind applies on top — the reinforcement state's minima as entered, hollow core's tendon minimum the state does not
/// hold, nothing for the plain tendons the computation owes no minimum.
/// </summary>
/// <remarks>
/// The asymmetry is the point: a minimum may be raised; a placement may not be, because the element's height is the
/// placement's own height. The type refuses that quantity at construction, so the sweep cannot be handed it.
/// </remarks>
public readonly record struct CoverDemand
{
    /// <summary>
    /// This lets a placement equal to the minimum survive floating-point rounding. For example, a
    /// minimum of 25 with a placement of 24.9999999999 is accepted.
    /// </summary>
    private const double Tolerance = 1e-9;

    private readonly CoverMinimum _minimum;

    private readonly double _placementMm;

    public CoverMinimum Minimum => _minimum;

    public double MinimumMm => Minimum.Mm;

    public double PlacementMm => _placementMm;

    /// <summary>
    /// A placement equal to the minimum is accepted; anything lower by more than the tolerance
    /// throws.
    /// </summary>
    public CoverDemand(CoverMinimum minimum, double placementMm)
    {
        if (placementMm < minimum.Mm - Tolerance)
        {
            throw new ArgumentOutOfRangeException(
                nameof(placementMm),
                placementMm,
                $"A placement cover below the minimum ({minimum.Mm} mm) would place every bar in violation.");
        }

        // The fields are assigned only after the check, so every constructed demand holds a
        // placement of at least the minimum less 1e-9.
        _minimum = minimum;
        _placementMm = placementMm;
    }
}
