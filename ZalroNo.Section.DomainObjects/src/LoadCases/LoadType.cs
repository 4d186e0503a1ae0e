namespace ZalroNo.Section.DomainObjects.LoadCases;

/// <summary>
/// Describes the type of loading (actions) the model deals with.
/// </summary>
public enum LoadType
{
    /// <summary>
    /// Dead Load – The weight of the structure itself and permanently attached non-structural components
    /// </summary>
    G = 0,

    /// <summary>
    /// Live Load (imposed) - Human occupancy, movable equipment, vehicles, or flexible furniture.
    /// </summary>
    Q = 1,

    /// <summary>
    /// Wind load.
    /// </summary>
    W = 2,

    /// <summary>
    /// Snow load
    /// </summary>
    S = 3,

    /// <summary>
    /// Temperature loading.
    /// </summary>
    T = 4,

    /// <summary>
    /// Accidental loading.
    /// </summary>
    A = 5
}
