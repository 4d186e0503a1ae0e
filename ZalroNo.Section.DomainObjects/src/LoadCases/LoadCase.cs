namespace ZalroNo.Section.DomainObjects.LoadCases;

using UnitsNet;

/// <summary>
/// A designed load case — factored section forces for a <see cref="LimitState"/>.
/// </summary>
/// <param name="Name">Identifier, e.g. "1.35 Dead" or "1.5 Live + 0.5 Wind".</param>
/// <param name="LimitState">ULS or SLS.</param>
/// <param name="N">Factored axial force.</param>
/// <param name="Mx">Factored bending moment about X-axis.</param>
/// <param name="My">Factored bending moment about Y-axis.</param>
/// <param name="Vx">Factored shear force along X-axis.</param>
/// <param name="Vy">Factored shear force along Y-axis.</param>
/// <param name="T">Factored torsion.</param>
public record LoadCase(
    string Name,
    LimitState LimitState,
    Force N,
    Torque Mx,
    Torque My,
    Force Vx,
    Force Vy,
    Torque T)
{
    /// <summary>
    /// Shear forces and torsion are set to zero. Use this only where a case carries axial force and
    /// bending alone.
    /// </summary>
    public static LoadCase Create(
        string name,
        LimitState limitState,
        Force n,
        Torque mx,
        Torque my) =>
        new(name, limitState, n, mx, my, Force.Zero, Force.Zero, Torque.Zero);

    /// <summary>
    /// Each access builds a new instance: a ULS case with every force and moment at zero.
    /// </summary>
    public static LoadCase Empty => new(
        Name: "New Load Case",
        LimitState: LimitState.ULS,
        N: Force.Zero,
        Mx: Torque.Zero,
        My: Torque.Zero,
        Vx: Force.Zero,
        Vy: Force.Zero,
        T: Torque.Zero);
}
