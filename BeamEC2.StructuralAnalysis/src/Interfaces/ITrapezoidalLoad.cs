/*
 * A distributed load defined by two force-per-length amplitudes, AmplitudeQ0 and AmplitudeQ1.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface ITrapezoidalLoad : IDistributedLoad
{
    ForcePerLength AmplitudeQ0 { get; }
    ForcePerLength AmplitudeQ1 { get; }
}
