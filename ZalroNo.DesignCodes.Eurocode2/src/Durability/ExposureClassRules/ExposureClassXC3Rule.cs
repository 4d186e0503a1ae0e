/*
 * Gives XC3 values, which the XC4 rule also reuses, with cover depending on PCKlinker, maxVctEkv
 * and life class. Each clinker class has two maxVctEkv bands, and CoverByLife turns the chosen
 * band into a millimetre length for the life class. Crack safety factors and crack widths are
 * stricter than in XC2.
 */
using UnitsNet;
using UnitsNet.Units;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXC3Rule : IExposureClassRule
{
    public bool UsesPcKlinker => true;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20 or LifeClass.L50 => 1.0,
        LifeClass.L100 => 1.2,
        _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    public Length GetMinimumCoverDurability(LifeClass lifeClass,
        PCKlinker pcKlinker, double maxVctEkv)
    {
        // The first band ends at 0.50 for AtLeast80 but at 0.45 for LessThan80. So LessThan80 with
        // 0.48 and L100 gives 25 mm, where AtLeast80 gives 20 mm. Values of 1.00 or more, and NaN,
        // throw before the life class is checked.
        return (pcKlinker, maxVctEkv) switch
        {
            (PCKlinker.AtLeast80, <= 0.50) => CoverByLife(lifeClass, 10, 15, 20),
            (PCKlinker.AtLeast80, < 1.00) => CoverByLife(lifeClass, 15, 20, 25),
            (PCKlinker.AtLeast80, _) => throw new ArgumentOutOfRangeException(nameof(maxVctEkv)),

            (PCKlinker.LessThan80, <= 0.45) => CoverByLife(lifeClass, 10, 15, 20),
            (PCKlinker.LessThan80, < 1.00) => CoverByLife(lifeClass, 15, 20, 25),
            (PCKlinker.LessThan80, _) => throw new ArgumentOutOfRangeException(nameof(maxVctEkv)),

            _ => throw new ArgumentOutOfRangeException(nameof(pcKlinker))
        };
    }

    /// <summary>
    /// For every pair that has a width, the width is smaller than in the XC2 table; for example,
    /// Sensitive with L100 gives 0.2 mm here against 0.3 mm there. Only NonSensitive with L20
    /// yields null.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass,
        CorrosionSensitivity sensitivity) => (sensitivity, lifeClass) switch
    {
        (CorrosionSensitivity.NonSensitive, LifeClass.L20) => null,
        (CorrosionSensitivity.NonSensitive, LifeClass.L50)
            => new Length(0.4, LengthUnit.Millimeter),
        (CorrosionSensitivity.NonSensitive, LifeClass.L100)
            => new Length(0.3, LengthUnit.Millimeter),

        (CorrosionSensitivity.Sensitive, LifeClass.L20)
            => new Length(0.4, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L50)
            => new Length(0.3, LengthUnit.Millimeter),
        (CorrosionSensitivity.Sensitive, LifeClass.L100)
            => new Length(0.2, LengthUnit.Millimeter),

        (CorrosionSensitivity.NonSensitive or CorrosionSensitivity.Sensitive, _)
            => throw new ArgumentOutOfRangeException(nameof(lifeClass)),
        _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
    };

    /// <summary>
    /// The three integers are millimetres in L20, L50, L100 order, and an undefined life class
    /// throws here.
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
