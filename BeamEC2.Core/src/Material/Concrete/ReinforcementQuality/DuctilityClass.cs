/*
 * Reinforcement ductility classes A, B and C.
 */
namespace BeamEC2.Core.Material.Concrete.ReinforcementQuality;

public enum DuctilityClass
{
    A,
    B,
    C
}
