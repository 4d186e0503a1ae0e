using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A single load at one point along the member, its value down as negative.
    /// </summary>
    /// <remarks>
    /// Across it spreads by C2 about its point.
    /// </remarks>
    public sealed record Point : MemberLoad
    {
        /// <summary>
        /// A single load at one point along the member, its value down as negative.
        /// </summary>
        /// <remarks>
        /// Across it spreads by C2 about its point.
        /// </remarks>
        public Point(
            Guid id,
            LoadAction action,
            StageWindow window,
            double x_m,
            Footprint.Strip across,
            double downward_kN)
            : base(id, action, window)
        {
            // The position is only checked to be finite, and a zero load passes.
            if (!double.IsFinite(x_m) || !double.IsFinite(downward_kN))
            {
                throw new ArgumentException(
                    $"A point load needs a finite position and value; "
                    + $"got {downward_kN} kN at {x_m} m.");
            }

            X_m = x_m;
            Across = across;
            Downward_kN = downward_kN;
        }

        /// <summary>
        /// The load's distance along the member, from its left end.
        /// </summary>
        /// <remarks>The figure in metres.</remarks>
        public double X_m { get; }

        /// <summary>
        /// The width it acts over: the whole cross section when it plays the same part
        /// as a slab's or a beam's own self-weight, else a width about the member's
        /// axis.
        /// </summary>
        public Footprint.Strip Across { get; }

        /// <summary>
        /// The load's value at its point, down negative.
        /// </summary>
        /// <remarks>The figure in kilonewtons.</remarks>
        public double Downward_kN { get; }

        /// <summary>
        /// Whether the load acts on the top face.
        /// </summary>
        public bool OnTheTopFace { get; init; }

        /// <summary>
        /// A point reaches no length: both ends are its position, whatever the run length.
        /// </summary>
        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            (X_m, X_m);

        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            // As with a line load, the first value is the place across and the second the width
            // the C2 spreading takes.
            var (a, b) = Across.On(slab);

            // A point load is always spread by C2 about X_m, whatever its size. A line load needs
            // more than 5 kN/m for that.
            return new(
                slab.AboutEachRun(new BeamLoad.Point(X_m, Downward_kN), a),
                Spreading.ByC2(b, X_m, Across.ReachesAFreeEdgeOf(slab)));
        }
    }
}
