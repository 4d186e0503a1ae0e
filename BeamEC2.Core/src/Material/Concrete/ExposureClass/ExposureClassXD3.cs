/*
 * Provides the lookups for one exposure class through IExposureClassRule: crack safety factor and
 * maximum crack width by life class, and minimum cover by a two-band split of maxVctEkv and then
 * by life class. Nothing is stored between calls. Every table is a nested switch expression that
 * throws on unlisted inputs.
 */
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXD3 : IExposureClassRule
{
    /// <summary>
    /// Each factor is one step above the other classes shown, 1.2, 1.5 and 1.8 for L20, L50 and
    /// L100; other values throw a plain Exception.
    /// </summary>
    public double GetCrackSafetyFactor(Enums.ConcreteLifeClass lifeClass)
        => lifeClass switch
        {
            Enums.ConcreteLifeClass.L20 => 1.2,
            Enums.ConcreteLifeClass.L50 => 1.5,
            Enums.ConcreteLifeClass.L100 => 1.8,
            _ => throw new Exception()
        };

    /// <summary>
    /// Only two bands exist here, so 0.4 falls past the 0.35 cutoff into the &lt; 1.0 arm; with L50
    /// that yields 35 mm instead of 30 mm. L20 is 25 mm in both bands. Values of 1.0 or more, and
    /// NaN, throw NotImplementedException.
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
            < 1.0 => lifeClass switch
            {
                Enums.ConcreteLifeClass.L100 => 45.Millimeters(),
                Enums.ConcreteLifeClass.L50 => 35.Millimeters(),
                Enums.ConcreteLifeClass.L20 => 25.Millimeters(),
                _ => throw new NotImplementedException()
            },
            _ => throw new NotImplementedException()
        };

    /// <summary>
    /// Widths are tighter than in the other classes shown, down to 0.1 mm for Kanslig at L100
    /// against 0.15 mm for FogaKanslig. Every arm returns a length or throws, never null.
    /// </summary>
    public Length? GetMaximumCrackWidth(Enums.ConcreteLifeClass lifeClass, Enums.Korrosionskanslig korrosionskanslig)
        => korrosionskanslig switch
        {
            Enums.Korrosionskanslig.Kanslig =>
                lifeClass switch
                {
                    Enums.ConcreteLifeClass.L20 => 0.2.Millimeters(),
                    Enums.ConcreteLifeClass.L50 => 0.15.Millimeters(),
                    Enums.ConcreteLifeClass.L100 => 0.1.Millimeters(),
                    _ => throw new NotImplementedException()
                },
            Enums.Korrosionskanslig.FogaKanslig =>
                lifeClass switch
                {
                    Enums.ConcreteLifeClass.L20 => 0.3.Millimeters(),
                    Enums.ConcreteLifeClass.L50 => 0.2.Millimeters(),
                    Enums.ConcreteLifeClass.L100 => 0.15.Millimeters(),
                    _ => throw new NotImplementedException()
                },
            _ => throw new NotImplementedException()
        };
}
