using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A load of one value, the same at every point it covers.
    /// </summary>
    public sealed record Uniform : MemberLoad
    {
        /// <summary>
        /// A load of one value, the same at every point it covers.
        /// </summary>
        public Uniform(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            Footprint across,
            double downward_kNPerM2)
            : base(id, action, window)
        {
            // Only non-finite values are refused. Zero passes, and either sign is allowed, with
            // down negative.
            if (!double.IsFinite(downward_kNPerM2))
            {
                throw new ArgumentException(
                $"A uniform load needs a finite value; got {downward_kNPerM2} kN/m².");
            }

            Along = along;
            Across = across;
            Downward_kNPerM2 = downward_kNPerM2;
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
        /// The load's value along its whole extent, down negative.
        /// </summary>
        /// <remarks>The figure in kilonewtons per square metre.</remarks>
        public double Downward_kNPerM2 { get; }

        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);

            // The kN/m² value is laid on the concrete across the whole footprint. It is spread
            // over the slab whatever its size, unlike a line load.
            return new(
                slab.OnTheConcrete(
                    BeamLoad.Linear.Uniform(from, to, Downward_kNPerM2),
                    Across),
                new Spreading.OverTheSlab());
        }
    }
}
