using System.Runtime.CompilerServices;
using ZalroNo.Section.DesignCodes.Checks.Copy;
using ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength;
using ZalroNo.Section.DesignCodes.Loads;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Eurocode2.BendingStrength;

/// <summary>The note that the minimum moment was applied, or that it was not.</summary>
public static class MinimumEccentricityDisclosure
{
    /// <summary>The note, or null for a section where minimum eccentricity does not apply.</summary>
    /// <param name="floor">Null where the rule does not apply.</param>
    /// <param name="momentIsMeasuredAgainstCapacity">
    /// True where the check reports a moment ratio. False under pure axial compression, where the
    /// comparison is against the axial resistance and no capacity moment exists.
    /// </param>
    public static string? For(
        MinimumEccentricityApplication? floor,
        PerMetreUnits units,
        SectionAxisLetters axes,
        bool momentIsMeasuredAgainstCapacity)
    {
        // A null floor returns no note at all, which is not the same as the "not applied" sentence
        // below: that sentence is for sections where the rule applies but was not used.
        if (floor is null)
            return null;

        if (!floor.WasApplied)
            return
                "Minimum eccentricity was not applied: your load combinations are taken to already include geometric imperfections.";

        // This is kept as a magnitude. The Negative senses negate it, so the printed moment
        // carries the sign of the governing direction.
        var typedKnm = floor.MinimumMoment.KilonewtonMeters;
        var e0 = Millimetres(floor.E0.Millimeters);
        // Only the AsEntered and Reversed notes cite the combination's own moment. The concentric
        // notes have no such moment to compare against.
        var driverMagnitude = Moment(floor.AppliedMoment.KilonewtonMeters, units);

        // A sense value with no arm throws rather than giving a note that says nothing.
        var note = floor.Sense switch
        {
            MinimumMomentSense.AsEntered
                => MinimumEccentricityDisclosureCopy.GovernsAsEntered(Moment(typedKnm, units), e0, driverMagnitude),
            MinimumMomentSense.Reversed
                => MinimumEccentricityDisclosureCopy.GovernsReversed(Moment(typedKnm, units), e0, driverMagnitude),
            MinimumMomentSense.PositiveAboutX
                => MinimumEccentricityDisclosureCopy.GovernsConcentric(axes.Horizontal, Moment(typedKnm, units), e0),
            MinimumMomentSense.NegativeAboutX
                => MinimumEccentricityDisclosureCopy.GovernsConcentric(axes.Horizontal, Moment(-typedKnm, units), e0),
            MinimumMomentSense.PositiveAboutY
                => MinimumEccentricityDisclosureCopy.GovernsConcentric(axes.Vertical, Moment(typedKnm, units), e0),
            MinimumMomentSense.NegativeAboutY
                => MinimumEccentricityDisclosureCopy.GovernsConcentric(axes.Vertical, Moment(-typedKnm, units), e0),
            _ => throw new SwitchExpressionException(floor.Sense)
        };

        // A section with no moment capacity to exceed is compared on axial resistance, and the disclosure should say so.
        return momentIsMeasuredAgainstCapacity
            ? note
            : note + " The utilisation is measured against the axial resistance.";
    }

    private static string Moment(double knm, PerMetreUnits units) => DisclosureNumbers.FineMoment(knm, units);
    private static string Millimetres(double mm) => DisclosureNumbers.FineMillimetres(mm);
}
