using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A load carried on a width across the member, or over its whole cross
    /// section.
    /// </summary>
    public sealed record Line : MemberLoad
    {
        /// <summary>
        /// A load carried on a width across the member, or over its whole cross
        /// section.
        /// </summary>
        public Line(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            Footprint.Strip across,
            double downward_kNPerM)
            : base(id, action, window)
        {
            // Zero and either sign pass. The sign takes part in no check, since the spreading test
            // below uses the magnitude.
            if (!double.IsFinite(downward_kNPerM))
            {
                throw new ArgumentException(
                    $"A line load needs a finite value; got {downward_kNPerM} kN/m.");
            }

            Along = along;
            Across = across;
            Downward_kNPerM = downward_kNPerM;
        }
        /// <summary>
        /// Where along the member the load reaches.
        /// </summary>
        public Extent Along { get; }
        /// <summary>
        /// The width it acts over: the whole cross section when it plays the same part
        /// as a slab's or a beam's own self-weight, else a width about the member's
        /// axis.
        /// </summary>
        public Footprint.Strip Across { get; }
        /// <summary>
        /// The load's value along its whole extent, down negative.
        /// </summary>
        /// <remarks>The figure in kilonewtons per metre.</remarks>
        public double Downward_kNPerM { get; }

        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);
            var (across, width_m) = Across.On(slab);
            // The strip's place across goes to each run, and its width is kept for any C2
            // spreading.
            var load = slab.AboutEachRun(BeamLoad.Linear.Uniform(from, to, Downward_kNPerM), across);

            // A heavy line on a slab spreads by C2 about its middle; a lighter one, or one
            // on a beam, spreads over the slab.
            var spreading = !slab.IsBeam
                && Math.Abs(Downward_kNPerM) > LineLoadSpreadOverSlab_kNPerM
                ? Spreading.ByC2(
                    width_m,
                    (from + to) / 2.0,
                    Across.ReachesAFreeEdgeOf(slab))
                : new Spreading.OverTheSlab();

            // The C2 centre is the middle of the reach, so from 2 m to 6 m gives 4 m. The
            // magnitude is compared strictly, so −6 kN/m spreads by C2 and exactly −5 kN/m spreads
            // over the slab.
            return new(load, spreading);
        }
    }
}
