using ZalroNo.Section.Core.Helpers;
using ZalroNo.Section.Core.Services;
using ZalroNo.Section.Core.State;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Why the first stirrup drew no cage, or <see cref="Silent"/> when one was drawn.
/// </summary>
/// <param name="Message">Empty when a cage is drawn; the plain sentence otherwise.</param>
/// <param name="OffersAFeatureRequest">
/// <c>true</c> only when the cage crosses the outline, the one case the user cannot resolve.
/// </param>
public sealed record StirrupCageDisclosure(string Message, bool OffersAFeatureRequest)
{
    /// <summary>
    /// Every case that draws a cage, or needs no message.
    /// </summary>
    public static readonly StirrupCageDisclosure Silent = new("", false);

    /// <summary>
    /// The prefilled feedback for requesting a stirrup cage that follows an imported outline.
    /// </summary>
    public static FeedbackPrefill FeatureRequest { get; } =
        new("Feature",
            "Feature request: a stirrup cage that follows an imported outline",
            true);

    /// <summary>
    /// Assembles the disclosure for <paramref name="state"/>'s first stirrup.
    /// </summary>
    public static StirrupCageDisclosure For(ApplicationState state)
        => For(StirrupCage.For(state));

    /// <summary>
    /// Maps each stirrup cage classification to its disclosure.
    /// </summary>
    public static StirrupCageDisclosure For(StirrupCage cage)
        => cage.Match(
            _ => Silent,
            _ => Silent,
            _ => Silent,
            _ => new StirrupCageDisclosure(
                "This stirrup does not fit inside the section, so it is not drawn and its area is not counted in the shear resistance. Use a smaller bar diameter or a larger section.",
                OffersAFeatureRequest: false),
            _ => new StirrupCageDisclosure(
                "Place longitudinal bars first. The cage follows them.",
                OffersAFeatureRequest: false),
            _ => new StirrupCageDisclosure(
                "The cage around the bars does not fit inside this outline, so it is not drawn and its area is not counted in the shear resistance.",
                OffersAFeatureRequest: true));
}
