/*
 * A concentrated load whose amplitude is a single force.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface IPointLoad : IConcentratedLoad
{
    Force Amplitude { get; }
}
