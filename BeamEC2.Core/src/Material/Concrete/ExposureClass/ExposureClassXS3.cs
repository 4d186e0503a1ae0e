/*
 * Lookup tables for exposure class XS3, keyed by ConcreteLifeClass: a crack safety factor, a
 * minimum durability cover chosen by maxVctEkv band, and a maximum crack width chosen by
 * Korrosionskanslig. In every method, life class values other than L20, L50 and L100 throw.
 */
using BeamEC2.Core.Material.Concrete.ExposureClass.Enums;
using BeamEC2.Utilities.Extensions;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ExposureClass;

public class ExposureClassXS3 : IExposureClassRule
{
    /// <summary>
    /// The factor grows with the life class: 1.2, 1.5, 1.8. Any other value throws a bare Exception
    /// rather than NotImplementedException.
    /// </summary>
    public double GetCrackSafetyFactor(ConcreteLifeClass lifeClass)
    {
        switch (lifeClass)
        {
            case ConcreteLifeClass.L20:
                return 1.2;
            case ConcreteLifeClass.L50:
                return 1.5;
            case ConcreteLifeClass.L100:
                return 1.8;
            default:
                throw new Exception();
        }
    }

    public Length c_min_dur(ConcreteLifeClass lifeClass, PCKlinker pcKlinker, double maxVctEkv)
    {
        // Band one covers maxVctEkv ≤ 0.35, including zero and negative values; e.g. 0.35 with
        // L100 gives 40 mm.
        if(maxVctEkv is <= 0.35)
        {
            switch (lifeClass)
            {
                case ConcreteLifeClass.L100:
                    return 40.Millimeters();
                case ConcreteLifeClass.L50:
                    return 30.Millimeters();
                case ConcreteLifeClass.L20:
                    return 25.Millimeters();
                default:
                    throw new NotImplementedException();
            }
        }
        else if(maxVctEkv is < 1)
        {
            switch (lifeClass)
            {
                case ConcreteLifeClass.L100:
                    return 45.Millimeters();
                case ConcreteLifeClass.L50:
                    return 35.Millimeters();
                case ConcreteLifeClass.L20:
                    return 25.Millimeters();
                default:
                    throw new NotImplementedException();
            }
        }
        else
        {
            // Values of 1 or more land here, and so does NaN, because it fails both comparisons.
            throw new NotImplementedException();
        }
    }

    public Length? GetMaximumCrackWidth(ConcreteLifeClass lifeClass, Korrosionskanslig korrosionskanslig)
    {
        // Kanslig limits are one step tighter than FogaKanslig for each life class, e.g. L50 gives
        // 0.15 mm against 0.2 mm. Although the result type is nullable, every path returns a width
        // or throws.
        switch (korrosionskanslig)
        {
            case Korrosionskanslig.Kanslig:
                switch (lifeClass)
                {
                    case ConcreteLifeClass.L20:
                        return 0.2.Millimeters();
                    case ConcreteLifeClass.L50:
                        return 0.15.Millimeters();
                    case ConcreteLifeClass.L100:
                        return 0.1.Millimeters();
                    default:
                        throw new NotImplementedException();
                }
            case Korrosionskanslig.FogaKanslig:
                switch (lifeClass)
                {
                    case ConcreteLifeClass.L20:
                        return 0.3.Millimeters();
                    case ConcreteLifeClass.L50:
                        return 0.2.Millimeters();
                    case ConcreteLifeClass.L100:
                        return 0.15.Millimeters();
                    default:
                        throw new NotImplementedException();
                }
            default:
                throw new NotImplementedException();
        }
    }
}
