namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// Which publication sets a cold-worked bar's compressive strength.
/// </summary>
public enum ColdWorkedCompressionSource
{
    /// <summary>
    /// The compressive strength according to EN 1992-1-1.
    /// </summary>
    En1992 = 0,

    /// <summary>
    /// The compressive strength according to the regulation the material originates from.
    /// </summary>
    OriginRegulation = 1
}
