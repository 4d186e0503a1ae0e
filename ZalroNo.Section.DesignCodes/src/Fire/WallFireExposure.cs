namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// The faces of a wall exposed to fire.
/// </summary>
public enum WallFireExposure
{
    /// <summary>One face exposed to fire.</summary>
    OneSide,

    /// <summary>Both faces exposed to fire.</summary>
    TwoSides,
}
