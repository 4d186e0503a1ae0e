using System.Collections.Immutable;
using ZalroNo.Section.DomainObjects.Expressions;

namespace ZalroNo.Section.DesignCodes.StageSteps;

/// <summary>
/// The fibre stresses of one application increment: the closed forms where nothing disturbs
/// the plane, the per-fibre zig-zag where an opening or a partial banding does.
/// </summary>
public abstract record StressField
{
    /// <summary>
    /// The private constructor means only the nested Plane and PerFibre can derive, so these two
    /// are the only kinds a field can be.
    /// </summary>
    private StressField()
    {
    }

    /// <summary>An axially symmetric increment over an unopened ring: σ = <c>AtOrigin</c> + <c>Gradient</c>·y.</summary>
    public sealed record Plane(double AtOrigin_MPa, double Gradient_MPaPerMm) : StressField
    {
        /// <summary>
        /// y arrives in metres but the gradient is per millimetre, so it is scaled by 1000: origin
        /// 2, gradient 0.01, y 0.15 m gives 2 + 0.01·150 = 3.5 MPa.
        /// </summary>
        public override double StressAt_MPa(double y_m) =>
            AtOrigin_MPa + Gradient_MPaPerMm * y_m * 1000d;

        // A plane field rings the new portion only: the silent tail beyond it is 0 — a fresh
        // opening drags the completed rings anyway — and its slope there, past the
        // ring checked, is 0 as well.
        public override double LaterStressAt_MPa(int later, double y_m) => 0d;

        /// <summary>
        /// A plane rings only the layout's first portion, whatever the layout's full fibre count.
        /// </summary>
        internal override int FibresCovered(FibreLayout layout) => layout.FirstCount;

        /// <summary>
        /// Y_mm is already in millimetres, so unlike StressAt_MPa no scaling applies here.
        /// </summary>
        internal override double ValueAt(FibreLayout layout, int fibre) =>
            AtOrigin_MPa + Gradient_MPaPerMm * layout.Y_mm[fibre];

        internal override double SlopeAt(FibreLayout layout, int fibre) => Gradient_MPaPerMm;
    }

    /// <summary>A zig-zag increment: one value and slope per fibre.</summary>
    public sealed record PerFibre : StressField
    {
        private readonly FibreLayout _layout;
        private readonly double[] _values;
        private readonly double[] _slopes;

        /// <summary>
        /// The arrays are kept, not copied, and record equality compares them by reference; values
        /// and slopes must share one length.
        /// </summary>
        internal PerFibre(FibreLayout layout, double[] values, double[] slopes)
        {
            _layout = layout;
            _values = values;
            _slopes = slopes;
        }

        public override double StressAt_MPa(double y_m)
        {
            // The strip found must index both arrays, so the layout must be the one these values
            // were built on.
            int fibre = _layout.StripAt(y_m * 1000d);
            // The fibre's middle value is carried linearly to y: value 1.2, slope 0.002, middle 40
            // mm, y 0.05 m gives 1.2 + 0.002·10 = 1.22 MPa.
            return _values[fibre] + _slopes[fibre] * (y_m * 1000d - _layout.Y_mm[fibre]);
        }

        // The later curvatures: each later completed ring δ carries its own increment's value
        // and slope there — and the silent tail beyond what this increment rang keeps the value
        // its last ringed fibre finished (the same-age arm).
        public override double LaterStressAt_MPa(int later, double y_m)
        {
            int fibre = _layout.StripAt(later + 1, y_m * 1000d);
            return _values[fibre] + _slopes[fibre] * (y_m * 1000d - _layout.Y_mm[fibre]);
        }

        /// <summary>
        /// The count comes from the values alone; the layout passed in plays no part.
        /// </summary>
        internal override int FibresCovered(FibreLayout layout) => _values.Length;

        internal override double ValueAt(FibreLayout layout, int fibre) => _values[fibre];

        internal override double SlopeAt(FibreLayout layout, int fibre) => _slopes[fibre];
    }

    /// <summary>σ(y) — the last-assigned field decides; the final increment's creep terms are 0.</summary>
    public abstract double StressAt_MPa(double y_m);

    /// <summary>σ at <c>y_m</c> within later curvature <c>later</c>'s region — its own increment's
    /// field there, nothing-later-acted.</summary>
    public abstract double LaterStressAt_MPa(int later, double y_m);

    /// <summary>How many of the innermost fibres this field rings — a plane's new portion, a zig-zag's length.</summary>
    internal abstract int FibresCovered(FibreLayout layout);

    /// <summary>The field's value at one innermost fibre's middle — what the tail fibres past the field inherit.</summary>
    internal abstract double ValueAt(FibreLayout layout, int fibre);

    /// <summary>The field's slope over one innermost fibre — the last fibre's serves the silent tail.</summary>
    internal abstract double SlopeAt(FibreLayout layout, int fibre);
}

/// <summary>
/// One application increment: its date, its
/// kind, its modulus, its two expressions — <c>CreepReached − Age</c> (stage 1's <c>CREEP_COEFF</c>
/// minus its <c>STRESSED_AGE</c>) and <c>NonLinearCreepFactor</c> (stage 1) — the modulus its stress
/// follows, and its field. The increments are one plain's whole made-up (the fix smeared across it);
/// the fields are each increment's own share of its curvatures' stress.
/// </summary>
public sealed record ConcreteStressIncrement(
    int AppliedInStage, double AppliedAtAge_days, IncrementKind Kind, double Modulus_MPa,
    CalcExpr CreepReached, CalcExpr NonLinearCreepFactor, StressField Field,
    ImmutableArray<CalcExpr> LaterCreepReached)
{
    /// <summary>The differential-curvature stress wrapped in this increment's sudden stress — read where a later fibre's
    /// opening-stress expression is built. <c>null</c> for a quasi-permanent: nothing happens later.</summary>
    internal StressField? DifferentialField { get; init; }
}
