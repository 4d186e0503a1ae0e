/*
 * Implements IExposureClassRule with fixed answers: a crack safety factor of 0.9 for each of the
 * three named life classes, a zero c_min_dur and a null maximum crack width for any arguments.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassX0 : IExposureClassRule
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
    
    /// <summary>
    /// All three arguments are ignored, so callers get zero for every combination.
    /// </summary>
    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        return Length.Zero;
    }
    
    public Length? GetMaximumCrackWidth(ConcreteLifeClass lifeClass, Korrosionskanslig korrosionskanslig)
    {
        return null;
    }
}
