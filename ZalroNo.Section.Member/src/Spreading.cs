/*
 * Turns a spreading rule into a load spread for a given pair of supports and slab width. The load
 * either covers the whole slab, or is limited to a width worked out from the load width and the
 * distance from its centre to the nearer support, with a separate free-edge case.
 */
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

internal abstract record Spreading
{
    /// <summary>
    /// The private constructor keeps the set of cases closed to the nested records below.
    /// </summary>
    private Spreading()
    {
    }

    public static Spreading ByC2(double loadWidth_m, double centre_m, bool onAFreeEdge) => onAFreeEdge
        ? new LimitedByC2OnAFreeEdge(loadWidth_m, centre_m)
        : new LimitedByC2(loadWidth_m, centre_m);

    public abstract LoadSpread On(TwoSupports supports, double slabWidth_m);

    public sealed record OverTheSlab : Spreading
    {
        public override LoadSpread On(TwoSupports supports, double slabWidth_m) => new LoadSpread.WholeSlab();
    }

    public sealed record LimitedByC2(double LoadWidth_m, double Centre_m) : Spreading
    {
        public override LoadSpread On(TwoSupports supports, double slabWidth_m) => new LoadSpread.EffectiveWidth(LoadWidth_m,
            supports.DistanceToNearer_m(Centre_m), slabWidth_m);
    }

    public sealed record LimitedByC2OnAFreeEdge(double LoadWidth_m, double Centre_m) : Spreading
    {
        public override LoadSpread On(TwoSupports supports, double slabWidth_m) => new LoadSpread.OnAFreeEdge(LoadWidth_m,
            supports.DistanceToNearer_m(Centre_m), slabWidth_m);
    }
}
