/*
 * Supplies the IExposureClassRule tables for XC2. c_min_dur walks three nested switches: pcKlinker
 * first, then a maxVctEkv band, then the life class, so the cover length depends on all three
 * inputs. The crack safety factor is 0.9 except for L100, which gets 1. GetMaximumCrackWidth
 * selects on Korrosionskanslig and then on life class, and returns null only for FogaKanslig with
 * L20. Enum values outside the listed cases throw.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

/// <summary>
/// Holds no fields, so each result depends only on the arguments passed in.
/// </summary>
public class ExposureClassXC2 : IExposureClassRule
{
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass)
    {
        // L100 is the only life class with a factor of 1 here. Values outside the three named
        // cases throw System.Exception, not the NotImplementedException used by the other methods.
        return lifeClass switch
        {
            ConcreteLifeClass.L20 => 0.9,
            ConcreteLifeClass.L50 => 0.9,
            ConcreteLifeClass.L100 => 1,
            _ => throw new System.Exception()
        };
    }
    
    /// <summary>
    /// LessThan80 uses lower band edges (0.45 and 0.5) than Atleast80 (0.5 and 0.55), so the same
    /// maxVctEkv can need more cover. For example, 0.52 with L50 gives 20 mm under LessThan80 but
    /// 15 mm under Atleast80. In either branch, values of 1 or more and NaN fall to the throwing
    /// default.
    /// </summary>
    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        // Relational patterns are tried in order and the first match wins, so each band covers
        // only values above the previous bound. For Atleast80, 0.52 skips <= 0.5 and matches <=
        // 0.55. A negative value lands in the first band.
        return pcKlinker switch
        {
            PCKlinker.Atleast80 =>
                maxVctEkv switch
                {
                    <= 0.5 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 15.Millimeters(),
                        ConcreteLifeClass.L50 => 10.Millimeters(),
                        ConcreteLifeClass.L20 => 10.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    <= 0.55 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 20.Millimeters(),
                        ConcreteLifeClass.L50 => 15.Millimeters(),
                        ConcreteLifeClass.L20 => 10.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    < 1 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 25.Millimeters(),
                        ConcreteLifeClass.L50 => 20.Millimeters(),
                        ConcreteLifeClass.L20 => 15.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    _ => throw new System.NotImplementedException()
                },
            PCKlinker.LessThan80 =>
                maxVctEkv switch
                {
                    <= 0.45 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 15.Millimeters(),
                        ConcreteLifeClass.L50 => 10.Millimeters(),
                        ConcreteLifeClass.L20 => 10.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    <= 0.5 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 20.Millimeters(),
                        ConcreteLifeClass.L50 => 15.Millimeters(),
                        ConcreteLifeClass.L20 => 10.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    < 1 => lifeClass switch
                    {
                        ConcreteLifeClass.L100 => 25.Millimeters(),
                        ConcreteLifeClass.L50 => 20.Millimeters(),
                        ConcreteLifeClass.L20 => 15.Millimeters(),
                        _ => throw new System.NotImplementedException()
                    },
                    _ => throw new System.NotImplementedException()
                },
            _ => throw new System.NotImplementedException()
        };
    }
    
    public Length? GetMaximumCrackWidth(ConcreteLifeClass lifeClass, Korrosionskanslig korrosionskanslig)
    {
        // Kanslig gives a width for every life class: 0.45, 0.40 and 0.30 mm for L20, L50 and
        // L100. FogaKanslig returns null for L20 and 0.45 or 0.40 mm for L50 and L100.
        return korrosionskanslig switch
        {
            Korrosionskanslig.Kanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => 0.45.Millimeters(),
                    ConcreteLifeClass.L50 => 0.40.Millimeters(),
                    ConcreteLifeClass.L100 => 0.30.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            Korrosionskanslig.FogaKanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => null,
                    ConcreteLifeClass.L50 => 0.45.Millimeters(),
                    ConcreteLifeClass.L100 => 0.40.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            _ => throw new System.NotImplementedException()
        };
    }
}
