using ZalroNo.Section.Analysis.Solvers;
using ZalroNo.Section.DomainObjects;
using ZalroNo.Section.DomainObjects.StressStrainProfiles;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

public partial class ConcreteSection
{
    private abstract partial record class SwitchSolve
    {
        /// <summary>
        /// The balanced working state that was reached. It carries the neutral-axis location,
        /// the strain profiles, the ultimate forces and the cracking and limit states.
        /// </summary>
        public sealed record Balanced(UltimateBendingResults State) : SwitchSolve;

        /// <summary>
        /// No neutral axis exists in the searched interval. The analysis reports this as a
        /// failure instead of returning a spurious neutral-axis plane.
        /// </summary>
        public sealed record NoRoot(NeutralAxisDiagnostics Diagnostics) : SwitchSolve;

        /// <summary>
        /// The search for a balanced state ended on an unacceptably large axial-force residual.
        /// It is kept apart from <see cref="NoRoot"/>, where no root exists at all.
        /// </summary>
        public sealed record Failed(NeutralAxisDiagnostics Diagnostics) : SwitchSolve;
    }

    /// <summary>
    /// The results of the parabola law and the block law at the depth where the concrete law
    /// switches from one to the other.
    /// </summary>
    private sealed record PivotSwitchBand(double SwitchDepth, UltimateBendingResults Parabola, UltimateBendingResults Block)
    {
        /// <summary>
        /// True when the parabola law gives a larger axial force than the block law.
        /// </summary>
        public bool Overlaps => Parabola.N.Newtons > Block.N.Newtons;

        /// <summary>
        /// The larger of the two laws' axial forces, in newtons.
        /// </summary>
        public double Top_N => Math.Max(Parabola.N.Newtons, Block.N.Newtons);

        /// <summary>
        /// The other end of the interval from <see cref="Top_N"/>.
        /// </summary>
        public double Bottom_N => Math.Min(Parabola.N.Newtons, Block.N.Newtons);
    }
    
    /// <summary>
    /// At adds offset_rad to From as given and applies neither Span nor Sense, so the caller
    /// supplies the sign of the offset.
    /// </summary>
    private readonly record struct ClosingArc(Angle From, double Span, double Sense)
    {
        /// <summary>
        /// The direction <paramref name="offset_rad"/> further round from <see cref="From"/>,
        /// wrapped into its equivalent direction.
        /// </summary>
        public Angle At(double offset_rad) => WrappedDirection(From.Radians + offset_rad);
    }
    
    private sealed record WorkingIntegrandEntry(ParabolicRectangularProfile Parabola,
        WorkingStateIntegrand Integrand);
    
    /// <summary>
    /// One sampled point of the load capacity envelope, as a moment pair in the
    /// <c>(x = Mx, y = My)</c> plane together with its sampling angle.
    /// </summary>
    private readonly record struct BoundaryPoint(double Theta, double Mx, double My);
    
    /// <summary>
    /// A ray from the envelope centre through a point in the moment plane.
    /// </summary>
    private readonly partial record struct EnvelopeRay(double Cx, double Cy, double Px, double Py)
    {
        /// <summary>
        /// Signed cross product of <c>(centre → point)</c> with the ray: zero on the ray
        /// itself, positive or negative on either side of it.
        /// </summary>
        public double Side(BoundaryPoint q) => (Px - Cx) * (q.My - Cy) - (Py - Cy) * (q.Mx - Cx);

        /// <summary>
        /// The ray's own running parameter at the point where it crosses the line through
        /// <i>a</i> and <i>b</i> — <c>1.0</c> means straight through the point.
        /// Parallel segments yield positive infinity.
        /// </summary>
        public double CrossingOf(BoundaryPoint a, BoundaryPoint b)
        {
            // Segment direction from a to b.
            double dx = b.Mx - a.Mx;
            double dy = b.My - a.My;
            // Cross product of the ray direction with the segment direction. It is zero when the
            // two are parallel, when a equals b, or when the point equals the centre. Example:
            // centre (0,0), point (2,0), a (1,-1), b (1,1) give dx 0, dy 2 and denominator 4. The
            // numerator is 2, so t is 0.5 and the crossing is (1,0), halfway to the point.
            double denominator = (Px - Cx) * dy - (Py - Cy) * dx;
            // Only an exact zero is treated as parallel, so nearly parallel segments return very
            // large finite values. Positive infinity passes the > 0 test in Straddles, so a
            // segment lying along the ray's line (both sides zero) counts as straddling.
            return denominator != 0.0
                ? ((a.Mx - Cx) * dy - (a.My - Cy) * dx) / denominator
                : double.PositiveInfinity;
        }

        /// <summary>
        /// True when the two sample points do not lie strictly on the same side of the ray
        /// <i>and</i> their connecting segment meets the ray ahead of the centre.
        /// </summary>
        public bool Straddles(BoundaryPoint a, BoundaryPoint b) =>
            Side(a) * Side(b) <= 0.0 && CrossingOf(a, b) > 0.0;
    }
}
