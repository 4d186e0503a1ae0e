/*
 * Fixed lookup tables for the XD3 exposure class, each keyed by life class. They give the crack
 * safety factor, the minimum durability cover (banded by the maxVctEkv limit) and the maximum
 * crack width (split by corrosion sensitivity). The pcKlinker argument is ignored, which
 * UsesPcKlinker reports by returning false.
 */
using System;
using UnitsNet;

namespace ZalroNo.DesignCodes.Eurocode2.Durability.ExposureClassRules;

public sealed class ExposureClassXD3Rule : IExposureClassRule
{
    public bool UsesPcKlinker => false;

    public double GetCrackSafetyFactor(LifeClass lifeClass) => lifeClass switch
    {
        LifeClass.L20  => 1.2,
        LifeClass.L50  => 1.5,
        LifeClass.L100 => 1.8,
        _              => throw new ArgumentOutOfRangeException(nameof(lifeClass))
    };

    public Length GetMinimumCoverDurability(LifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        // Two bands: at or below 0.35 the cover is 25, 30 or 40 mm. Anything above 0.35 and below
        // 1.0 takes the 5 mm larger row, so 0.40 with L50 gives 35 mm. Values of 1.0 and over
        // throw, and so does NaN, because both comparisons fail.
        if (maxVctEkv <= 0.35)
            return CoverByLife(lifeClass, 25, 30, 40);
        if (maxVctEkv < 1.0)
            return CoverByLife(lifeClass, 25, 35, 45);
        throw new ArgumentOutOfRangeException(nameof(maxVctEkv));
    }

    /// <summary>
    /// For each life class the Sensitive width is one step tighter than the NonSensitive one (L50:
    /// 0.15 mm against 0.20 mm). An enum value outside the declared members throws instead of
    /// returning null.
    /// </summary>
    public Length? GetMaximumCrackWidth(LifeClass lifeClass, CorrosionSensitivity sensitivity)
    {
        return sensitivity switch
        {
            CorrosionSensitivity.NonSensitive =>
                lifeClass switch
                {
                    LifeClass.L20  => new Length(0.30, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L50  => new Length(0.20, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L100 => new Length(0.15, UnitsNet.Units.LengthUnit.Millimeter),
                    _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
                },
            CorrosionSensitivity.Sensitive =>
                lifeClass switch
                {
                    LifeClass.L20  => new Length(0.20, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L50  => new Length(0.15, UnitsNet.Units.LengthUnit.Millimeter),
                    LifeClass.L100 => new Length(0.10, UnitsNet.Units.LengthUnit.Millimeter),
                    _ => throw new ArgumentOutOfRangeException(nameof(lifeClass))
                },
            _ => throw new ArgumentOutOfRangeException(nameof(sensitivity))
        };
    }

    /// <summary>
    /// Picks one of the three millimetre values by life class and throws for any undeclared enum
    /// value.
    /// </summary>
    private static Length CoverByLife(LifeClass lc, int l20, int l50, int l100) =>
        lc switch
        {
            LifeClass.L20 => new Length(l20, UnitsNet.Units.LengthUnit.Millimeter),
            LifeClass.L50 => new Length(l50, UnitsNet.Units.LengthUnit.Millimeter),
            LifeClass.L100 => new Length(l100, UnitsNet.Units.LengthUnit.Millimeter),
            _ => throw new ArgumentOutOfRangeException(nameof(lc))
        };
}
