using System;
using UnitsNet;
using UnitsNet.Units;
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>Swedish-basis minimum durability cover, crack-width limit and crack safety factor. Each is looked up per exposure class from `ExposureClassRuleMap` using the life class, clinker content, equivalent w/c ratio and corrosion sensitivity. Prestressing steel gets a further 10 mm of cover.</summary>
public sealed class SwedishRuleMapCoverModel : ICoverDurabilityModel
{
    public static readonly SwedishRuleMapCoverModel Instance = new();

    private static readonly Length PrestressingCoverAddition = Length.FromMillimeters(10.0);

    private SwedishRuleMapCoverModel()
    {
    }

    public CoverDurability MinimumCoverDurability(ExposureClass ec, DurabilityInputParameters d, SteelType steelType, NationalAnnexProfile p)
    {
        // Looked up once before the steel type is known, because both steel types start from this
        // value.
        Length min = ExposureClassRuleMap.GetRule(ec).GetMinimumCoverDurability(d.LifeClass, d.PCKlinker, d.MaxVctEkv);

        return steelType switch
        {
            SteelType.Reinforcing => new CoverDurability.Modelled(min, p.MinimumCoverDurabilityReference),
            SteelType.Prestressing => new CoverDurability.Modelled(min + PrestressingCoverAddition, p.MinimumCoverDurabilityReference + " + 10 mm (spännarmering)"),
            _ => throw new ArgumentOutOfRangeException(nameof(steelType))
        };
    }

    /// <summary>
    /// Unlike the other models, the profile's SimpleCrackWidth is not used here; the limit comes
    /// from the life class and corrosion sensitivity.
    /// </summary>
    public Length? MaxCrackWidth(ExposureClass ec, DurabilityInputParameters d, NationalAnnexProfile p) => ExposureClassRuleMap.GetRule(ec).GetMaximumCrackWidth(d.LifeClass, d.CorrosionSensitivity);

    public double CrackSafetyFactor(ExposureClass ec, DurabilityInputParameters d) => ExposureClassRuleMap.GetRule(ec).GetCrackSafetyFactor(d.LifeClass);
}
