/*
 * End anchorage of a bar, either straight or bent.
 */
namespace BeamEC2.Core.Domain.Geometry.Reinforcement;

public enum EndAnchorageType
{
    Straight,
    Bent
}
