using ZalroNo.Section.DomainObjects.Bending;
using ZalroNo.Section.DomainObjects.Extensions;
using ZalroNo.Section.DomainObjects.Geometry;
using ZalroNo.Section.NumericExtensions;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
/// The uncracked neutral axis of a section: its orientation, its depth, the section depth measured
/// normal to it and the face of the section that is in tension.
/// </summary>
/// <param name="Theta">The angle of the uncracked neutral axis.</param>
/// <param name="Depth">The depth of the uncracked neutral axis.</param>
/// <param name="SectionDepth">The dimension of the section normal to the neutral axis.</param>
/// <param name="TensionFace">Identifies which extreme fibre of the section is the tension face.</param>
public readonly record struct UncrackedNeutralAxis(Angle Theta, Length Depth, Length SectionDepth, TensionFace TensionFace)
{
    /// <summary>
    /// The distance from the tension face to the area-weighted centroid of the given
    /// <paramref name="tensionBars"/>, measured along the local Y axis at <see cref="Theta"/>.
    /// Returns <c>null</c> when the bars have no area.
    /// </summary>
    /// <param name="tensionBars">
    /// The tension bars whose area-weighted centroid is computed in the plane rotated by <see cref="Theta"/>.
    /// </param>
    public Length? EffectiveDepthOf(IReadOnlyList<CPGeom> tensionBars)
    {
        // Bars with no area, or an empty list, sum to zero and return null here; this also keeps
        // the division below off a zero denominator.
        double totalArea = tensionBars.Sum(bar => bar.Area.SquareMeters);

        if (totalArea <= 0) {

            return null;
        }

        // Lambdas in a struct cannot read instance members through this, so Theta is copied to a
        // local for the projection below.
        var theta = Theta;
        double areaDistance = tensionBars.Sum(bar => bar.Centroid.ToLocal(theta).Y.Meters * bar.Area.SquareMeters);
        var teu = TensionFace.At(SectionDepth);

        // The absolute value makes the result non-negative whichever face is in tension. For
        // example, a face at 0.25 m and a bar centroid at −0.20 m give 0.45 m.
        return Length.FromMeters(Math.Abs(teu.Meters - areaDistance / totalArea));
    }
}

/// <summary>
/// Biaxial bending mechanics in a plane rotated by <c>θ</c> from the global <c>(X, Y)</c> axes:
/// projection of moments onto rotated axes, the unit-moment tension field and the effective bending
/// stiffness about a rotated axis.
/// </summary>
internal static class UnsymmetricBending
{
    /// <summary>
    /// Threshold below which the principal-axis coupling is treated as zero.
    /// </summary>
    public const double PrincipalAxisCouplingTolerance = 1e-6;

    /// <summary>
    /// Unit-less coupling factor <c>|EI_xy| / √(EI_xx · EI_yy)</c>; zero when the product of the
    /// bending stiffnesses is not positive.
    /// </summary>
    public static double Coupling(double EI_xx, double EI_yy, double EI_xy)
    {
        // A negative product gives NaN from Math.Sqrt, and NaN > 0 is false, so that case also
        // returns zero.
        var bendingProduct = Math.Sqrt(EI_xx * EI_yy);

        return bendingProduct > 0 ? Math.Abs(EI_xy) / bendingProduct : 0;
    }

    /// <summary>
    /// Splits a moment <paramref name="magnitude"/> about the axis at <paramref name="theta"/> into its
    /// global components <c>(M·cos θ, −M·sin θ)</c>.
    /// </summary>
    public static (Torque X, Torque Y) MomentAbout(this Angle theta, Torque magnitude)
    {
        // SignedMomentAbout of this pair gives back M, since cos² + sin² = 1. SignedMomentAcross
        // of it gives zero, so the two helpers must keep these matching sign conventions.
        return (magnitude * Math.Cos(theta.Radians), -magnitude * Math.Sin(theta.Radians));
    }

    /// <summary>
    /// The signed moment about the axis at <paramref name="theta"/> for a global moment pair:
    /// <c>M_x·cos θ − M_y·sin θ</c>.
    /// </summary>
    public static Torque SignedMomentAbout(this Angle theta, Torque M_x, Torque M_y)
    {
        return M_x * Math.Cos(theta.Radians) - M_y * Math.Sin(theta.Radians);
    }

    /// <summary>
    /// Splits a moment <paramref name="magnitude"/> across the axis at <paramref name="theta"/> into its
    /// global components <c>(M·sin θ, M·cos θ)</c>.
    /// </summary>
    public static (Torque X, Torque Y) MomentAcross(this Angle theta, Torque magnitude)
    {
        return (magnitude * Math.Sin(theta.Radians), magnitude * Math.Cos(theta.Radians));
    }

