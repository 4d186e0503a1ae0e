using BeamEC2.Core.Domain.Geometry;
using SkiaSharp;

namespace BeamEC2.WPF.Controls.Skia;

public partial class SupportsSkiaDrawing
{
	/// <summary>
	/// Draws the coil of a rotational spring centred on the current origin, twice the size of its
	/// view box, in the stroke of the other support symbols.
	/// </summary>
	private void DrawRotationalSpring(SKCanvas? canvas, Support support)
	{
		const float Scale = 2f;
		using var coil = SKPath.ParseSvgPathData(CoilPathData);
		coil.Transform(SKMatrix.CreateTranslation(-CoilCentre.X, -CoilCentre.Y));
		coil.Transform(SKMatrix.CreateScale(Scale, Scale));

		using var paint = new SKPaint
		{
			IsAntialias = true,
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Black,
			StrokeWidth = 1.5f
		};
		canvas?.DrawPath(coil, paint);
	}
}
