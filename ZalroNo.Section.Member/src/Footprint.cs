namespace ZalroNo.Section.Member;

using ZalroNo.Section.Member.Statics;
using ZalroNo.Section.DomainObjects;

/// <summary>
/// How a load spreads across the width of the slab it is laid over: either over all of it, or over a
/// <see cref="Footprint.Strip"/> of it.
/// </summary>
public abstract record Footprint
{
    /// <summary>
    /// The private constructor closes the hierarchy, so the only footprints are FullWidth and
    /// Strip.
    /// </summary>
    private Footprint()
    {
    }

    internal abstract (double Centre_m, double Width_m) On(SlabAcross slab);

    /// <summary>The joint allowance (m) the footprint adds to the concrete it bears on.</summary>
    internal abstract double JointOn(SlabAcross slab);

    /// <summary>Across the whole width there is.</summary>
    public sealed record FullWidth : Footprint
    {
        /// <summary>
        /// Centres come back measured from the slab's own centre, so the whole width is centred at
        /// 0.
        /// </summary>
        internal override (double Centre_m, double Width_m) On(SlabAcross slab) => (0, slab.Width_m);

        /// <summary>
        /// Only a full-width load takes the slab's joint allowance. A strip adds none.
        /// </summary>
        internal override double JointOn(SlabAcross slab) => slab.JointAllowance_m;
    }

    /// <summary>
    /// Across a strip of the slab only. Its offset is measured from the profile's centre line; the slab's own centre
    /// may lie off it.
    /// </summary>
    public sealed record Strip : Footprint
    {
        public Strip(double offset_m, double width_m)
        {
            if (!double.IsFinite(offset_m))
            {
                throw new ArgumentException($"A load needs a finite transverse position; got {offset_m} m.");
            }
            else if (width_m <= 0 || !double.IsFinite(width_m))
            {
                throw new ArgumentException($"A load needs a width above zero; got {width_m} m.");
            }

            Offset_m = offset_m;
            Width_m = width_m;
        }

        /// <summary>How far across, from the profile's centre line, the strip's own centre is (m).</summary>
        public double Offset_m { get; }

        /// <summary>How wide the strip is (m).</summary>
        public double Width_m { get; }

        internal override (double Centre_m, double Width_m) On(SlabAcross slab)
        {
            // Moves the offset from the profile's centre line to the slab's centre. For example,
            // an offset of 0.5 m on a slab centred at 0.2 m gives 0.3 m.
            var centre_m = this.Offset_m - slab.Centre_m;

            // A strip whose centre lies off the slab does not bear on it.
            if (Math.Abs(centre_m) > slab.Width_m / 2)
            {
                throw new ArgumentException(
                    slab.Centre_m == 0
                        ? $"A load centred {this.Offset_m} m from the slab's centre line is off the {slab.Width_m} m wide slab."
                        : $"A load centred {this.Offset_m} m from the profile's centre line is off the {slab.Width_m} m wide slab "
                            + $"its full-length cut blocks leave, centred {slab.Centre_m} m from it.");
            }

            return (centre_m, Width_m);
        }

        internal override double JointOn(SlabAcross slab) => 0;

        /// <summary>
        /// Whether the strip reaches, to within the slab's reach tolerance, an edge of the slab that is free.
        /// </summary>
        internal bool ReachesAFreeEdgeOf(SlabAcross slab)
        {
            var (center, width) = this.On(slab);
            // Edges lie at ±Width_m/2. For example, on a 2 m slab with a 0.01 m tolerance, a strip
            // whose left side reaches -0.995 m counts as reaching a free left edge.
            return (slab.FreeEdges.Left && center - width / 2 <= -slab.Width_m / 2 + slab.ReachTolerance_m)
                || (slab.FreeEdges.Right && center + width / 2 >= slab.Width_m / 2 - slab.ReachTolerance_m);
        }
    }
}
