/*
 * Defines the vertical and rotational nodal degrees of freedom, each carrying an index, a free
 * flag and a spring stiffness.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public record TranslationalDegreeOfFreedom(
    int Index,
    bool IsFree,
    ForcePerLength SpringStiffness) : IDegreeOfFreedom;

public record RotationalDegreeOfFreedom(
    int Index,
    bool IsFree,
    RotationalStiffness RotationalStiffness) : IDegreeOfFreedom;
