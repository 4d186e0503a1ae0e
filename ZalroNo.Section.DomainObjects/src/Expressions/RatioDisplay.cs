namespace ZalroNo.Section.DomainObjects.Expressions;

/// <summary>
/// How a dimensionless value is shown.
/// </summary>
public enum RatioDisplay
{
    /// <summary>The plain value.</summary>
    None,

    /// <summary>As a percentage.</summary>
    Percent,

    /// <summary>As a per-mille figure.</summary>
    PerMille,

    /// <summary>As a ratio of its numerator and denominator.</summary>
    Ratio,
}
