/*
 * Forwards every member to a single XC3 rule, so XC4 results, including any thrown exception,
 * always equal XC3's. Any change to the XC3 tables changes XC4 as well.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

/// <summary>
/// XC4 follows the XC3 rule table (wet/dry exposure).
/// </summary>
public sealed class ExposureClassXC4Rule : IExposureClassRule
{
    /// <summary>
    /// XC3 has no instance state, so one static instance serves all XC4 objects.
    /// </summary>
    private static readonly ExposureClassXC3Rule _xc3 = new();

    public bool UsesPcKlinker => _xc3.UsesPcKlinker;

    public double GetCrackSafetyFactor(LifeClass lifeClass)
        => _xc3.GetCrackSafetyFactor(lifeClass);

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv)
        => _xc3.GetMinimumCoverDurability(lifeClass, pcKlinker, maxVctEkv);

    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity)
        => _xc3.GetMaximumCrackWidth(lifeClass, sensitivity);
}
