using ZalroNo.Section.Core.Models;
using ZalroNo.Section.Core.Visualization;
using ZalroNo.Section.WPF.Helpers;

namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// The dimension-line labels as obstacles for the chart pane's declutter solve.
/// These labels are placed by the diagram's own deterministic rule
/// — the placer deliberately does not move them, since the rule is shared
/// with the PDF until the two are retired — and so the obstacles serve the OTHER
/// labels: a chart label is only accepted at a position free of every dimension label.
/// Where the pane draws none, the planner empties ITS existing
/// overlay only; the declutter clear (<c>ChartLabelDeclutter.Clear</c>) stays reserved
/// for zero chart labels in play or a detached view (its contract).
/// </summary>
internal static class DimensionLabelObstacles
{
    /// <summary>
    /// Each label is measured from its own text, so obstacle size follows the text. OfDimension may
    /// yield several obstacles per dimension, and all are flattened into one array. No dimensions
    /// give an empty list.
    /// </summary>
    public static IReadOnlyList<LabelObstacle> Of(IReadOnlyList<DimensionLineData> drawnDimensions)
        => drawnDimensions
            .SelectMany(dimension =>
                {
                    var (width, height) = DimensionLabelMeasurer.Measure(dimension.LabelText);
                    return LabelObstacle.OfDimension(dimension, width, height);
                })
            .ToArray();

    /// <summary>Value comparison for the obstacle sequences above — the declutter
    /// identity gate compares these across recreations, and a
    /// reference compare would report a change on every recreation, the same
    /// reference-compare bug class the load-case seeding caught.</summary>
    public static IEqualityComparer<IReadOnlyList<LabelObstacle>> SameObstacles { get; } = new SequenceComparer();

    private sealed class SequenceComparer : IEqualityComparer<IReadOnlyList<LabelObstacle>>
    {
        /// <summary>
        /// Two nulls are equal through ReferenceEquals; one null alone is unequal. Order matters,
        /// because SequenceEqual compares position by position using LabelObstacle's own equality.
        /// </summary>
        public bool Equals(IReadOnlyList<LabelObstacle>? x, IReadOnlyList<LabelObstacle>? y)
            => ReferenceEquals(x, y) || (x is not null && y is not null && x.SequenceEqual(y));

        /// <summary>
        /// The hash is seeded with the count and folded in element order, so sequences that are
        /// equal under Equals hash alike. Example: [a, b] gives Combine(Combine(2, a), b).
        /// </summary>
        public int GetHashCode(IReadOnlyList<LabelObstacle> obj)
            => obj.Aggregate(obj.Count, HashCode.Combine);
    }
}
