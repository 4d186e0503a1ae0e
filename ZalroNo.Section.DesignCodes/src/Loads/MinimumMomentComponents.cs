namespace ZalroNo.Section.DesignCodes.Loads;

/// <summary>
/// How the minimum eccentricity enters the moments from the axial load.
/// </summary>
public enum MinimumEccentricityMode
{
    /// <summary>One resultant eccentricity matched to the axial load.</summary>
    Resultant,

    /// <summary>The eccentricities about each axis enter separately.</summary>
    PerAxis,

    /// <summary>No minimum eccentricity is applied; the member's actions stand.</summary>
    NotApplied,
}

/// <summary>
/// Sign of the minimum moment: kept or reversed from the entered components, or forced to one sense
/// about one axis.
/// </summary>
public enum MinimumMomentSense
{
    /// <summary>Components taken at the signs as entered.</summary>
    AsEntered,

    /// <summary>Components taken at the signs as entered, then reversed.</summary>
    Reversed,

    /// <summary>The minimum counts in the positive sense about x.</summary>
    PositiveAboutX,

    /// <summary>The minimum counts in the negative sense about x.</summary>
    NegativeAboutX,

    /// <summary>The minimum counts in the positive sense about y.</summary>
    PositiveAboutY,

    /// <summary>The minimum counts in the negative sense about y.</summary>
    NegativeAboutY,
}
