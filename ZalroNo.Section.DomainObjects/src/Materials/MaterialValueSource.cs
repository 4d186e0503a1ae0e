namespace ZalroNo.Section.DomainObjects.Materials;

/// <summary>
/// How a material's published property values were obtained.
/// </summary>
public enum MaterialValueSource
{
    /// <summary>Values read from a published table.</summary>
    Tabulated = 0,

    /// <summary>
    /// A value derived from a published expression (the concrete modulus and strength expressions of EN 1992-1-1,
    /// Table 3.1).
    /// </summary>
    Expression = 1,

    /// <summary>The code's own minimum value.</summary>
    CodeMinimum = 2,

    /// <summary>
    /// The minimum value of a published standard.
    /// </summary>
    PublishedMinimum = 3,

    /// <summary>
    /// Values read from a published standard.
    /// </summary>
    Published = 4,

    /// <summary>
    /// Values supplied by the user.
    /// </summary>
    UserSupplied = 5
}
