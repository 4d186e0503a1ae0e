/*
 * Gives one exposure class's lookups through IExposureClassRule: a crack safety factor and maximum
 * crack width keyed by life class, and a minimum cover length keyed by a three-band split of
 * maxVctEkv and then by life class. The class is stateless, so its methods are independent and may
 * be called in any order. Lookups are nested switch expressions; unlisted enum values and
 * out-of-range numbers throw rather than return a default.
 */
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXD2 : IExposureClassRule
{
    /// <summary>
    /// Same scale as ExposureClassXD1: 1.0, 1.2 and 1.5 for L20, L50 and L100; anything else throws
    /// a plain Exception.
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
    /// Three bands are checked in order: up to 0.35, up to 0.4, then below 1.0. For example 0.38
    /// with L100 misses the first arm and yields 35 mm, while 0.5 with L100 reaches the last band
    /// and yields 40 mm. L20 stays at 20 mm across the first two bands. Values of 1.0 or more, and
    /// NaN, throw.
    /// </summary>
    public Length c_min_dur(Enums.ConcreteLifeClass lifeClass, Enums.PCKlinker pcKlinker, double maxVctEkv) =>
        maxVctEkv switch
        {
            <= 0.35 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 30.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 25.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 20.Millimeters(),
                _ => throw new NotImplementedException()
            },
            <= 0.4 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 35.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 30.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 20.Millimeters(),
                _ => throw new NotImplementedException()
            },
            < 1.0 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 40.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 30.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 25.Millimeters(),
                _ => throw new NotImplementedException()
            },
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// Limits are identical to ExposureClassXD1; Kanslig is the stricter column. No arm returns
    /// null, so callers only see a length or an exception.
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
