/*
 * Gives cover and crack-width limits from a national-annex profile's per-exposure tables through
 * the single Instance. Reinforcing cover comes from the profile's SimpleCover table, prestressing
 * cover is reported as not modelled with a note for manual checking, and the crack safety factor
 * is fixed at 1.0.
 */
using System;
using UnitsNet;
using ZalroNo.DesignCodes.Eurocode2.Durability;

namespace ZalroNo.DesignCodes.Eurocode2.NationalAnnexes;

/// <summary>Tabulated cover and crack-width limit taken directly from the exposure class, with no life class or concrete quality input. Where the limit is blank, no crack-width check is applied.</summary>
public sealed class SimpleExposureCoverModel : ICoverDurabilityModel
{
    public static readonly SimpleExposureCoverModel Instance = new();

    private SimpleExposureCoverModel()
    {
    }

    /// <summary>
    /// The durability inputs d are not read, and an undefined SteelType value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public CoverDurability MinimumCoverDurability(ExposureClass ec, DurabilityInputParameters d, SteelType steelType, NationalAnnexProfile p) => steelType switch
    {
        SteelType.Reinforcing => new CoverDurability.Modelled(RequireSimpleCover(p).For(ec), p.MinimumCoverDurabilityReference),
        SteelType.Prestressing => new CoverDurability.NotModelled($"Prestressing-steel durability cover has not been verified for {p.Name}, so this tendon's cover is not checked here. Verify the required prestressing cover manually against the annex (Table NA.4.5N)."),
        _ => throw new ArgumentOutOfRangeException(nameof(steelType))
    };

    /// <summary>
    /// A null entry in the SimpleCrackWidth table is returned as null.
    /// </summary>
    public Length? MaxCrackWidth(ExposureClass ec, DurabilityInputParameters d, NationalAnnexProfile p) => p.SimpleCrackWidth.For(ec);

    public double CrackSafetyFactor(ExposureClass ec, DurabilityInputParameters d) => 1.0;

    /// <summary>
    /// Throws InvalidOperationException naming the profile when SimpleCover is null, so such a
    /// profile fails at its first reinforcing-cover lookup.
    /// </summary>
    private static ExposureTable<Length> RequireSimpleCover(NationalAnnexProfile p) => p.SimpleCover
        ?? throw new InvalidOperationException($"NA profile '{p.Name}' uses {nameof(SimpleExposureCoverModel)} but has no SimpleCover table.");
}
