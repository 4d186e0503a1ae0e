/*
 * Position of a support along the beam: left, middle or right.
 */
namespace BeamEC2.Core.Domain.Geometry;

#pragma warning disable CS1591
public enum SupportLocation
{
    Left,
    Middle,
    Right,
}
#pragma warning restore CS1591
