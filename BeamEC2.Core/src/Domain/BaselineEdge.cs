/*
 * Chooses whether the flat bottom or the flat top edge is the baseline.
 */
namespace BeamEC2.Core.Domain;

public enum BaselineEdge
{
    BottomFlat,
    TopFlat
}
