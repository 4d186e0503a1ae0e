/*
 * Contract through which the durability values for an exposure class are obtained from the input
 * parameters. Cover also depends on steel type and an annex profile, crack width may be absent
 * (null), and the safety factor takes no profile.
 */
using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

public interface ICoverDurabilityModel
{
    CoverDurability MinimumCoverDurability(ExposureClass ec, DurabilityInputParameters durability, SteelType steelType, NationalAnnexProfile profile);

    Length? MaxCrackWidth(ExposureClass ec, DurabilityInputParameters durability, NationalAnnexProfile profile);

    double CrackSafetyFactor(ExposureClass ec, DurabilityInputParameters durability);
}
