/*
 * Returns one exposure class's values through IExposureClassRule: crack safety factor and maximum
 * crack width by life class, and minimum cover by maxVctEkv band then life class. The class holds
 * no state, so its methods can run in any order on any instance. Each table is a nested switch
 * expression that throws on inputs it does not list; every value matches ExposureClassXD1, so a
 * change to one table leaves the two out of step unless both are edited.
 */
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXS1 : IExposureClassRule
{
    /// <summary>
    /// Scale runs 1.0, 1.2, 1.5 from L20 to L100; other enum values throw a plain Exception.
    /// </summary>
    public double GetCrackSafetyFactor(Enums.ConcreteLifeClass lifeClass)
        => lifeClass switch
        {
            Enums.ConcreteLifeClass.L20 => 1.0,
            Enums.ConcreteLifeClass.L50 => 1.2,
            Enums.ConcreteLifeClass.L100 => 1.5,
            _ => throw new Exception()
        };

    /// <summary>
    /// Arms match in order, so 0.4 itself takes the first band. For instance 0.6 with L100 yields
    /// 30 mm, 0.3 with L100 yields 25 mm, and L20 gives 15 mm either way. At 1.0 or above, or for
    /// NaN, the last arm throws.
    /// </summary>
    public Length c_min_dur(Enums.ConcreteLifeClass lifeClass, Enums.PCKlinker pcKlinker, double maxVctEkv) =>
        maxVctEkv switch
        {
            <= 0.4 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 25.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 20.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 15.Millimeters(),
                _ => throw new NotImplementedException()
            },
            < 1.0 =>
                lifeClass switch
                {
                    Enums.ConcreteLifeClass.L100 => 30.Millimeters(),
                    Enums.ConcreteLifeClass.L50 => 25.Millimeters(),
                    Enums.ConcreteLifeClass.L20 => 15.Millimeters(),
                    _ => throw new NotImplementedException()
                },
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// Kanslig gives the smaller width in every life class, e.g. 0.15 mm against 0.2 mm at L100. No
    /// arm yields null.
    /// </summary>
    public Length? GetMaximumCrackWidth(Enums.ConcreteLifeClass lifeClass, Enums.Korrosionskanslig korrosionskanslig)
        => korrosionskanslig switch
        {
            Enums.Korrosionskanslig.Kanslig =>
                lifeClass switch
                {
                    Enums.ConcreteLifeClass.L20 => 0.3.Millimeters(),
                    Enums.ConcreteLifeClass.L50 => 0.2.Millimeters(),
                    Enums.ConcreteLifeClass.L100 => 0.15.Millimeters(),
                    _ => throw new NotImplementedException()
                },
            Enums.Korrosionskanslig.FogaKanslig =>
                lifeClass switch
                {
                    Enums.ConcreteLifeClass.L20 => 0.4.Millimeters(),
                    Enums.ConcreteLifeClass.L50 => 0.3.Millimeters(),
                    Enums.ConcreteLifeClass.L100 => 0.2.Millimeters(),
                    _ => throw new NotImplementedException()
                },
            _ => throw new NotImplementedException()
        };
}
