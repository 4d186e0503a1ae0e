using UnitsNet;

namespace ZalroNo.Section.Member.Statics;

/// <summary>
/// A vertical load on a member, downward positive (1.1.4).
/// </summary>
/// <remarks>
/// <para>
/// Positions are along the member, measured from its left end; the sense is always downward.
/// </para>
/// </remarks>
public abstract record BeamLoad
{
    /// <summary>
    /// Private, so Point and Linear are the only kinds of load, and every member here is defined
    /// for both.
    /// </summary>
    private BeamLoad() { }

    /// <summary>
    /// Its whole resultant, downward, in kN.
    /// </summary>
    public abstract double Resultant_kN { get; }

    /// <summary>
    /// The moment it puts on the member, in kN·m, positive where it adds to a downward moment — clockwise about the left
    /// end.
    /// </summary>
    public abstract double MomentAboutLeftEnd_kNm { get; }

    /// <summary>
    /// The load everywhere multiplied by the given factor — what applying a load factor to it means where the factor is
    /// declared on the load itself.
    /// </summary>
    public abstract BeamLoad Scaled(double factor);

    /// <summary>
    /// Whatever part of the load lies left of a running point along the member — the whole load where the point is right
    /// of it — downward positive, and whether a point load acting at the point itself counts left of it.
    /// </summary>
    internal abstract double ForceLeftOf_kN(double x_m, bool includeAtCut);

    /// <summary>
    /// The moment about a running point along the member of whatever part of the load lies left of it, downward load
    /// positive.
    /// </summary>
    internal abstract double MomentLeftOfAbout_kNm(double x_m);

    /// <summary>
    /// Whatever of the load lies inside a span — a load straddling the span's end is cut at it — unbuilt where
    /// nothing of the load reaches into the span.
    /// </summary>
    internal abstract BeamLoad? Within(double from_m, double to_m);

    /// <summary>
    /// A discrete load at a certain point — a single support's reaction, the ones the stress pairs carried out of the
    /// earlier stages land as (2.3.3).
    /// </summary>
    public sealed record Point : BeamLoad
    {
        /// <param name="x_m">Where it acts.</param>
        /// <param name="downward_kN">Its value, downward positive.</param>
        public Point(double x_m, double downward_kN)
        {
            if (!double.IsFinite(x_m) || !double.IsFinite(downward_kN))
                throw new ArgumentException(
                    $"A point load needs a finite position and value; got {downward_kN} kN at {x_m} m.");
            X_m = x_m;
            Downward_kN = downward_kN;
        }

        public double X_m { get; }

        /// <summary>
        /// Its value, downward positive.
        /// </summary>
        public double Downward_kN { get; }

        public override double Resultant_kN => Downward_kN;

        public override double MomentAboutLeftEnd_kNm => Downward_kN * X_m;

        public override BeamLoad Scaled(double factor) => new Point(X_m, factor * Downward_kN);

        /// <summary>
        /// A point exactly at the cut counts only with includeAtCut, giving the force just right of
        /// it; without the flag, the force just left. Example: 10 kN at 3 m, cut at 3 m gives 10 kN
        /// with the flag, 0 without.
        /// </summary>
        internal override double ForceLeftOf_kN(double x_m, bool includeAtCut) =>
            X_m < x_m || (includeAtCut && X_m <= x_m) ? Downward_kN : 0d;

        /// <summary>
        /// A point at the cut has no lever arm, so leaving it out keeps the moment continuous
        /// there.
        /// </summary>
        internal override double MomentLeftOfAbout_kNm(double x_m) => X_m < x_m ? Downward_kN * (x_m - X_m) : 0d;

        /// <summary>
        /// Half-open: a point on the boundary of two adjacent spans falls in the right-hand one
        /// only, so it is never counted twice.
        /// </summary>
        internal override BeamLoad? Within(double from_m, double to_m) => from_m <= X_m && X_m < to_m ? this : null;
    }

