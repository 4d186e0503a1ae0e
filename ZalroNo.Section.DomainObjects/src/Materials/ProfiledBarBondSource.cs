namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// The publication a profiled reinforcement bar's bond properties are taken from.
/// </summary>
public enum ProfiledBarBondSource
{
    /// <summary>
    /// The bond properties given by BBK 04.
    /// </summary>
    Bbk04 = 0,

    /// <summary>
    /// The bond properties given by EN 1992-1-1.
    /// </summary>
    En1992 = 1
}
