using ZalroNo.Section.DomainObjects.Expressions;
using UnitsNet;

namespace ZalroNo.Section.DesignCodes.Eurocode2.Torsion;

/// <summary>
/// The inputs the bare-cage torsion capacity estimate of <see cref="EC2TorsionEstimator.EstimateTorsionCapacity"/> is
/// taken at.
/// </summary>
public sealed record TorsionEstimateInputs
{
    /// <summary>Ak · t_ef used for the crushing capacity.</summary>
    public required double CrushingAkTef_mm3 { get; init; }
    /// <summary>Ak · t_ef used for the cracking capacity.</summary>
    public required double CrackingAkTef_mm3 { get; init; }
    public required double Fck_MPa { get; init; }
    /// <summary>
    /// Also the cap on axial compression: the estimate is null once −N_Ed / Ac reaches it.
    /// </summary>
    public required double Fcd_MPa { get; init; }
    /// <summary>
    /// Scales the cracking capacity, 2 · f_ctd · Ak · t_ef.
    /// </summary>
    public required double Fctd_MPa { get; init; }
    /// <summary>The enclosing concrete cross-section's area.</summary>
    public required double Ac_mm2 { get; init; }
    /// <summary>Axial force on that cross-section (N_Ed; − compression).</summary>
    public required double N_Ed_N { get; init; }
    /// <summary>Strut angle cot θ.</summary>
    public required double CotTheta { get; init; }
    /// <summary>Whether prestress acts on the section; no estimate is made when it does.</summary>
    public required bool CarriesPrestress { get; init; }
    public required TorsionCrushing Crushing { get; init; }
    public required TorsionWallSteel WallSteel { get; init; }
    /// <summary>
    /// Passed with Fck, the strut angle and WallSteel to the crushing leaves.
    /// </summary>
    public required double GammaS { get; init; }
}
