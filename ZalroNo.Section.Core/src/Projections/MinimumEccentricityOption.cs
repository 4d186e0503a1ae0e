using ZalroNo.Section.DesignCodes.Loads;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// One selectable minimum-eccentricity mode with the copy shown for it.
/// </summary>
public sealed record MinimumEccentricityOption(MinimumEccentricityMode Value, string Name, string ModeDescription);
