namespace ZalroNo.Section.Analysis;

/// <summary>
/// One converged point on the moment-curvature diagram at fixed axial load <c>N</c>, with the
/// moment components <see cref="M_x"/>, <see cref="M_y"/> and <see cref="M_xy"/>.
/// <c>KappaAcrossTheta</c> is the signed curvature about the solver θ axis.
/// </summary>
public sealed record MomentCurvaturePoint(
    double Kappa,
    double KappaAcrossTheta,
    UnitsNet.Force N,
    UnitsNet.Torque M_x,
    UnitsNet.Torque M_y,
    UnitsNet.Torque M_xy,
    double EpsR,
    UnitsNet.Length DepthNA,
    double EpsTopFibre,
    double EpsBottomFibre,
    UnitsNet.Pressure SigmaTopConcrete,
    UnitsNet.Pressure SigmaSteelMaxStrained,
    double Convergence,
    MomentCurvaturePhase Phase);

/// <summary>
/// Cracking point: the curvature and the cracking moment <c>M_cr</c>.
/// </summary>
public sealed record MomentCurvatureCrackingPoint(
    double Kappa,
    UnitsNet.Torque M_cr);

/// <summary>
/// Knee point on the diagram: its curvature and the signed moment about the θ axis.
/// </summary>
public sealed record MomentCurvatureKneePoint(
    double Kappa,
    UnitsNet.Torque SignedMomentAboutTheta);
