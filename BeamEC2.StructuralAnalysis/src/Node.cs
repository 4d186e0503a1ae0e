/*
 * Holds a position along the beam and its vertical and rotational DOFs, whose Index values select
 * entries in global vectors such as the joint load vector.
 */
using UnitsNet;

namespace BeamEC2.StructuralAnalysis;

public class Node
{
    public Node(Length x, TranslationalDegreeOfFreedom verticalDof, RotationalDegreeOfFreedom rotationalDof)
    {
        X = x;
        VerticalDof = verticalDof;
        RotationalDof = rotationalDof;
    }

    public Length X { get; }

    public TranslationalDegreeOfFreedom VerticalDof { get; }

    public RotationalDegreeOfFreedom RotationalDof { get; }

    public override string ToString()
    {
        return $"Node - x={X.Millimeters} mm.";
    }
}
