namespace ZalroNo.Section.Core.Models.Design;

/// <summary>
/// What one drawn axis of the section may range over.
/// </summary>
/// <remarks>
/// <c>Fixed</c> is a drawn dimension; <c>Searched</c> is a range a run may move a candidate
/// within.
/// </remarks>
public abstract record GeometryAxisRestriction
{
    /// <summary>
    /// The private constructor means only the nested Fixed and Searched can derive from this type,
    /// so Match always covers every axis kind.
    /// </summary>
    private GeometryAxisRestriction() { }

    /// The whole-number grid a grid-stepped dimension steps along, in millimetres.
    public const double GridStep_mm = 50.0;

    /// <summary>Calls the branch that matches this axis's kind.</summary>
    public abstract TResult Match<TResult>(Func<TResult> fixedAxis, Func<Searched, TResult> searched);

    /// <summary>Drawn exactly as given; the value is constant over the whole search.</summary>
    public sealed record Fixed : GeometryAxisRestriction
    {
        public override TResult Match<TResult>(Func<TResult> fixedAxis, Func<Searched, TResult> searched)
            => fixedAxis();
    }

    /// <summary>
    /// An explicit search range, already on the grid: <c>Min_mm</c> the smallest grid point at
    /// or above the entry, <c>Max_mm</c> the largest grid point at or under it.
    /// </summary>
    /// <remarks>
    /// Built by <see cref="GeometryAxisRestriction.FromEntry"/>, which checks the range before
    /// building it.
    /// </remarks>
    public sealed record Searched : GeometryAxisRestriction
    {
        /// Snaps the inward edges of <paramref name="min_mm"/>-<paramref name="max_mm"/> onto
        /// the <see cref="GridStep_mm"/> grid.
        public Searched(double min_mm, double max_mm)
        {
            // A minimum snaps up and a maximum snaps down, so the range only ever shrinks. For
            // example, 120-480 becomes 150-450.
            Min_mm = Math.Ceiling(min_mm / GridStep_mm) * GridStep_mm;
            Max_mm = Math.Floor(max_mm / GridStep_mm) * GridStep_mm;

            // A range lying between two grid points ends up inverted. For example, 110-140 snaps
            // to 150-100 and throws. A minimum of zero or below snaps to at most zero and also
            // throws.
            if (Min_mm <= 0 || Max_mm < Min_mm)
            {
                throw new ArgumentOutOfRangeException(
                    Min_mm <= 0 ? nameof(min_mm) : nameof(max_mm),
                    $"{min_mm}-{max_mm} mm holds no {GridStep_mm} mm grid point once snapped inward.");
            }
        }

        public double Min_mm { get; }
        public double Max_mm { get; }

        public override TResult Match<TResult>(Func<TResult> fixedAxis, Func<Searched, TResult> searched)
            => searched(this);
    }

    /// <summary>
    /// One panel entry as given: the Free flag, the <c>Min_mm</c> lower bound, the
    /// <c>Max_mm</c> upper bound. Off, the value is drawn exactly and both bounds are ignored.
    /// On, both bounds give the searched range; a minimum at or under zero once snapped gives
    /// <c>NonPositiveMinimum</c>, and a missing bound or a range holding no grid point gives
    /// <c>NoRange</c>.
    /// </summary>
    public static GeometryAxisEntry FromEntry(bool free, double? min_mm, double? max_mm)
    {
        if (!free)
        {
            // The bounds are not read here, so an invalid or missing bound never blocks a fixed
            // axis.
            return new GeometryAxisEntry.Stated(new Fixed());
        }

        // This is checked before the range, so a non-positive minimum is reported even when the
        // maximum is missing.
        if (min_mm is { } minimum && SnapUp(minimum) <= 0)
        {
            return new GeometryAxisEntry.NonPositiveMinimum();
        }

        // This is the constructor's own test, so the Searched built below never throws. A NaN
        // bound fails the comparison and ends in NoRange.
        if (min_mm is not null && max_mm is { } maximum && SnapDown(maximum) >= SnapUp(min_mm.Value))
        {
            return new GeometryAxisEntry.Stated(new Searched(min_mm.Value, maximum));
        }

        // This is reached when either bound is missing or no grid point fits between them.
        return new GeometryAxisEntry.NoRange();
    }

    /// Each bound's way onto the grid: a minimum snaps up, a maximum down, so a snap always
    /// leaves the resolved range inside what was asked for
    private static double SnapUp(double mm) => Math.Ceiling(mm / GridStep_mm) * GridStep_mm;
    private static double SnapDown(double mm) => Math.Floor(mm / GridStep_mm) * GridStep_mm;
}
