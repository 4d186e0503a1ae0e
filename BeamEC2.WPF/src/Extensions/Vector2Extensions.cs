/*
 * DrawLine adds a separate segment to a path. The perpendicular methods turn a vector a quarter
 * turn either way: (1, 0) becomes (0, -1) and (0, 1) respectively.
 */
using System.Numerics;
using SkiaSharp;

namespace BeamEC2.WPF.Extensions;

public static class Vector2Extensions
{
	public static void DrawLine(this SKPath path, float x0, float y0, float x1, float y1)
	{
		path.MoveTo(x0, y0);
		path.LineTo(x1, y1);
	}

	public static Vector2 PerpendicularClockwise(this Vector2 vector2)
	{
		return new Vector2(vector2.Y, -vector2.X);
	}

	public static Vector2 PerpendicularCounterClockwise(this Vector2 vector2)
	{
		return new Vector2(-vector2.Y, vector2.X);
	}
}
