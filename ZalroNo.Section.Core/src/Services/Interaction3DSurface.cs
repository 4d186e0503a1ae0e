namespace ZalroNo.Section.Core.Services;

/// <summary>
/// Polar-grid N–Mx–My interaction surface produced by
/// <see cref="InteractionSurfaceBuilder"/>.
/// </summary>
public record Interaction3DSurface(
    Interaction3DPoint[][] SurfacePoints,
    int ThetaCount,
    int PointsPerCurve,
    EnvelopeStrainProfileReader? StrainProfiles = null);
