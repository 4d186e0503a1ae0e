/*
 * Exposes a degree of freedom's global index and whether it is free.
 */
namespace BeamEC2.StructuralAnalysis;

public interface IDegreeOfFreedom
{
    int Index { get; }
    bool IsFree { get; }
}
