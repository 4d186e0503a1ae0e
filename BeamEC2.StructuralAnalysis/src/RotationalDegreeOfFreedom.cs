using BeamEC2.StructuralAnalysis.Interfaces;

namespace BeamEC2.StructuralAnalysis;

public readonly struct RotationalDegreeOfFreedom : IDegreeOfFreedom
{
    public int Index { get; }

    /// <summary>
    /// A null stiffness, as left by the index-only constructor, means the rotation is constrained.
    /// </summary>
    public bool IsFree => RotationalStiffness is not null;

    public RotationalStiffness? RotationalStiffness { get; }

    public RotationalDegreeOfFreedom(int index)
    {
        Index = index;
    }

    public RotationalDegreeOfFreedom(int index, RotationalStiffness rotationalStiffness)
    {
        Index = index;
        RotationalStiffness = rotationalStiffness;
    }
}
