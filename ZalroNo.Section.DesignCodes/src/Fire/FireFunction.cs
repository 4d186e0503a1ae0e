namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// The required fire function: load-bearing only, or with integrity and insulation as well.
/// </summary>
public enum FireFunction
{
    /// <summary>
    /// Load-bearing capacity only.
    /// </summary>
    R,
    /// <summary>
    /// Load-bearing, with integrity and insulation as well.
    /// </summary>
    REI,
}
