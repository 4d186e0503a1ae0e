/*
 * Contract for one exposure class's lookups by life class: crack safety factor, minimum durability
 * cover and optional maximum crack width. UsesPcKlinker tells callers whether the pcKlinker
 * argument matters.
 */
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public interface IExposureClassRule
{
    double GetCrackSafetyFactor(LifeClass lifeClass);
    Length GetMinimumCoverDurability(LifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv);
    Length? GetMaximumCrackWidth(LifeClass lifeClass, CorrosionSensitivity sensitivity);
    bool UsesPcKlinker { get; }
}
