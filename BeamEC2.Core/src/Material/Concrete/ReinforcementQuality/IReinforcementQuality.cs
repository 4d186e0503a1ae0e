/*
 * Reinforcement grade with its yield strength fyk and modulus Es. The ductility class may be null.
 */
using BeamEC2.Utilities.Helpers;
using UnitsNet;

namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;

public interface IReinforcementQuality
{
    string Name { get; }
    Pressure fyk { get; }
    Pressure Es { get; }
    DuctilityClass? DuctilityClass { get; }
}
