using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// Concrete filled into cores of the slab, along an extent and over a width across it.
    /// </summary>
    /// <remarks>
    /// The value is the density times the filled area.
    /// </remarks>
    public sealed record CoreFill : MemberLoad
    {
        /// <summary>
        /// Concrete filled into cores of the slab, along an extent and over a width across it.
        /// </summary>
        /// <remarks>
        /// The value is the density times the filled area.
        /// </remarks>
        public CoreFill(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            Footprint across,
            double filledArea_m2,
            ConcreteWeight concrete)
            : base(id, action, window)
        {
            // As with a topping, the negated comparison turns away NaN as well as zero and
            // negative areas. IsFinite turns away infinity.
            if (!(filledArea_m2 > 0.0) || !double.IsFinite(filledArea_m2))
            {
                throw new ArgumentException(
                $"A core fill needs a filled area above zero; got {filledArea_m2} m².");
            }

            Along = along;
            Across = across;
            FilledArea_m2 = filledArea_m2;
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
        /// The cross-sectional area filled with concrete, above zero.
        /// </summary>
        /// <remarks>The figure in square metres.</remarks>
        public double FilledArea_m2 { get; }
        /// <summary>
        /// The density the fill is cast at, the load at hand is this times
        /// <see cref="FilledArea_m2"/>.
        /// </summary>
        public ConcreteWeight Concrete { get; }

        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);
            // Only the place across is kept and the width is dropped. The filled area already
            // makes the value a load per metre of run, not per square metre.
            var (across, _) = Across.On(slab);

            // Example: 24 kN/m³ × 0.02 m² = 0.48 kN/m along the extent. Unlike a topping, it is
            // placed about each run rather than laid on the concrete across a footprint.
            return new(
                slab.AboutEachRun(
                    BeamLoad.Linear.Uniform(
                        from,
                        to,
                        Concrete.UnitWeight_kNPerM3 * FilledArea_m2),
                    across),
                new Spreading.OverTheSlab());
        }
    }
}
