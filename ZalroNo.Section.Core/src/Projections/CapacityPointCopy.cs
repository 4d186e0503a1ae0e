namespace ZalroNo.Section.Core.Projections;

using ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>
/// The dot in the results window's moment-to-load chart, sitting on the capacity curve and marking
/// where the case reached capacity. Its text in both its readings: the
/// <see cref="Explanation"/> an engineer hovers for ("utilisation is 0.85" means the moment is 85%
/// of capacity, so the load could grow 17.6% before the section fails), and the
/// <see cref="CapacityPointCopy.MarkerLabel"/> drawn at it.
/// </summary>
public static class CapacityPointCopy
{
    /// <summary>
    /// Drawn next to the dot itself. It stays the same short label for every utilisation basis, and
    /// the longer text per basis is left to Explanation.
    /// </summary>
    public const string MarkerLabel = "Capacity point";

    /// <summary>
    /// Starts with a space because it is appended straight after a sentence's full stop. The
    /// no-moment-resistance text spells out its own shorter pointer instead of using this one.
    /// </summary>
    private const string SettingAffordance = " The path is set by the ULS failure load path assumption, in Settings or on the Compression tab.";

    /// <summary>Names which load scales to reach the point, per <see cref="UlsUtilizationBasis"/>.</summary>
    public static InlineMathProse Explanation(UlsUtilizationBasis basis) => basis switch
    {
        UlsUtilizationBasis.ProportionalScale =>
            "Reached with N and M scaled up together until the section fails. " +
            "Utilisation is your load divided by this point; $x_{Rd}$ is measured here." + SettingAffordance,

        UlsUtilizationBasis.MomentAtHeldAxial =>
            "Reached with N held at the design value and M increased until the section fails. " +
            "Utilisation is your moment divided by the moment at this point; $x_{Rd}$ is measured here." + SettingAffordance,

        UlsUtilizationBasis.AxialForce =>
            "Reached with N held at the design value and M increased until the section fails. " +
            "The axial force governs, so utilisation is your axial force divided by the section's axial " +
            "capacity; $x_{Rd}$ is measured here." + SettingAffordance,
    };

    /// <summary>Before a ULS has been checked there is no capacity point to explain, so the tooltip
    /// explains what the dot shows rather than going silent about it.</summary>
    public static readonly InlineMathProse PendingExplanation =
        "Utilisation and $x_{Rd}$ are measured at this point." + SettingAffordance;

    /// <summary>The text for a load where, with N held at the design value, the section has no moment
    /// resistance in the direction of the load's moment: $M_{Rd}$ is zero there and utilisation is
    /// infinite.</summary>
    public static readonly InlineMathProse NoMomentResistanceInTheLoadsDirection =
        "With N held at the design value, the section has no moment resistance in the direction of your " +
        "moment: $M_{Rd}$ is zero here and utilisation is infinite. The path is set by the ULS failure " +
        "load path assumption, in Settings.";
}
