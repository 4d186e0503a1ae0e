namespace ZalroNo.Section.Core.Projections;

/// <summary>Which limit state a load grouping belongs to.</summary>
public enum LoadGroupingSide {
    /// <summary>
    /// Every load grouping sits under exactly one of these two sides.
    /// </summary>
    Uls,
    Sls,
}
