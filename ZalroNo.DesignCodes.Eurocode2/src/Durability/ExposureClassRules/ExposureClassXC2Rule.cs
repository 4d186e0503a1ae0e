/*
 * Gives XC2 values in which cover depends on PCKlinker as well as maxVctEkv and life class, so
 * UsesPcKlinker is true. GetMinimumCoverDurability picks a band from the tuple of clinker class
 * and maxVctEkv. CoverByLife then picks the millimetre value for the life class. The crack safety
 * factor and crack width are direct switches on life class and sensitivity.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXC2Rule : IExposureClassRule
{
    public bool UsesPcKlinker => true;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20 or LifeClass.L50 => 0.9,
        LifeClass.L100 => 1.0,
        _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv)
    {
        // Arms run top to bottom, so an upper bound applies only after the lower ones fail.
        // AtLeast80 with 0.52 and L50 misses <= 0.50, hits <= 0.55 and gives 15 mm. LessThan80
        // with 0.52 falls to the third band and gives 20 mm. A value of 1.00 or more, or NaN,
        // throws.
        return (pcKlinker, maxVctEkv) switch
        {
            (PCKlinker.AtLeast80, <= 0.50) => CoverByLife(lifeClass, 10, 10, 15),
            (PCKlinker.AtLeast80, <= 0.55) => CoverByLife(lifeClass, 10, 15, 20),
            (PCKlinker.AtLeast80, < 1.00) => CoverByLife(lifeClass, 15, 20, 25),
            (PCKlinker.AtLeast80, _) => throw new ArgumentOutOfRangeException(nameof(maxVctEkv)),

            (PCKlinker.LessThan80, <= 0.45) => CoverByLife(lifeClass, 10, 10, 15),
            (PCKlinker.LessThan80, <= 0.50) => CoverByLife(lifeClass, 10, 15, 20),
            (PCKlinker.LessThan80, < 1.00) => CoverByLife(lifeClass, 15, 20, 25),
            (PCKlinker.LessThan80, _) => throw new ArgumentOutOfRangeException(nameof(maxVctEkv)),

            _ => throw new ArgumentOutOfRangeException(nameof(pcKlinker))
        };
    }

    /// <summary>
    /// Only NonSensitive with L20 returns null. Every other valid pair has a width, and the width
    /// gets smaller as the life class gets longer or when the pair is Sensitive.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity) => (sensitivity, lifeClass) switch
    {
        (CorrosionSensitivity.NonSensitive, LifeClass.L20) => null,
        (CorrosionSensitivity.NonSensitive, LifeClass.L50)
            => new Length(0.45, LengthUnit.Millimeter),
        (CorrosionSensitivity.NonSensitive, LifeClass.L100)
            => new Length(0.4, LengthUnit.Millimeter),

        (CorrosionSensitivity.Sensitive, LifeClass.L20)
            => new Length(0.45, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L50)
            => new Length(0.4, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L100)
            => new Length(0.3, LengthUnit.Millimeter),

        (CorrosionSensitivity.NonSensitive or CorrosionSensitivity.Sensitive, _)
            => throw new ArgumentOutOfRangeException(nameof(lifeClass)),
        _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
    };

    /// <summary>
    /// Maps the life class to one of three millimetre values, given in L20, L50, L100 order. This
    /// is where an undefined life class is rejected, and that happens only after a valid maxVctEkv
    /// band has been found.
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
