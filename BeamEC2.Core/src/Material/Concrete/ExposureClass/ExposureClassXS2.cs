/*
 * Gives one exposure class's lookups through IExposureClassRule: a crack safety factor and maximum
 * crack width keyed by life class, and a minimum cover length keyed by a three-band split of
 * maxVctEkv and then by life class. The class is stateless and its methods do not depend on one
 * another. Lookups are nested switch expressions; unlisted enum values and numbers at or past the
 * last band throw instead of falling back to a default.
 */
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXS2 : IExposureClassRule
{
    /// <summary>
    /// Identical to the XD1, XD2 and XS1 factors: 1.0, 1.2 and 1.5 for L20, L50 and L100, with a
    /// plain Exception for anything else.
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
    /// Bands are tried in order: up to 0.35, up to 0.4, below 1.0. For example 0.5 with L100 skips
    /// both lower arms and yields 50 mm, the largest cover in these classes, while 0.4 with L50
    /// yields 35 mm. L20 stays at 25 mm in the first two bands. Values of 1.0 or more, and NaN,
    /// throw NotImplementedException.
    /// </summary>
    public Length c_min_dur(Enums.ConcreteLifeClass lifeClass, Enums.PCKlinker pcKlinker, double maxVctEkv) =>
        maxVctEkv switch
        {
            <= 0.35 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 40.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 30.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 25.Millimeters(),
                _ => throw new NotImplementedException()
            },
            <= 0.4 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 45.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 35.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 25.Millimeters(),
                _ => throw new NotImplementedException()
            },
            < 1.0 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 50.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 40.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 30.Millimeters(),
                _ => throw new NotImplementedException()
            },
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// Limits equal those of ExposureClassXS1, with Kanslig stricter in each life class. Every arm
    /// gives a length or throws, so the nullable result is never null here.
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
