using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.LoadCases;
using ZalroNo.Section.Member.Statics;

namespace ZalroNo.Section.Member;

public abstract partial record MemberLoad
{
    /// <summary>
    /// A line load along one or both of the outline's two ledges, each ledge with its
    /// own value, placed eccentrically on that ledge.
    /// </summary>
    public sealed record LedgeLine : MemberLoad
    {
        /// <summary>
        /// Whether both ledges carry a load.
        /// </summary>
        public bool OnBothLedges =>
            LeftDownward_kNPerM != 0.0 && RightDownward_kNPerM != 0.0;

        /// <summary>
        /// Whether this load places slabs on both ledges in the given stage: it loads both
        /// ledges, is not variable, and starts in that stage.
        /// </summary>
        public bool PlacesSlabsOnBothLedgesIn(Stage stage) =>
            OnBothLedges && !Action.IsVariable() && Window.Start == stage;

        /// <summary>
        /// A line load along one or both of the outline's two ledges, each ledge with its
        /// own value, placed eccentrically on that ledge.
        /// </summary>
        public LedgeLine(
            Guid id,
            LoadAction action,
            StageWindow window,
            Extent along,
            double leftDownward_kNPerM,
            double rightDownward_kNPerM,
            LedgeSlabSpans slabSpans)
            : base(id, action, window)
        {
            // A zero value is allowed and means that ledge is unloaded: it adds no piece in
            // OnSlab.
            if (!double.IsFinite(leftDownward_kNPerM) || !double.IsFinite(rightDownward_kNPerM))
            {
                throw new ArgumentException(
                    "Enter a finite line load for each loaded ledge.");
            }

            // A set span must lie strictly between zero and infinity. NaN fails both comparisons,
            // so it is refused along with zero, negatives and infinity. Null leaves the span
            // unset.
            if (slabSpans.Left_m is not (null or (> 0.0 and < double.PositiveInfinity))
                || slabSpans.Right_m is not (null or (> 0.0 and < double.PositiveInfinity)))
            {
                throw new ArgumentException(
                    "Enter a slab span longer than zero for each ledge.");
            }

            Along = along;
            LeftDownward_kNPerM = leftDownward_kNPerM;
            RightDownward_kNPerM = rightDownward_kNPerM;
            SlabSpans = slabSpans;
        }

        /// <summary>
        /// Where along the member the load reaches.
        /// </summary>
        public Extent Along { get; }

        /// <summary>
        /// The load's value along its whole extent on the left ledge, down negative.
        /// </summary>
        /// <remarks>The figure in kilonewtons per metre.</remarks>
        public double LeftDownward_kNPerM { get; }

        /// <summary>
        /// The load's value along its whole extent on the right ledge, down negative.
        /// </summary>
        /// <remarks>The figure in kilonewtons per metre.</remarks>
        public double RightDownward_kNPerM { get; }

        /// <summary>
        /// The spans of the slabs bearing on the left and right ledge; either may be left
        /// unset, and a set one is above zero.
        /// </summary>
        public LedgeSlabSpans SlabSpans { get; }

        internal override (double From_m, double To_m) AlongSlabOf(double length_m) =>
            Along.On(length_m);

        /// <summary>
        /// Each loaded ledge's line, left first, placed eccentrically on that ledge's bearing
        /// and spread over the slab.
        /// </summary>
        internal override SlabLoad OnSlab(double length_m, SlabAcross slab)
        {
            var (from, to) = Along.On(length_m);

            // The collection expression enumerates the local iterator at once. A missing ledge
            // bearing therefore throws inside OnSlab, not later.
            return new([.. Pieces()], new Spreading.OverTheSlab());

            IEnumerable<EccentricLoad> Pieces()
            {
                // Each zero ledge adds nothing, so the list holds the left piece first, then the
                // right: none, one or two pieces.
                if (LeftDownward_kNPerM != 0.0)
                {
                    // −1 marks the left ledge and +1 the right. This throws when the run has no
                    // ledge bearings at all, as well as when it has no left one.
                    yield return EccentricLoad.OnLedge(
                        BeamLoad.Linear.Uniform(from, to, LeftDownward_kNPerM),
                        slab.LedgeBearings?.Left
                        ?? throw new InvalidOperationException(
                            "A left-ledge reaction reached a run whose outline has no left ledge."),
                        -1);
                }

                if (RightDownward_kNPerM != 0.0)
                {
                    yield return EccentricLoad.OnLedge(
                        BeamLoad.Linear.Uniform(from, to, RightDownward_kNPerM),
                        slab.LedgeBearings?.Right
                        ?? throw new InvalidOperationException(
                            "A right-ledge reaction reached a run whose outline has no right ledge."),
                        +1);
                }
            }
        }

        /// <summary>
        /// This load split into one slab load per ledge, or none unless both ledges are
        /// loaded.
        /// </summary>
        internal (SlabLoad AtTheLeft, SlabLoad AtTheRight)? OnEachLedge(
            double length_m, SlabAcross slab)
        {
            // Only with both ledges nonzero does OnSlab yield exactly two pieces, left at index 0
            // and right at index 1. The indexing below relies on that.
            if (!OnBothLedges)
            {
                return null;
            }

            var both = OnSlab(length_m, slab);

            // Each half keeps everything else of the whole, spreading included, and carries only
            // its own ledge's piece.
            return (both with { Pieces = [both.Pieces[0]] }, both with { Pieces = [both.Pieces[1]] });
        }
    }
}
