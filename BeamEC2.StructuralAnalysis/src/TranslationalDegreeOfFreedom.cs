using BeamEC2.StructuralAnalysis.Interfaces;

namespace BeamEC2.StructuralAnalysis;

/// <summary>
/// Vertical DOF at a node; Index addresses the global load and stiffness vectors.
/// </summary>
public readonly struct TranslationalDegreeOfFreedom : IDegreeOfFreedom
{
    public int Index { get; }

    /// <summary>
    /// Return true if this DOF is a free support without prescribed displacement.
    /// </summary>
    public bool IsFree => TranslationalStiffness is not null;

    /// <summary>
    /// Discrete translation stiffness of this support or 'null' if support is constrained.
    /// </summary>
    public TranslationalStiffness? TranslationalStiffness { get; }

    /// <summary>
    /// Without a stiffness the DOF is constrained, so IsFree is false.
    /// </summary>
    public TranslationalDegreeOfFreedom(int index)
    {
        Index = index;
    }

    public TranslationalDegreeOfFreedom(int index, TranslationalStiffness translationalStiffness)
    {
        Index = index;
        TranslationalStiffness = translationalStiffness;
    }
}
