using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The estimate of the bare outer cage: its crushing capacity and its cracking capacity.
/// </summary>
public sealed record TorsionEstimate(Torque T_Rdmax, Torque T_Rdc);
