/*
 * Implements IExposureClassRule for X0 with constants: no dependence on PCKlinker, a crack safety
 * factor of 0.9 for every life class, zero durability cover and a null maximum crack width.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassX0Rule : IExposureClassRule
{
    public bool UsesPcKlinker => false;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => 0.9;

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv) => Length.Zero;

    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity) => null;
}
