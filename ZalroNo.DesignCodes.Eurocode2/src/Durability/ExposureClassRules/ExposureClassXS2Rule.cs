/*
 * Fixed lookup tables for the XS2 exposure class, keyed by life class. They give the crack safety
 * factor, a three-band minimum cover chosen by the maxVctEkv limit, and crack widths split by
 * corrosion sensitivity. UsesPcKlinker is false and the pcKlinker argument never affects the
 * result.
 */
using System;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXS2Rule : IExposureClassRule
{
    public bool UsesPcKlinker => false;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20  => 1.0,
        LifeClass.L50  => 1.2,
        LifeClass.L100 => 1.5,
        _              => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    public Length GetMinimumCoverDurability(LifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        // The bands are checked in ascending order, so each upper bound is inclusive. A value of
        // 0.35 falls in the first band and 0.40 in the second; 0.45 with L100 reaches the third
        // band and gives 50 mm. Values of 1.0 or more, and NaN, fall through to the throw.
        if (maxVctEkv <= 0.35)   return CoverByLife(lifeClass, 25, 30, 40);
        if (maxVctEkv <= 0.4)    return CoverByLife(lifeClass, 25, 35, 45);
        if (maxVctEkv < 1.0)     return CoverByLife(lifeClass, 30, 40, 50);
        throw new ArgumentOutOfRangeException(nameof(maxVctEkv));
    }

    /// <summary>
    /// These widths are wider than the XD3 ones by one step. For example, NonSensitive L50 gives
    /// 0.30 mm here against 0.20 mm for XD3. Undeclared enum values throw rather than yielding
    /// null.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass, CorrosionSensitivity sensitivity)
    {
        return sensitivity switch
        {
            CorrosionSensitivity.NonSensitive =>
                lifeClass switch
                {
                    LifeClass.L20  => new Length(0.40, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L50  => new Length(0.30, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L100 => new Length(0.20, UnitsNet.Units.LengthUnit.Millimeter),
                    _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
                },
            CorrosionSensitivity.Sensitive =>
                lifeClass switch
                {
                    LifeClass.L20  => new Length(0.30, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L50  => new Length(0.20, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L100 => new Length(0.15, UnitsNet.Units.LengthUnit.Millimeter),
                    _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
                },
            _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
        };
    }

    /// <summary>
    /// Selects the millimetre value for the life class and throws for undeclared enum values.
    /// </summary>
    private static Length CoverByLife(LifeClass lc, int l20, int l50, int l100) =>
        lc switch
        {
            LifeClass.L20  => new Length(l20,  UnitsNet.Units.LengthUnit.Millimeter),
            LifeClass.L50  => new Length(l50,  UnitsNet.Units.LengthUnit.Millimeter),
            LifeClass.L100 => new Length(l100, UnitsNet.Units.LengthUnit.Millimeter),
            _ => throw new ArgumentOutOfRangeException(nameof(lc))
        };
}
