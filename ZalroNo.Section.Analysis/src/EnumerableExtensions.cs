// ReSharper disable once CheckNamespace
namespace ZalroNo.Section.Analysis;

public static class EnumerableExtensions {
    /// <summary>
    /// Folds the items with + starting from SectionForces.Zero, so an empty sequence returns Zero.
    /// </summary>
    public static SectionForces Sum(this IEnumerable<SectionForces> source) => source.Aggregate(SectionForces.Zero, (current, item) => current + item);
}
