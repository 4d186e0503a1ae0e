using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A load that changes straight from one value to another across its extent, given the
    /// two values and the extent, and reading between them is straight interpolation.
    /// </summary>
    /// <remarks>
    /// Either end may be zero, so a load starting at nothing is the special case of one
    /// end being zero, and a uniform load is the special case of the two being equal.
    /// </remarks>
    public sealed record Trapezoidal : MemberLoad
    {
        /// <summary>
        /// A load that changes straight from one value to another across its extent, given the
        /// two values and the extent, and reading between them is straight interpolation.
        /// </summary>
        /// <remarks>
        /// Either end may be zero, so a load starting at nothing is the special case of one
        /// end being zero, and a uniform load is the special case of the two being equal.
        /// </remarks>
        public Trapezoidal(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            Footprint across,
            double startDownward_kNPerM2,
            double endDownward_kNPerM2)
            : base(id, action, window)
        {
            // Both ends are checked. Zero at either end, equal ends and ends of opposite sign are
            // all allowed.
            if (!double.IsFinite(startDownward_kNPerM2) || !double.IsFinite(endDownward_kNPerM2))
            {
                throw new ArgumentException(
                    $"A trapezoidal load needs a finite value at each end; "
                    + $"got {startDownward_kNPerM2} kN/m² and {endDownward_kNPerM2} kN/m².");
            }

            Along = along;
            Across = across;
            StartDownward_kNPerM2 = startDownward_kNPerM2;
            EndDownward_kNPerM2 = endDownward_kNPerM2;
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
        /// The load's value at the start of the run.
        /// </summary>
        /// <remarks>The figure in kilonewtons per square metre.</remarks>
        public double StartDownward_kNPerM2 { get; }
        /// <summary>
        /// The load's value at the end of the run.
        /// </summary>
        /// <remarks>The figure in kilonewtons per square metre.</remarks>
        public double EndDownward_kNPerM2 { get; }

        /// <summary>
        /// The reach is the same mapped extent that OnSlab loads.
        /// </summary>
        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);

            // The start value sits at from and the end value at to. Example: 2 kN/m² at 1 m and 4
            // kN/m² at 5 m read 3 kN/m² at 3 m. It is always spread over the slab.
            return new(
                slab.OnTheConcrete(
                    new BeamLoad.Linear(from, to, StartDownward_kNPerM2, EndDownward_kNPerM2),
                    Across),
                new Spreading.OverTheSlab());
        }
    }
}
