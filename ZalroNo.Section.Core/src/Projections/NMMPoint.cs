using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// An N–M–M interaction point for one load combination. Carries the combination's identity so a caller can tell
/// which combination a result belongs to.
/// </summary>
/// <param name="Id">The combination's identity.</param>
/// <param name="Name">The combination's display name.</param>
/// <param name="LimitState">The combination's limit state.</param>
/// <param name="N_kN">Axial force (kN).</param>
/// <param name="Mx_kNm">Major-axis moment (kN·m).</param>
/// <param name="My_kNm">Minor-axis moment (kN·m).</param>
public sealed record NMMPoint(Guid Id, string Name, LimitState LimitState, double N_kN, double Mx_kNm, double My_kNm);
