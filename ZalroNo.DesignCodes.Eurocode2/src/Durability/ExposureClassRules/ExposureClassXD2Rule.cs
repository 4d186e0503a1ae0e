/*
 * Gives XD2 values with the same shape as XD1: cover comes from maxVctEkv and life class without
 * regard to clinker, and the crack safety factors and crack width table are the same. The
 * difference is three cover bands, each with larger covers than the XD1 bands.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXD2Rule : IExposureClassRule
{
    public bool UsesPcKlinker => false;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20 => 1.0,
        LifeClass.L50 => 1.2,
        LifeClass.L100 => 1.5,
        _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv)
    {
        // Bands are tried in order. So 0.38 with L100 misses the first band, matches <= 0.40 and
        // gives 35 mm, while 0.30 stops at the first band with 30 mm and 0.60 falls to the last
        // band with 40 mm. A value of 1.00 or more, or NaN, throws.
        return maxVctEkv switch
        {
            <= 0.35 => CoverByLife(lifeClass, 20, 25, 30),
            <= 0.40 => CoverByLife(lifeClass, 20, 30, 35),
            < 1.00 => CoverByLife(lifeClass, 25, 30, 40),
            _ => throw new ArgumentOutOfRangeException(nameof(maxVctEkv))
        };
    }

    /// <summary>
    /// Every valid pair returns a width, never null, and the values match the XD1 table pair for
    /// pair.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity) => (sensitivity, lifeClass) switch
    {
        (CorrosionSensitivity.NonSensitive, LifeClass.L20)
            => new Length(0.4, LengthUnit.Millimeter),
        (CorrosionSensitivity.NonSensitive, LifeClass.L50)
            => new Length(0.3, LengthUnit.Millimeter),
        (CorrosionSensitivity.NonSensitive, LifeClass.L100)
            => new Length(0.2, LengthUnit.Millimeter),

        (CorrosionSensitivity.Sensitive, LifeClass.L20)
            => new Length(0.3, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L50)
            => new Length(0.2, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L100)
            => new Length(0.15, LengthUnit.Millimeter),

        (CorrosionSensitivity.NonSensitive or CorrosionSensitivity.Sensitive, _)
            => throw new ArgumentOutOfRangeException(nameof(lifeClass)),
        _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
    };

    /// <summary>
    /// Millimetre values are in L20, L50, L100 order. An undefined life class throws here, but only
    /// after a valid maxVctEkv band has been found.
    /// </summary>
    private static Length CoverByLife(LifeClass lc, int l20, int l50, int l100) =>
        lc switch
        {
            LifeClass.L20 => new Length(l20, LengthUnit.Millimeter),
            LifeClass.L50 => new Length(l50, LengthUnit.Millimeter),
            LifeClass.L100 => new Length(l100, LengthUnit.Millimeter),
            _ => throw new ArgumentOutOfRangeException(nameof(lc))
        };
}