    /// <summary>
    /// A trapezoidal distributed load, stated by its downward values at its own ends — a uniform one where the two are
    /// equal (1.1.4).
    /// </summary>
    public sealed record Linear : BeamLoad
    {
        public Linear(double start_m, double end_m, double startDownward_kNPerM, double endDownward_kNPerM)
        {
            // The negated comparison also rejects a zero-length load, which keeps the division in
            // DownwardAt_kNPerM away from zero.
            if (!double.IsFinite(start_m) || !double.IsFinite(end_m) || !(end_m > start_m))
                throw new ArgumentException(
                    $"A distributed load needs its end beyond its start; got {start_m} m and {end_m} m.");
            // Only finiteness is required: either end may be upward (negative), and the two may
            // differ in sign.
            if (!double.IsFinite(startDownward_kNPerM) || !double.IsFinite(endDownward_kNPerM))
                throw new ArgumentException(
                    $"A distributed load needs finite values; got {startDownward_kNPerM} kN/m and {endDownward_kNPerM} kN/m.");
            Start_m = start_m;
            End_m = end_m;
            StartDownward_kNPerM = startDownward_kNPerM;
            EndDownward_kNPerM = endDownward_kNPerM;
        }

        /// <summary>
        /// The uniform load over a span, its own downward value everywhere.
        /// </summary>
        public static Linear Uniform(double start_m, double end_m, double downward_kNPerM) =>
            new Linear(start_m, end_m, downward_kNPerM, downward_kNPerM);

        public double Start_m { get; }
        public double End_m { get; }

        /// <summary>
        /// Its downward value at its start, kN/m.
        /// </summary>
        public double StartDownward_kNPerM { get; }

        /// <summary>
        /// Its downward value at its end, kN/m.
        /// </summary>
        public double EndDownward_kNPerM { get; }

        /// <summary>
        /// The cut flag makes no difference to a distributed load. Example: 0 to 4 m at 2 to 6 kN/m
        /// gives 8 + 8 = 16 kN.
        /// </summary>
        public override double Resultant_kN => ForceLeftOf_kN(End_m, includeAtCut: true);

        /// <summary>
        /// Resultant times End minus the moment about End equals each part times its own position.
        /// Same example: 64 − 26.67 = 37.33 kN·m, which is 8·2 + 8·2.67.
        /// </summary>
        public override double MomentAboutLeftEnd_kNm => Resultant_kN * End_m - MomentLeftOfAbout_kNm(End_m);

        public override BeamLoad Scaled(double factor) =>
            new Linear(Start_m, End_m, factor * StartDownward_kNPerM, factor * EndDownward_kNPerM);

        /// <summary>
        /// Its downward value at a point along the span, kN/m.
        /// </summary>
        public double DownwardAt_kNPerM(double x_m) =>
            StartDownward_kNPerM
            + (EndDownward_kNPerM - StartDownward_kNPerM) * (x_m - Start_m) / (End_m - Start_m);

        /// <remarks>
        /// Past its end what lies left of a point is everything it carries; at or before its start nothing of it counts.
        /// </remarks>
        internal override double ForceLeftOf_kN(double x_m, bool includeAtCut)
        {
            // A NaN point also returns zero, since NaN is never greater; includeAtCut is ignored
            // because no finite force sits at a single point.
            if (!(x_m > Start_m))
                return 0d;
            var (rectangle, _, triangle, _) = PartsUpTo(Math.Min(x_m, End_m));
            return rectangle + triangle;
        }

        internal override double MomentLeftOfAbout_kNm(double x_m)
        {
            if (!(x_m > Start_m))
                return 0d;
            var (rectangle, rectangleAt, triangle, triangleAt) = PartsUpTo(Math.Min(x_m, End_m));
            // The lever arms run to the unclamped point, so past the end the whole load's moment
            // keeps growing with distance.
            return rectangle * (x_m - rectangleAt) + triangle * (x_m - triangleAt);
        }

        internal override BeamLoad? Within(double from_m, double to_m)
        {
            var start = Math.Max(from_m, Start_m);
            var end = Math.Min(to_m, End_m);
            // The cut ends take their values from this line, so the piece keeps the same slope;
            // spans that only touch or miss give null.
            return end > start
                ? new Linear(start, end, DownwardAt_kNPerM(start), DownwardAt_kNPerM(end))
                : null;
        }

        /// <summary>
        /// Its rectangle and triangle parts over a stretch from its start to <paramref name="end_m"/>.
        /// </summary>
        private (double Rectangle_kN, double RectangleAt_m, double Triangle_kN, double TriangleAt_m)
            PartsUpTo(double end_m)
        {
            var length = end_m - Start_m;
            var rise = DownwardAt_kNPerM(end_m) - StartDownward_kNPerM;
            // The triangle's centroid sits two thirds along because its height grows from zero at
            // the start; a negative rise gives a negative triangle that still sums correctly.
            return (StartDownward_kNPerM * length, Start_m + length / 2d,
                    rise * length / 2d, Start_m + 2d * length / 3d);
        }
    }
}
