using System;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>
/// EN 1992-1-1 §4.4.1.2 / Table 4.5N: the minimum durability cover is looked up from the exposure class and the structural class, for reinforcing and prestressing steel. The crack-width limit is the profile's plain tabulated value (`SimpleCrackWidth`), and no crack safety factor is applied.</summary>
public sealed class StructuralClassCoverModel : ICoverDurabilityModel
{
    public static readonly StructuralClassCoverModel Instance = new();

    /// <summary>
    /// Prestressing cover always cites this fixed table reference, while reinforcing cover cites
    /// the profile's own reference.
    /// </summary>
    private const string PrestressingReference = "EC2 4.4.1.2, Table 4.5N";

    private StructuralClassCoverModel()
    {
    }

    /// <summary>
    /// Both steel types are looked up from the exposure and structural class only; the other
    /// durability inputs are ignored.
    /// </summary>
    public CoverDurability MinimumCoverDurability(ExposureClass ec, DurabilityInputParameters d, SteelType steelType, NationalAnnexProfile p) => steelType switch
    {
        SteelType.Reinforcing => new CoverDurability.Modelled(StructuralClassCoverTable.GetMinimumCoverDurability(ec, d.StructuralClass), p.MinimumCoverDurabilityReference),
        SteelType.Prestressing => new CoverDurability.Modelled(PrestressingSteelCoverTable.GetMinimumCoverDurability(ec, d.StructuralClass), PrestressingReference),
        _ => throw new ArgumentOutOfRangeException(nameof(steelType))
    };

    public Length? MaxCrackWidth(ExposureClass ec, DurabilityInputParameters d, NationalAnnexProfile p) => p.SimpleCrackWidth.For(ec);

    /// <summary>
    /// A factor of 1.0 leaves the cracking stress unscaled.
    /// </summary>
    public double CrackSafetyFactor(ExposureClass ec, DurabilityInputParameters d) => 1.0;
}
