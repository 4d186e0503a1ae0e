/*
 * Gives XD1 values in which cover depends only on maxVctEkv and life class. UsesPcKlinker is
 * false, and the pcKlinker argument is ignored. The crack safety factor grows with the life class,
 * and every valid pair has a crack width, never null.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXD1Rule : IExposureClassRule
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
        // There are two bands: at or below 0.40 uses 15/20/25 mm, and below 1.00 uses 15/25/30 mm.
        // So 0.45 with L50 gives 25 mm, while L20 stays at 15 mm in both bands. A value of 1.00 or
        // more, or NaN, throws before the life class is checked.
        return maxVctEkv switch
        {
            <= 0.40 => CoverByLife(lifeClass, 15, 20, 25),
            < 1.00 => CoverByLife(lifeClass, 15, 25, 30),
            _ => throw new ArgumentOutOfRangeException(nameof(maxVctEkv))
        };
    }

    /// <summary>
    /// Each Sensitive width is the next smaller value after the NonSensitive one for the same life
    /// class; for example, L50 gives 0.3 mm when NonSensitive and 0.2 mm when Sensitive.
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
    /// Picks one of three millimetre values in L20, L50, L100 order and throws for any other life
    /// class.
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
