namespace ZalroNo.Section.Core.Models.Design;

/// <summary>Where a cost rate comes from.</summary>
public enum CostSourceKind {
    /// <summary>
    /// Seeded marks a rate taken from the seeded values; Custom marks any other rate.
    /// </summary>
    Seeded,
    Custom,
}
