/*
 * Describes a load spread between two global positions, X0_Global and X1_Global.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface IDistributedLoad : ILoad
{
    Length X0_Global { get; }
    Length X1_Global { get; }
}
