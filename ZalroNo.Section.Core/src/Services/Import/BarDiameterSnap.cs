using ZalroNo.Section.Core.Projections;

namespace ZalroNo.Section.Core.Services.Import;

/// <summary>
/// Snaps a measured bar diameter onto the nearest offered longitudinal bar size, for the CAD
/// import. The measurement must first be accepted by <see cref="BarDiameterChoices.IsAcceptable"/>.
/// </summary>
public static class BarDiameterSnap
{
    /// <summary>How far the measurement may sit from the nearest offered size, as a fraction.</summary>
    public const double Tolerance = 0.05;

    /// <summary>
    /// The offered size to snap the measured diameter to, or null when the measurement should be
    /// left alone: it is not acceptable, it is already exactly a size, or no size is within tolerance.
    /// </summary>
    public static double? For(double measured_mm)
    {
        if (!BarDiameterChoices.IsAcceptable(measured_mm)) return null;

        // OrderBy is stable, so a tie between two equally distant offers goes to the one listed
        // first.
        var nearest = BarDiameterChoices.LongitudinalOffers_mm
            .OrderBy(offered => System.Math.Abs(offered - measured_mm))
            .First();

        // The tolerance scales with the measurement: 15.4 mm allows 0.77 mm, so it snaps to 16 if
        // that is the nearest offer. An exact match returns null to leave it untouched.
        return System.Math.Abs(nearest - measured_mm) <= Tolerance * measured_mm && nearest != measured_mm
            ? nearest
            : null;
    }
}
