/*
 * Supplies XC1 values through IExposureClassRule: a crack safety factor that is the same for every
 * life class, a cover chosen from two maxVctEkv bands, and crack widths looked up by sensitivity
 * and life class.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXC1Rule : IExposureClassRule
{
    public bool UsesPcKlinker => false;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => 0.9;

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv)
    {
        // The bands are tested in order, so any maxVctEkv at or below 0.60 gives 10 mm whatever
        // the life class, and this includes negative values.
        if (maxVctEkv <= 0.60)
            return lifeClass == LifeClass.L100
                ? new Length(10, LengthUnit.Millimeter)
                : new Length(10, LengthUnit.Millimeter);

        // Between 0.60 and 1.00, only L100 rises to 15 mm. A value of 1.00 or more reaches the
        // throw, and so does NaN, because every comparison with it is false.
        if (maxVctEkv < 1.00)
            return lifeClass == LifeClass.L100
                ? new Length(15, LengthUnit.Millimeter)
                : new Length(10, LengthUnit.Millimeter);

        throw new ArgumentOutOfRangeException(nameof(maxVctEkv));
    }

    /// <summary>
    /// Null comes back for three of the six valid pairs, so callers must handle a missing width. An
    /// undefined life class with a known sensitivity throws for lifeClass, and any other
    /// sensitivity throws for sensitivity.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity) => (sensitivity, lifeClass) switch
    {
        (CorrosionSensitivity.NonSensitive, LifeClass.L20) => null,
        (CorrosionSensitivity.NonSensitive, LifeClass.L50) => null,
        (CorrosionSensitivity.NonSensitive, LifeClass.L100)
            => new Length(0.45, LengthUnit.Millimeter),

        (CorrosionSensitivity.Sensitive, LifeClass.L20) => null,
        (CorrosionSensitivity.Sensitive, LifeClass.L50)
            => new Length(0.45, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L100)
            => new Length(0.40, LengthUnit.Millimeter),

        (CorrosionSensitivity.NonSensitive or CorrosionSensitivity.Sensitive, _)
            => throw new ArgumentOutOfRangeException(nameof(lifeClass)),
        _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
    };
}
