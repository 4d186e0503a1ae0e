/*
 * Supplies the IExposureClassRule tables for XC1 as switches keyed on life class, maxVctEkv and
 * Korrosionskanslig. c_min_dur ignores pcKlinker and picks its band from maxVctEkv alone.
 * GetMaximumCrackWidth returns null for some combinations. Each method throws for enum values
 * outside its listed cases.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXC1 : IExposureClassRule
{
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass)
    {
        return lifeClass switch
        {
            ConcreteLifeClass.L20 => 0.9,
            ConcreteLifeClass.L50 => 0.9,
            ConcreteLifeClass.L100 => 0.9,
            _ => throw new System.Exception()
        };
    }
    
    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        // The first band runs up to and including 0.6 and gives 10 mm for every life class, so
        // 0.55 with L100 returns 10 mm.
        if (maxVctEkv <= 0.6)
        {
            return lifeClass switch
            {
                ConcreteLifeClass.L100 => 10.Millimeters(),
                ConcreteLifeClass.L50 => 10.Millimeters(),
                ConcreteLifeClass.L20 => 10.Millimeters(),
                _ => throw new System.NotImplementedException()
            };
        }

        // Above 0.6 and below 1, only L100 rises, to 15 mm: 0.7 with L100 gives 15 mm, and with
        // L50 it gives 10 mm.
        if (maxVctEkv < 1)
        {
            return lifeClass switch
            {
                ConcreteLifeClass.L100 => 15.Millimeters(),
                ConcreteLifeClass.L50 => 10.Millimeters(),
                ConcreteLifeClass.L20 => 10.Millimeters(),
                _ => throw new System.NotImplementedException()
            };
        }
        
        // Values of 1 or more reach this throw, and so does NaN, because it fails both
        // comparisons.
        throw new System.NotImplementedException();
    }
    
    public Length? GetMaximumCrackWidth(ConcreteLifeClass lifeClass, Korrosionskanslig korrosionskanslig)
    {
        // The outer switch picks the Korrosionskanslig case and the inner one picks the life
        // class. L20 yields null in both cases, and FogaKanslig gives a width only for L100.
        return korrosionskanslig switch
        {
            Korrosionskanslig.Kanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => null,
                    ConcreteLifeClass.L50 => 0.45.Millimeters(),
                    ConcreteLifeClass.L100 => 0.40.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            Korrosionskanslig.FogaKanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => null,
                    ConcreteLifeClass.L50 => null,
                    ConcreteLifeClass.L100 => 0.45.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            _ => throw new System.NotImplementedException()
        };
    }
}
