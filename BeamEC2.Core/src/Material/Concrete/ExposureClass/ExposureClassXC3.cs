/*
 * Supplies the IExposureClassRule tables for XC3. c_min_dur selects on pcKlinker, then on a
 * maxVctEkv band, then on life class. Each pcKlinker branch has only two bands, and both branches
 * give the same lengths, differing only in where the first band ends. Crack safety factors are 1
 * for L20 and L50 and 1.2 for L100. GetMaximumCrackWidth returns null only for FogaKanslig with
 * L20.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

/// <summary>
/// Holds no fields, so results depend only on the arguments.
/// </summary>
public class ExposureClassXC3 : IExposureClassRule
{
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass)
    {
        // Other life class values throw System.Exception, not the NotImplementedException used by
        // the other methods.
        return lifeClass switch
        {
            ConcreteLifeClass.L20 => 1,
            ConcreteLifeClass.L50 => 1,
            ConcreteLifeClass.L100 => 1.2,
            _ => throw new System.Exception()
        };
    }
    
    /// <summary>
    /// Example: maxVctEkv 0.48 with L50 falls in the first band for Atleast80 and gives 15 mm.
    /// Under LessThan80, whose first band ends at 0.45, the same value falls in the second band and
    /// gives 20 mm. Values of 1 or more, and NaN, fail every relational pattern and throw.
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
        // Widths shrink as the life class lengthens. Kanslig gives 0.40, 0.30 and 0.20 mm for L20,
        // L50 and L100, and FogaKanslig gives null, 0.40 and 0.30 mm. Any other enum value throws.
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
