/*
 * Describes a dimension line between two section points. It precomputes the line's unit direction,
 * a normalized perpendicular from the extension method, and its angle in degrees, and carries a
 * nesting level.
 */
using System.Numerics;
using BeamEC2.WPF.Extensions;

namespace BeamEC2.WPF.ViewModels.Reinforcement;

public readonly struct AnnotationLine
{
    public AnnotationLine(CSPoint p1, CSPoint p2, int level = 0)
    {
        P1 = p1;
        P2 = p2;
        Level = level;
        XDirection = Vector2.Normalize(new Vector2(P2.X - P1.X, P2.Y - P1.Y));
        YDirection = Vector2.Normalize(Vector2Extensions.PerpendicularClockwise(XDirection));
        // The % operator keeps the sign of atan2, so the angle lies between -180 and 180. A line
        // from (0,h) down to (0,0) gives -90, and a leftward line gives 0.
        Angle = (float)((180d / Math.PI) * Math.Atan2(XDirection.Y, XDirection.X) % 180.0);
    }

    public CSPoint P1 { get; }
    public CSPoint P2 { get; }
    public Vector2 XDirection { get; }
    public Vector2 YDirection { get; }
    public float Angle { get; }
    public int Level { get; }
}
