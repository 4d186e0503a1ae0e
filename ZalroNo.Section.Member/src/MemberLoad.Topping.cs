using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A topping evenly covering a direction along the span and a width across it,
    /// at the given density and thickness.
    /// </summary>
    /// <remarks>
    /// The load's value is the density times the thickness.
    /// </remarks>
    public sealed record Topping : MemberLoad
    {
        /// <summary>
        /// A topping evenly covering a direction along the span and a width across it,
        /// at the given density and thickness.
        /// </summary>
        /// <remarks>
        /// The load's value is the density times the thickness.
        /// </remarks>
        public Topping(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            Footprint across,
            double thickness_m,
            ConcreteWeight concrete)
            : base(id, action, window)
        {
            // The negated comparison also turns away NaN, which fails every comparison. IsFinite
            // then turns away positive infinity. Zero and negative thicknesses are refused, so a
            // topping always has a thickness.
            if (!(thickness_m > 0.0) || !double.IsFinite(thickness_m))
            {
                throw new ArgumentException(
                    $"A topping needs a thickness above zero; got {thickness_m} m.");
            }

            Along = along;
            Across = across;
            Thickness_m = thickness_m;
            Concrete = concrete;
        }
        /// <summary>
        /// Where along the member the load reaches.
        /// </summary>
        public Extent Along { get; }
        /// <summary>
        /// The width across the member the load covers.
        /// </summary>
        public Footprint Across { get; }
        /// <summary>
        /// The topping's thickness, above zero.
        /// </summary>
        public double Thickness_m { get; }
        /// <summary>
        /// The density the topping is cast at, the load at hand is this times the thickness.
        /// </summary>
        public ConcreteWeight Concrete { get; }

        /// <summary>
        /// OnSlab maps the extent with the same call, so the reach reported here always matches the
        /// reach it loads.
        /// </summary>
        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);

            // The value per area is unit weight times thickness, e.g. 24 kN/m³ × 0.05 m = 1.2
            // kN/m². Its sign follows the unit weight as given. It is always spread over the slab.
            return new(
                slab.OnTheConcrete(
                    BeamLoad.Linear.Uniform(from, to, Concrete.UnitWeight_kNPerM3 * Thickness_m),
                    Across),
                new Spreading.OverTheSlab());
        }
    }
}
