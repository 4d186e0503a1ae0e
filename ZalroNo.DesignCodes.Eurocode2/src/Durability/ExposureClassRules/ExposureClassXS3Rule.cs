/*
 * Makes XS3 identical to XD3 by forwarding every member to a shared XD3 rule. XS3 therefore uses
 * the 0.35 cover band split, the 1.2/1.5/1.8 safety factors and the same crack-width table.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXS3Rule : IExposureClassRule
{
    /// <summary>
    /// A static instance shared by all XS3 rule objects. The calls pass their arguments through
    /// unchanged.
    /// </summary>
    private static readonly ExposureClassXD3Rule _xd3 = new();

    public bool UsesPcKlinker                                                  => _xd3.UsesPcKlinker;
    public double GetCrackSafetyFactor(LifeClass lifeClass)                    => _xd3.GetCrackSafetyFactor(lifeClass);
    public Length GetMinimumCoverDurability(LifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv) =>
        _xd3.GetMinimumCoverDurability(lifeClass, pcKlinker, maxVctEkv);
    public Length? GetMaximumCrackWidth(LifeClass lifeClass, CorrosionSensitivity sensitivity) =>
        _xd3.GetMaximumCrackWidth(lifeClass, sensitivity);
}
