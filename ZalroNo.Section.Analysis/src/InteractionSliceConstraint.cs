using UnitsNet;

namespace ZalroNo.Section.Analysis;

public abstract record InteractionSliceConstraint
{
    /// <summary>
    /// The private constructor means only records nested in this type can derive from it, so the
    /// set of slice kinds is closed to those declared here.
    /// </summary>
    private InteractionSliceConstraint()
    {
    }

    internal abstract SlicedInteractionCurve Solve(ConcreteSection section, CancellationToken ct);

    /// <summary>
    /// Signed mismatch between a trial result and the held quantity, in SI base units. A converged
    /// point has a residual of zero.
    /// </summary>
    internal abstract double Residual(UltimateBendingResults forces);

    internal abstract IReadOnlyList<EnvelopeControlPoint> NamedStates { get; }

    /// <summary>
    /// The scalar that orders solved points along an arc.
    /// </summary>
    internal abstract double ArcOrdinal(SolvedEnvelopePoint point);

    /// <summary>
    /// Holds the action axial force <c>N</c> fixed at each of a caller-supplied set of values and
    /// solves the biaxial bending the section can still resist there. Plotting that biaxial bending
    /// against <c>N</c> builds, slice by slice, the capacity <i>surface</i> rather than one
    /// biaxial interaction curve.
    /// </summary>
    /// <remarks>
    /// The solve holds <c>P = -N</c> in the drive's own sign convention, so the value asked for
    /// and the <c>N</c> reported back against it agree by construction.
    /// </remarks>
    public sealed record ConstantAxial
        (UnitsNet.Force N) : InteractionSliceConstraint
    {
        internal override SlicedInteractionCurve Solve(ConcreteSection section, CancellationToken ct)
            => section.SolveConstantAxialSlice(this, ct);

        /// <summary>
        /// The residual is zero when the action axial force equals N. For N = 100 kN and forces.N =
        /// -100 kN, -(-100000) - 100000 = 0.
        /// </summary>
        internal override double Residual(UltimateBendingResults forces)
            // The action axial force, which is the negation of what `ElasticForceResultant` returns.
            => -forces.N.Newtons - N.Newtons;

        internal override IReadOnlyList<EnvelopeControlPoint> NamedStates { get; } =
        [
            EnvelopeControlPoint.Balanced.Instance,
            EnvelopeControlPoint.TendonDecompression.Instance,
        ];

        /// <summary>
        /// Points in an axial slice are ordered by their angle in radians.
        /// </summary>
        internal override double ArcOrdinal(SolvedEnvelopePoint point) => point.Theta.Radians;
    }

    /// <summary>
    /// Holds one moment component fixed and solves the section capacity that remains there.
    /// Sweeping the held moment builds, slice by slice, the same capacity <i>surface</i>
    /// <see cref="ConstantAxial"/> builds, except that the drive is a fixed moment rather than a
    /// fixed axial force.
    /// </summary>
    public abstract record HeldMoment : InteractionSliceConstraint
    {
        /// <summary>
        /// Private protected keeps derivation to nested types in this assembly, so the held
        /// component is only ever M_x or M_y.
        /// </summary>
        private protected HeldMoment()
        {
        }

        internal abstract UnitsNet.Torque Target { get; }

        internal abstract UnitsNet.Torque ComponentOf(UltimateBendingResults forces);

        internal sealed override SlicedInteractionCurve Solve(ConcreteSection section, CancellationToken ct)
            => section.SolveHeldMomentSlice(this, ct);

        /// <summary>
        /// In newton-metres. For a target of 50 kN·m and a component of 48 kN·m, the residual is
        /// -2000.
        /// </summary>
        internal sealed override double Residual(UltimateBendingResults forces)
            => ComponentOf(forces).NewtonMeters - Target.NewtonMeters;

        internal sealed override IReadOnlyList<EnvelopeControlPoint> NamedStates { get; } =
        [
            EnvelopeControlPoint.Balanced.Instance,
            EnvelopeControlPoint.PureBending.Instance,
            EnvelopeControlPoint.TendonDecompression.Instance,
        ];

        /// <summary>
        /// The action axial force of the point, since the drive pins the moment and leaves the
        /// axial force free to order the points along the curve.
        /// </summary>
        internal sealed override double ArcOrdinal(SolvedEnvelopePoint point) => -point.Forces.N.Newtons;
    }

    /// <summary>
    /// Holds the section moment <see cref="UltimateBendingResults.M_x"/> fixed and solves the
    /// capacity the section can still resist there, with <see cref="ConstantMomentY"/> the
    /// counterpart for the other axis.
    /// </summary>
    public sealed record ConstantMomentX(UnitsNet.Torque M_x) : HeldMoment
    {
        internal override UnitsNet.Torque Target => M_x;

        internal override UnitsNet.Torque ComponentOf(UltimateBendingResults forces) => forces.M_x;
    }

    /// <summary>
    /// Holds the section moment <see cref="UltimateBendingResults.M_y"/> fixed and solves the
    /// capacity the section can still resist there, with <see cref="ConstantMomentX"/> the
    /// counterpart for the other axis.
    /// </summary>
    public sealed record ConstantMomentY(UnitsNet.Torque M_y) : HeldMoment
    {
        internal override UnitsNet.Torque Target => M_y;

        internal override UnitsNet.Torque ComponentOf(UltimateBendingResults forces) => forces.M_y;
    }
}
