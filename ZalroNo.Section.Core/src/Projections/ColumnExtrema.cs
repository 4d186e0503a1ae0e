namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// Per-column min/max of the generator's solution selection; an empty
/// selection carries the <see cref="Empty"/> sentinel (Min = MaxValue,
/// Max = MinValue).
/// </summary>
internal sealed record ColumnExtrema(double Min, double Max)
{
    /// <summary>
    /// Sentinel for empty input; Min = <see cref="double.MaxValue"/>,
    /// Max = <see cref="double.MinValue"/>.
    /// </summary>
    public static readonly ColumnExtrema Empty = new(double.MaxValue, double.MinValue);
}
