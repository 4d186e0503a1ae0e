/*
 * A distributed load defined by a single force-per-length amplitude.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface IUniformLoad : IDistributedLoad
{
    ForcePerLength Amplitude { get; }
}
