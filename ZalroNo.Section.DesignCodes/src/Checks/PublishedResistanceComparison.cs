using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.Checks;

/// <summary>
/// Sets our computed resistance beside a published reference value. The record never derives
/// Difference or DifferenceFraction itself, so whoever builds it keeps them consistent: published
/// 100 and ours 95 give 5 and 0.05.
/// </summary>
public sealed record PublishedResistanceComparison {
    public required ComparedQuantity Published { get; init; }
    public required ComparedQuantity Ours { get; init; }
    /// <summary>
    /// Absolute difference, in the unit of the two quantities.
    /// </summary>
    public required ComparedQuantity Difference { get; init; }
    /// <summary>
    /// The difference as a fraction of the published value.
    /// </summary>
    public required Double DifferenceFraction { get; init; }

    /// <summary>The method that was evaluated.</summary>
    public required String Method { get; init; }
    /// <summary>What the value rests on: f_ck, the characteristic strength of the prestressing steel, and so on.</summary>
    public required String Basis { get; init; }
    /// <summary>
    /// Where the two methods depart.
    /// </summary>
    public required String Divergence { get; init; }
    /// <summary>Where the published value comes from.</summary>
    public required String Citation { get; init; }
}
