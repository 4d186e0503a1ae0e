/*
 * Describes a load that acts at a single global position, X_Global.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface IConcentratedLoad : ILoad
{
    Length X_Global { get; }
}
