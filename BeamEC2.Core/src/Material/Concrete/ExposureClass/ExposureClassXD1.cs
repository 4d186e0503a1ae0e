/*
 * Supplies one exposure class's table values through IExposureClassRule: a crack safety factor and
 * a maximum crack width picked by life class, and a minimum cover length picked first by the
 * maxVctEkv band and then by life class. No state is kept, so calls may come in any order. Every
 * lookup is a nested switch expression, and an unlisted enum value or out-of-band number throws
 * instead of falling back to a default.
 */
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXD1 : IExposureClassRule
{
    /// <summary>
    /// The factor rises with life class, 1.0 for L20 to 1.5 for L100; any other value throws a
    /// plain Exception rather than the NotImplementedException used by the other lookups.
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
    /// Arms are tested top to bottom, so exactly 0.4 lands in the lower band; for example 0.45 with
    /// L50 fails the first arm, matches &lt; 1.0 and yields 25 mm. L20 gives 15 mm in both bands.
    /// Values of 1.0 or more throw, and so does NaN, which fails every comparison.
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
    /// Kanslig gives the tighter limit in each life class, e.g. 0.2 mm against 0.3 mm for
    /// FogaKanslig at L50. Each arm returns a length or throws, so the nullable result is never
    /// null here.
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
