using System.Text;

using static System.Math;

namespace ZalroNo.Section.Member;

/// <summary>
/// How a uniform load spreads over a slab, and the resulting factor
/// of slab width over effective load width.
/// </summary>
public abstract record LoadSpread
{
    /// <summary>
    /// Private, so only the nested cases below can derive from LoadSpread.
    /// </summary>
    private LoadSpread() { }

    public abstract double Factor {get;}

    /// <summary>
    /// Load spread over the entire slab: the factor is 1.
    /// </summary>
    public sealed record WholeSlab() : LoadSpread {
        public override double Factor
            => 1;
    }

    /// <summary>
    /// Effective width for a uniform load spreading to both sides.
    /// </summary>
    /// <param name="LoadWidth_m">Load width [m].</param>
    /// <param name="DistanceToSupport_m">Distance from the load to the support [m].</param>
    /// <param name="SlabWidth_m">Slab width [m].</param>
    public sealed record EffectiveWidth(double LoadWidth_m, double DistanceToSupport_m, double SlabWidth_m) : LoadSpread {

        /// <summary>
        /// Effective load width [m]: the load width plus twice the distance
        /// to the support, capped at the slab width, since a load cannot
        /// spread further than the slab.
        /// </summary>
        public double Width_m => Min(LoadWidth_m + 2 * DistanceToSupport_m, SlabWidth_m);

        /// <summary>
        /// Width_m never exceeds the slab, so the factor is at least 1 for positive widths.
        /// Example: load 0.5, distance 1, slab 4 gives width 2.5 and factor 1.6. A zero Width_m
        /// yields infinity or NaN, not an exception.
        /// </summary>
        public override double Factor
            => SlabWidth_m/Width_m;

        protected override bool PrintMembers(StringBuilder builder)
        {
            // The separator goes in only when the base wrote members, so no leading comma appears.
            if(base.PrintMembers(builder))
                builder.Append(", ");

            builder.Append("LoadWidth_m = ");
            builder.Append(LoadWidth_m.ToString());
            builder.Append(", DistanceToSupport_m = ");
            builder.Append(DistanceToSupport_m.ToString());
            builder.Append(", SlabWidth_m = ");
            builder.Append(SlabWidth_m.ToString());
            builder.Append(", Width_m = ");
            builder.Append(Width_m.ToString());
            return true;
        }
    }

    /// <summary>
    /// Effective width for a uniform load lying on a slab's free edge.
    /// Same parameters as the EffectiveWidth case.
    /// </summary>
    public sealed record OnAFreeEdge(double LoadWidth_m, double DistanceToSupport_m, double SlabWidth_m) : LoadSpread {

        /// <summary>
        /// Effective load width [m]: the load width plus the distance to the
        /// support, capped at half the slab width, never narrower than the
        /// load itself and never wider than the slab.
        /// </summary>
        public double Width_m => Min(SlabWidth_m, Max(LoadWidth_m, Min(LoadWidth_m + DistanceToSupport_m, SlabWidth_m/2)));

        /// <summary>
        /// Example: load 0.5, distance 1, slab 4 gives width 1.5 and factor about 2.67; a 3 m load
        /// on the same slab keeps width 3, above the half-slab cap.
        /// </summary>
        public override double Factor
            => SlabWidth_m/Width_m;

        protected override bool PrintMembers(StringBuilder builder)
        {
            if(base.PrintMembers(builder))
                builder.Append(", ");

            builder.Append("LoadWidth_m = ");
            builder.Append(LoadWidth_m.ToString());
            builder.Append(", DistanceToSupport_m = ");
            builder.Append(DistanceToSupport_m.ToString());
            builder.Append(", SlabWidth_m = ");
            builder.Append(SlabWidth_m.ToString());
            builder.Append(", Width_m = ");
            builder.Append(Width_m.ToString());
            return true;
        }
    }
}
