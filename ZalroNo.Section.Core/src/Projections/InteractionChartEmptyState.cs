namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// An empty state of an interaction chart: the <see cref="Heading"/> and the subtitle that explains it.
/// </summary>
public sealed record InteractionChartEmptyState(string Heading, string Subtitle)
{
    /// <summary>
    /// Why the chart is empty: the section error, else the zero-slice error, else the failed
    /// bending envelope when a load case is shown. Null when none of these applies.
    /// </summary>
    public static string? Cause(string? sectionError, string? zeroSliceError, bool showsALoadCase, bool surfaceFailed)
        => sectionError
        ?? zeroSliceError
        ?? (showsALoadCase && surfaceFailed
            ? "The bending resistance envelope could not be computed for this section."
            : null);

    /// <summary>
    /// Missing reinforcement outranks any section error. With reinforcement and no error this
    /// returns null, and the chart is drawn.
    /// </summary>
    public static InteractionChartEmptyState? For(bool hasCapacityReinforcement, string? sectionError)
    {
        if (hasCapacityReinforcement)
        {
            return sectionError != null
                ? new("Interaction diagram unavailable", sectionError)
                : null;
        }

        return new("No interaction diagram available", InteractionChartCopy.NoReinforcementSubtitle);
    }

    public static InteractionChartEmptyState? ForMxMy(
        bool hasCapacityReinforcement, string? sectionError, string? axialCapacityMessage)
    {
        // The plain chart's empty state comes first, so the axial capacity message shows only when
        // reinforcement exists and there is no section error.
        if (For(hasCapacityReinforcement, sectionError) is { } blank)
        {
            return blank;
        }

        return axialCapacityMessage != null
            ? new(InteractionChartCopy.NoMxMyCapacityHeading, axialCapacityMessage)
            : null;
    }
}
