namespace ZalroNo.Section.DesignCodes.Fire;

/// <summary>
/// The eccentricity class of a column in fire.
/// </summary>
public enum ColumnEccentricity
{
    /// <summary>
    /// Implicit values 0, 1, 2 rank the classes in ascending eccentricity.
    /// </summary>
    Low,

    Moderate,

    High,
}
