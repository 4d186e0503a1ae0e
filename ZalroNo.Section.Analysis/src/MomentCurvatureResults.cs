using System.Collections.Immutable;
using UnitsNet;

namespace ZalroNo.Section.Analysis;

/// <summary>
///     A section's moment–curvature curve at <see cref="Theta" /> plus the cracked section's
///     rigidity.
/// </summary>
public sealed class MomentCurvatureResults
{
    /// <summary>
    ///     The rotation the curve is computed about.
    /// </summary>
    public required Angle Theta { get; init; }

    /// <summary>
    ///     The applied axial target N.
    /// </summary>
    public required Force N_target { get; init; }

    /// <summary>
    ///     The points of this moment–curvature curve. Empty when <see cref="WhyNoCurve" /> is set.
    /// </summary>
    public required ImmutableArray<MomentCurvaturePoint> Points { get; init; }

    /// <summary>
    ///     The point at which the section cracks, if any.
    /// </summary>
    public MomentCurvatureCrackingPoint? CrackingPoint { get; init; }

    /// <summary>
    ///     The yield point of the curve, if any.
    /// </summary>
    public MomentCurvaturePoint? YieldPoint { get; init; }

    /// <summary>
    ///     The ultimate point of the curve, if any.
    /// </summary>
    public MomentCurvaturePoint? UltimatePoint { get; init; }

    /// <summary>
    ///     The uncracked rigidity of the section.
    /// </summary>
    public double EI_uncracked { get; init; }

    /// <summary>
    ///     The cracked rigidity at <see cref="Theta" />.
    /// </summary>
    public required CrackedRigidity CrackedRigidity { get; init; }

    /// <summary>
    ///     How the post-cracking branch behaves.
    /// </summary>
    public required CrackedBranch CrackedBranch { get; init; }

    /// <summary>
    ///     The knee of the cracked branch, or null when the cracked rigidity has none.
    /// </summary>
    public MomentCurvatureKneePoint? CrackedKnee => this.CrackedRigidity switch
    {
        CrackedRigidity.AtKnee atKnee => atKnee.Knee,
        CrackedRigidity.SteelYieldsBelowTheCrackingMoment
            or CrackedRigidity.StrandReachesItsAnchorageCapBelowTheCrackingMoment
            or CrackedRigidity.BarReachesItsAnchorageCapBelowTheCrackingMoment
            or CrackedRigidity.FailsWithoutExceedingTheCrackingMoment
            or CrackedRigidity.Unsolved => null,
    };

    /// <summary>
    ///     The secant rigidity from the curve's zero-curvature first point to the cracked knee,
    ///     in N·m² about <see cref="Theta" />. Null without a knee or when the curve does not
    ///     start at zero curvature.
    /// </summary>
    public double? EI_cracked
        => this.CrackedKnee is { } knee && this.Points is [{ Kappa: 0d } origin, ..]
            ? (knee.SignedMomentAboutTheta - this.SignedMomentAboutTheta(origin)).NewtonMeters / knee.Kappa
            : null;

    /// <summary>
    ///     Number of points whose solve did not converge.
    /// </summary>
    public int UnsolvedPointCount { get; init; }

    /// <summary>
    ///     Why this curve has no points, or null for a curve that was computed.
    /// </summary>
    public NoMomentCurvatureCurve? WhyNoCurve { get; private init; }

    /// <summary>
    ///     Calculate the signed bending moment about <see cref="Theta" /> at a curve
    ///     point.
    /// </summary>
    public Torque SignedMomentAboutTheta(MomentCurvaturePoint point)
        => UnsymmetricBending.SignedMomentAbout(Theta, point.M_x, point.M_y);

    /// <summary>
    ///     The curvature of the last point, or 0 for an empty curve.
    /// </summary>
    public double KappaMax
        => this.Points.Length > 0 ? this.Points[^1].Kappa : 0;

    /// <summary>
    ///     A result without points, carrying the reason there is no curve.
    /// </summary>
    public static MomentCurvatureResults Empty(Angle theta, Force n_target, NoMomentCurvatureCurve whyNoCurve)
        => new()
        {
            Theta = theta,
            N_target = n_target,
            Points = ImmutableArray<MomentCurvaturePoint>.Empty,
            CrackedRigidity = new CrackedRigidity.Unsolved(),
            CrackedBranch = new CrackedBranch.WithoutTensionStiffening(),
            WhyNoCurve = whyNoCurve
        };
}
