namespace ZalroNo.Section.WPF.ViewModels.Visualization;

/// <summary>
/// One labelled marker on the moment–curvature figure.
/// </summary>
/// <param name="Kappa">Total curvature κ [rad/m].</param>
/// <param name="M_kNm">Total moment [kNm].</param>
internal sealed record MomentCurvatureMarker(double Kappa, double M_kNm, string Label);
