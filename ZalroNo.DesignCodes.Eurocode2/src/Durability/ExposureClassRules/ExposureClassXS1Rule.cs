/*
 * Gives XS1 exactly the same factors, covers and crack widths as the XD1 rule by forwarding every
 * member to it.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXS1Rule : IExposureClassRule
{
    /// <summary>
    /// A single shared instance, stateless as far as this class uses it, receives each forwarded
    /// call with unchanged arguments.
    /// </summary>
    private static readonly ExposureClassXD1Rule _xd1 = new();

    public bool UsesPcKlinker                                                                    => _xd1.UsesPcKlinker;
    public double GetCrackSafetyFactor(LifeClass lifeClass)                                      => _xd1.GetCrackSafetyFactor(lifeClass);
    public Length GetMinimumCoverDurability(LifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv) =>
        _xd1.GetMinimumCoverDurability(lifeClass, pcKlinker, maxVctEkv);
    public Length? GetMaximumCrackWidth(LifeClass lifeClass, CorrosionSensitivity sensitivity)    =>
        _xd1.GetMaximumCrackWidth(lifeClass, sensitivity);
}
