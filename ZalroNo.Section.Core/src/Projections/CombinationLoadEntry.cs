using System;
using ZalroNo.Section.DomainObjects.LoadCases;

namespace ZalroNo.Section.Core.Projections;

/// <summary>
/// A single load row of a combination. It carries the load's action and ψ
/// vector, its factor pair, and the six internal-force components
/// (N / Mx / My / Vx / Vy / T).
/// </summary>
public sealed record CombinationLoadEntry
{
    /// <summary>
    /// Identifier of the originating load.
    /// </summary>
    public required Guid LoadId { get; init; }

    /// <summary>
    /// Human-readable load label.
    /// </summary>
    public required string Name { get; init; }

    /// <summary>
    /// Load action classification.
    /// </summary>
    public required LoadAction Action { get; init; }

    /// <summary>
    /// Live-load combination factors (ψ0, ψ1, ψ2), or null.
    /// </summary>
    public required (double Psi0, double Psi1, double Psi2)? Psi { get; init; }

    /// <summary>
    /// Factor pair of the load.
    /// </summary>
    public required LoadFactorPair Factors { get; init; }

    /// <summary>
    /// Normal force N (kN).
    /// </summary>
    public required double N_kN { get; init; }

    /// <summary>
    /// Bending moment Mx (kN·m).
    /// </summary>
    public required double Mx_kNm { get; init; }

    /// <summary>
    /// Bending moment My (kN·m).
    /// </summary>
    public required double My_kNm { get; init; }

    /// <summary>
    /// Shear Vx (kN).
    /// </summary>
    public required double Vx_kN { get; init; }

    /// <summary>
    /// Shear Vy (kN).
    /// </summary>
    public required double Vy_kN { get; init; }

    /// <summary>
    /// Torsion T (kN·m).
    /// </summary>
    public required double T_kNm { get; init; }
}
