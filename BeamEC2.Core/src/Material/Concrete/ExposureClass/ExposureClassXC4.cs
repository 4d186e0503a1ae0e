/*
 * Supplies the IExposureClassRule tables for XC4. All three methods hold the same values as
 * ExposureClassXC3, case for case, in a separate class. c_min_dur selects on pcKlinker, then on a
 * maxVctEkv band, then on life class. GetMaximumCrackWidth selects on Korrosionskanslig and then
 * on life class. Unlisted enum values throw.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

/// <summary>
/// Holds no fields, so one instance gives the same answer for the same arguments on every call.
/// </summary>
public class ExposureClassXC4 : IExposureClassRule
{
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass)
    {
        // L100 gets 1.2 and the shorter lives get 1. Any other value throws System.Exception.
        return lifeClass switch
        {
            ConcreteLifeClass.L20 => 1,
            ConcreteLifeClass.L50 => 1,
            ConcreteLifeClass.L100 => 1.2,
            _ => throw new System.Exception()
        };
    }
    
    /// <summary>
    /// The two pcKlinker branches share cover lengths and differ only at the first band edge: 0.5
    /// for Atleast80 and 0.45 for LessThan80. So 0.47 with L100 gives 20 mm under Atleast80 but 25
    /// mm under LessThan80. Values of 1 or more, and NaN, reach the throwing default.
    /// </summary>
    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        return pcKlinker switch
        {
            PCKlinker.Atleast80 =>
                maxVctEkv switch
                {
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
            PCKlinker.LessThan80 =>
                maxVctEkv switch
                {
                    <= 0.45 => lifeClass switch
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
        // Kanslig always returns a width: 0.40, 0.30 or 0.20 mm from L20 to L100. FogaKanslig
        // returns null for L20, so callers must handle a missing value there.
        return korrosionskanslig switch
        {
            Korrosionskanslig.Kanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => 0.40.Millimeters(),
                    ConcreteLifeClass.L50 => 0.30.Millimeters(),
                    ConcreteLifeClass.L100 => 0.20.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            Korrosionskanslig.FogaKanslig =>
                lifeClass switch
                {
                    ConcreteLifeClass.L20 => null,
                    ConcreteLifeClass.L50 => 0.40.Millimeters(),
                    ConcreteLifeClass.L100 => 0.30.Millimeters(),
                    _ => throw new System.NotImplementedException()
                },
            _ => throw new System.NotImplementedException()
        };
    }
}
