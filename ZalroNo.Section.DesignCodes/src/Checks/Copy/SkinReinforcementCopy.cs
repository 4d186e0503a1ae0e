namespace ZalroNo.Section.DesignCodes.Checks.Copy;

/// <summary>
/// Fixed wording for the 7.3.3(3) skin reinforcement check.
/// </summary>
public static class SkinReinforcementCopy
{
    // The trigger is depth-only, and the engineer is told. 7.3.3(3) also
    // requires that the main reinforcement sit in a small proportion of the
    // depth - the engineer verifies that proximity by hand. Nor is 7.3.3(3)
    // the only way to satisfy 7.3.2(1): the stress may instead be verified
    // directly, or the bars may follow 7.3.4 (size and spacing as a function
    // of stress and bar diameter). What is verified here is the area in the
    // nominated region; the service-stress and proximity conditions are the
    // engineer's.
    public const string WhatIsVerified =
        "Triggered by depth alone; 7.3.3(3) also asks that the main reinforcement sit in a " +
        "small proportion of the depth. The area is verified, not the 7.3.4 bar size and " +
        "spacing route.";

    public const string BeamsOnly =
        "7.3.3(3) applies to beams, not slab strips.";

    public const string NotImplementedForThisShape =
        "This check is not implemented for this section shape.";

    public const string NoRegionToReinforce =
        "No characteristic SLS combination leaves a region between the tension steel " +
        "and the neutral axis.";

    /// <summary>
    /// Computed once at type load: "7.3.3(3) applies from a total depth of 1000 mm." The "0" format
    /// has no group separator, so no culture inserts one.
    /// </summary>
    public static readonly string ShallowerThanTheClause =
        "7.3.3(3) applies from a total depth of " +
        $"{1000d:0} mm.";
}
