namespace ZalroNo.Section.Core.Projections;

using System.Collections.Immutable;
using System.Linq;
using System.Runtime.InteropServices;
using ZalroNo.DesignCodes.Reinforcement;
using ZalroNo.Section.Core.State;

/// <summary>
/// What a diameter entry from the reinforcement group's Dia column (or the Add Bars
/// popup) may resolve to: any finite diameter greater than zero.
///
/// The curated sizes are offered, nothing more; a job may bend other sizes. The
/// diameter is also read a second time as well diameter on a spiral or hoop, where
/// the value is a measured geometry.
///
/// The set survives as the two offer lists the comboboxes and steppers draw from.
/// </summary>
public static class BarDiameterChoices
{
    /// <summary>
    /// The longitudinal catalogue as doubles, for the reinforcement group's Dia combobox.
    /// </summary>
    public static ImmutableArray<double> LongitudinalOffers_mm { get; } =
        ImmutableCollectionsMarshal.AsImmutableArray(
            ReinforcementBarCatalog.LongitudinalDiametersMm.Select(d => (double)d).ToArray());

    /// <summary>
    /// The stirrup catalogue as doubles, for the well-diameter stepper on a spiral or hoop.
    /// </summary>
    public static ImmutableArray<double> StirrupOffers_mm { get; } =
        ImmutableCollectionsMarshal.AsImmutableArray(
            ReinforcementBarCatalog.StirrupDiametersMm.Select(d => (double)d).ToArray());

    /// <summary>
    /// Whether a diameter names a real bar.
    /// </summary>
    public static bool IsAcceptable(double diameter_mm) =>
        double.IsFinite(diameter_mm) && diameter_mm > 0;

    /// <summary>
    /// Parses one typed number to a diameter. Returns false for anything not an
    /// acceptable diameter, including non-numeric and non-finite input.
    /// </summary>
    public static bool TryParse(string text, out double diameter_mm)
    {
        // Zeroed first so the out value is defined on every failing path.
        diameter_mm = 0.0;
        // The assignment runs only after the value is accepted. The equality is then always true,
        // because IsAcceptable has already excluded NaN.
        return TypedNumber.TryParse(text, out var d) && IsAcceptable(d) && (diameter_mm = d) == d;
    }
}
