namespace ZalroNo.Section.Core.Services.Design;

/// <summary>
/// Actions of one ULS action case: torsion, shears, moments and axial force.
/// </summary>
public sealed record UlsCaseActions(
    double T_kNm,
    double Vy_kN,
    double Vx_kN,
    double Mx_kNm,
    double My_kNm,
    double N_kN);
