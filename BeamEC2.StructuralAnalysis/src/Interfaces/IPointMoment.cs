/*
 * A concentrated load whose amplitude is a single torque.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface IPointMoment : IConcentratedLoad
{
    Torque Amplitude { get; }
}
