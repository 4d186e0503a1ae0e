namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// The envelope of the design forces over every combination that counts.
/// </summary>
internal sealed record DesignForceColumnExtrema(
    ColumnExtrema N,
    ColumnExtrema Mx,
    ColumnExtrema My,
    ColumnExtrema Vx,
    ColumnExtrema Vy,
    ColumnExtrema T)
{
    /// <summary>
    /// Stands for no counted combination: every column is ColumnExtrema.Empty.
    /// </summary>
    public static readonly DesignForceColumnExtrema Empty = new(
        ColumnExtrema.Empty, ColumnExtrema.Empty, ColumnExtrema.Empty,
        ColumnExtrema.Empty, ColumnExtrema.Empty, ColumnExtrema.Empty);
}
