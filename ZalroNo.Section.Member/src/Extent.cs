namespace ZalroNo.Section.Member;

using ZalroNo.Section.Member.Statics;
using ZalroNo.Section.DomainObjects;

/// <summary>
/// Where along the slab — its span, measured from one end — a load spreads. It describes the span the load is laid along;
/// where that extent then bears on the slab across its width is the ``Footprint``.
/// </summary>
public abstract record Extent
{
    /// <summary>
    /// The private constructor closes the hierarchy, so the only extents are FullLength and
    /// Between.
    /// </summary>
    private Extent()
    {
    }

    /// <summary>
    /// Gives the start and end (m) the load spans on a slab of the given length, measured from its
    /// start.
    /// </summary>
    internal abstract (double Start_m, double End_m) On(double length_m);

    /// <summary>The load runs the slab's whole length.</summary>
    public sealed record FullLength : Extent
    {
        internal override (double Start_m, double End_m) On(double length_m) => (0, length_m);
    }

    /// <summary>
    /// The load spreads from <paramref name="Start_m"/> to <paramref name="End_m"/> along the slab's span, in metres
    /// from its start, whatever the slab's length.
    /// </summary>
    public sealed record Between : Extent
    {
        public Between(double start_m, double end_m)
        {
            // NaN fails every comparison, so without this check a NaN end or start would slip past
            // the order check below.
            if (!double.IsFinite(start_m) || !double.IsFinite(end_m))
            {
                throw new ArgumentException(
                    $"A load needs a finite start and end along the slab; got {start_m} m and {end_m} m.");
            }
            else if (end_m <= start_m)
            {
                throw new ArgumentException(
                    $"A load cannot end at {end_m} m along the slab when it starts at {start_m} m: "
                    + "its end must lie beyond its start.");
            }

            Start_m = start_m;
            End_m = end_m;
        }

        /// <summary>How far along the slab, measured from its start, the load begins (m).</summary>
        public double Start_m { get; }

        /// <summary>How far along the slab, measured from its start, the load ends (m).</summary>
        public double End_m { get; }

        /// <summary>
        /// Returns the bounds as given: they are not clipped to length_m.
        /// </summary>
        internal override (double Start_m, double End_m) On(double length_m) => (Start_m, End_m);
    }
}
