/*
 * Rules that depend on exposure class. Given the life class, the rules return a crack safety
 * factor, a minimum durability cover and, where one applies, a maximum crack width that may be
 * null.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public interface IExposureClassRule
{
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass);

    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv);

    public System.Nullable<Length> GetMaximumCrackWidth(ConcreteLifeClass lifeClass, Korrosionskanslig korrosionskanslig);
}
