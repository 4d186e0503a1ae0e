/*
 * Queries shear, moment, inclination and deflection at a global position, and support reactions at
 * a node, for one load set.
 */
using BeamEC2.Utilities;
using UnitsNet;

namespace BeamEC2.StructuralAnalysis.Interfaces;

public interface ILoadSetCalculation
{
    Force GetShearForce(XKey xGlobal);
    Torque GetMoment(XKey xGlobal);
    Angle GetInclination(XKey xGlobal);
    Length GetDeflection(XKey xGlobal);
    Force GetReactionForce(Node node);
    Torque GetReactionMoment(Node node);
}
