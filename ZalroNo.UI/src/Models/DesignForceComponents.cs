namespace ZalroNo.UI.Models;

/// <summary>
/// Curated superset of the <c>ZalroNo.DesignCodes.CombinationResult</c> /
/// <c>SteelCombinationResult</c> projections — the six force components every
/// panel module used to lay out frame-by-frame in its own copy of
/// <c>UpdateDesignForces</c>. The ASCE 7-22 wire shape (ASD/LRFD) keeps
/// <c>Governing_Torsion_kNm</c> = 0; embedded-Eurocode projections will set
/// <see cref="T_kNm"/> to the acting element torsion instead.
/// </summary>
/// <param name="Mx_kNm">Governing |Mx| ordered moment (planning sign convention).</param>
/// <param name="My_kNm">Governing |My| ordered moment (planning sign convention).</param>
/// <param name="Vx_kN">Governing |Vx| shear — plan-view x axis.</param>
/// <param name="Vy_kN">Governing |Vy| shear — plan-view y axis.</param>
/// <param name="N_kN">Governing tension (+) / compression (−) axial force.</param>
/// <param name="T_kNm">Governing |T| torque (0 = not carried by the projection).</param>
public readonly record struct DesignForceComponents(
    double Mx_kNm,
    double My_kNm,
    double Vx_kN,
    double Vy_kN,
    double N_kN,
    double T_kNm = 0)
{
    /// <summary>All-zero components — the render-once adapter's initial template input.</summary>
    public static DesignForceComponents Zero => default;
}