    /// <summary>
    /// The signed moment across the axis at <paramref name="theta"/> for a global moment pair:
    /// <c>M_x·sin θ + M_y·cos θ</c>.
    /// </summary>
    public static Torque SignedMomentAcross(this Angle theta, Torque M_x, Torque M_y)
    {
        return M_x * Math.Sin(theta.Radians) + M_y * Math.Cos(theta.Radians);
    }

    /// <summary>
    /// The tension field of a unit moment about the axis at <paramref name="theta"/>: the unit gradient
    /// direction <c>(Ux, Uy)</c> and its magnitude. Returns <c>null</c> when the stiffness tensor is
    /// singular or the gradient vanishes.
    /// </summary>
    /// <param name="EI_xx">The bending stiffness about the X axis.</param>
    /// <param name="EI_yy">The bending stiffness about the Y axis.</param>
    /// <param name="EI_xy">The product (coupling) term of the bending stiffness.</param>
    /// <param name="theta">The orientation of the axis the unit moment acts about.</param>
    /// <param name="sense">The direction of bending; it sets the sign of the unit moment.</param>
    public static TensionField? TensionFieldOfUnitMoment(double EI_xx, double EI_yy, double EI_xy, Angle theta, BendingSense sense)
    {
        var EI_polar = EI_xx * EI_yy - EI_xy * EI_xy;

        // This is an absolute tolerance in stiffness units squared. A negative determinant still
        // passes here, unlike in EffectiveEI.
        if (Math.Abs(EI_polar) < 1e-12) {

            return null;
        }

        // Unit moment about the axis at theta, signed by the bending sense.
        var magnitude = (sense == BendingSense.Hogging ? -1d : 1d).NewtonMeters();
        var (M_l_x, M_l_y) = MomentAbout(theta, magnitude);

        // The pair is the inverse of [[EI_xx, EI_xy], [EI_xy, EI_yy]] applied to the moment, with
        // rows swapped and sign flipped. For example, EI_xx = EI_yy = 1, EI_xy = 0, θ = 0 and a
        // convex sense give (0, −1) with gradient 1.
        var kx = (EI_xy * M_l_x.NewtonMeters - EI_xx * M_l_y.NewtonMeters) / EI_polar;
        var ky = (EI_xy * M_l_y.NewtonMeters - EI_yy * M_l_x.NewtonMeters) / EI_polar;
        var gradient = Math.Sqrt(kx * kx + ky * ky);

        return gradient != 0
            ? new(kx / gradient, ky / gradient, gradient)
            : null;
    }

    /// <summary>
    /// The effective bending stiffness about the axis at <paramref name="theta"/>, condensing out the
    /// coupling to the orthogonal axis. Returns <c>null</c> when the stiffness tensor is not positive
    /// definite or the orthogonal stiffness is not positive.
    /// </summary>
    public static double? EffectiveEI(double EI_xx, double EI_yy, double EI_xy, Angle theta)
    {
        var EI_polar = EI_xx * EI_yy - EI_xy * EI_xy;

        // A determinant of zero or below means the tensor is not positive definite, so no
        // condensed stiffness is returned.
        if (EI_polar <= 0) {

            return null;
        }

        var biasSin = Math.Sin(theta.Radians);
        var biasCos = Math.Cos(theta.Radians);

        // The three terms are the rotated stiffnesses about the axis, about its normal, and the
        // coupling between them. For example, at θ = 0 with EI_xx = 4, EI_yy = 2 and EI_xy = 1 the
        // result is 4 − 1²/2 = 3.5.
        var scalar = EI_yy * biasSin * biasSin + EI_xx * biasCos * biasCos - 2.0 * EI_xy * biasSin * biasCos;
        var gradientTerm = EI_yy * biasCos * biasCos + EI_xx * biasSin * biasSin + 2.0 * EI_xy * biasSin * biasCos;
        var crossTerm = (EI_xx - EI_yy) * biasSin * biasCos + EI_xy * (biasCos * biasCos - biasSin * biasSin);
        return gradientTerm > 0 ? scalar - crossTerm * crossTerm / gradientTerm : null;
    }

    /// <summary>
    /// A tension field: the unit direction <c>(Ux, Uy)</c> of its gradient and the gradient magnitude.
    /// </summary>
    public readonly record struct TensionField(double Ux, double Uy, double Gradient)
    {
        /// <summary>
        /// The largest projected distance, along <c>(Ux, Uy)</c>, of the given points from the
        /// <paramref name="centroid"/>; never negative.
        /// </summary>
        public Length MaxFibreDistance(List<Point> points, Point centroid)
        {
            var p = Ux;
            var q = Uy;

            // Enumerable.Max throws on an empty list, so at least one point is required.
            var distance = points.Select(pt => (pt.X - centroid.X).Meters * p + (pt.Y - centroid.Y).Meters * q).Max();
            // If every point lies behind the centroid along the gradient, the result is clamped to
            // zero.
            return Length.FromMeters(Math.Max(0, distance));
        }
    }
}
