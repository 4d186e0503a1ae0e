using UnitsNet;
namespace ZalroNo.Section.DesignCodes.Eurocode2.ShearStrength
{
    /// <param name="A_sw_min_per_metre">
    /// Minimum shear reinforcement area per metre length of the member,
    /// <c>ρ_w·b_w</c>.
    /// </param>
    /// <param name="MaxLongitudinalSpacing">
    /// Maximum longitudinal spacing <c>s_l,max</c>.
    /// </param>
    /// <param name="MaxTransverseSpacing">
    /// Maximum transverse spacing <c>s_t,max</c>.
    /// </param>
    public record ShearRequirements(
        Area A_sw_min_per_metre,
        Length MaxLongitudinalSpacing,
        Length MaxTransverseSpacing);
}
