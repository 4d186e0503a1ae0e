using System;
using System.Collections.Generic;
using System.Reflection;

using BeamEC2.Core.Domain.Geometry;
using BeamEC2.WPF.Controls.Skia;
using BeamEC2.WPF.Extensions;

using SkiaSharp;

using Svg.Skia;

using UnitsNet.Units;

using WPF = System.Windows.Media;

namespace BeamEC2.WPF.Controls.Skia;

public partial class SupportsSkiaDrawing : SkiaDrawingBase
{
	private readonly IReadOnlyCollection<Support> _supports;
	private readonly float _beamHeight;

	private readonly IReadOnlyDictionary<Support, float>? _beamBottomOffsets;
	private readonly IReadOnlyDictionary<Support, float>? _sectionHeights;

	private readonly bool _isSingleSupportDrawing;
	private float _symbolY;

	/// <summary>
	/// Depth of the pier below the beam in millimetres; it is multiplied by the scale before it is
	/// used on the canvas.
	/// </summary>
	internal const float PierDepth = 120f;

	private SKCanvas? _canvas;
	private float _scale;

	public SupportsSkiaDrawing(IReadOnlyCollection<Support> supports, SkiaDrawingManager? drawingManager, float beamHeight,
		bool isSingleSupportDrawing = false,
		IReadOnlyDictionary<Support, float>? beamBottomOffsets = null,
		IReadOnlyDictionary<Support, float>? sectionHeights = null)
		: base(null)
	{
		_supports = supports;
		_beamHeight = beamHeight;
		_beamBottomOffsets = beamBottomOffsets;
		_sectionHeights = sectionHeights;
		_isSingleSupportDrawing = isSingleSupportDrawing;

		if (drawingManager is not null)
			DrawingManager = drawingManager;
	}

	/// <summary>
	/// The resource name must match the embedded resource namespace and file name exactly. A
	/// missing resource gives a null stream, which fails in Load.
	/// </summary>
	private static Svg.Skia.SKSvg LoadSvg(string name)
	{
		var svg = new Svg.Skia.SKSvg();
		using var stream = Assembly.GetExecutingAssembly()
			.GetManifestResourceStream($"ZalroNo.Beam.WPF.Resources.SVG_Images.Supports.{name}.svg")!;
		svg.Load(stream);
		return svg;
	}

	/// <summary>
	/// Loaded once per process and shared by all instances. Right-hand supports reuse the left SVGs
	/// and are mirrored when drawn.
	/// </summary>
	private static readonly Svg.Skia.SKSvg _leftFixedSupportSvg    = LoadSvg("Left - FixedSupport");
	private static readonly Svg.Skia.SKSvg _leftSimpleSupportSvg  = LoadSvg("Left - SimpleSupport");
	private static readonly Svg.Skia.SKSvg _leftSpringSupportSvg  = LoadSvg("Left - SpringSupport");
	private static readonly Svg.Skia.SKSvg _middleSimpleSupportSvg = LoadSvg("Middle - SimpleSupport");
	private static readonly Svg.Skia.SKSvg _middleSpringSupportSvg = LoadSvg("Middle - SpringSupport");
	private static readonly Svg.Skia.SKSvg _middleHingeSupportSvg  = LoadSvg("Middle - HingeSupport");
	private void DrawFixedSupport( Support support )
	{
		// The hatching pitch is about one stroke every 4.8 px.
		const float PixelsPer10mm = 4.8f;

		var position = support.SupportLocation;
		float x = SymbolX(support);
		float y = _symbolY;
		// Spans the section height plus padding, and twice the symbol offset when the symbol hangs
		// off the outer face; it is fixed at 48 px when no beam height is set.
		float h = _beamHeight > 0 ? 24 + _scale * SectionHeight(support) + 2 * SymbolY(support) : 48;

		var outerSurface = new SKPath();
		var hatching = new SKPath();

		outerSurface.DrawLine(10.5f, 0f, 10.5f, h);

		int divisions = ( int ) (h / PixelsPer10mm);
		// Dividing by divisions - 2 stretches the pitch so the strokes overrun h, and the clip
		// below trims them. With h of 48, divisions is 10 and dy is 6.
		float dy = h / (divisions - 2);
		float baseOffset = 0f;

		for (int i = 0; i < divisions; i++)
		{
			hatching.DrawLine(0f, baseOffset - 10f, 10f, baseOffset);
			baseOffset = baseOffset + dy;
		}

		const float StrokeWidth = 1.5f;

		// Centres the wall vertically on the beam section.
		float dY = -0.5f * h - _scale * 0.5f * SectionHeight(support);

		_canvas?.Save();

		if (position == SupportLocation.Right)
		{
			_canvas?.Translate(-1.5f, dY);
			// Mirrors the wall about x = 6 so right-hand supports hatch outward.
			_canvas?.Scale(-1, 1f, 6f, 0.5f * h);
		}
		else
		{
			_canvas?.Translate(-10.5f, dY);
		}

		_canvas?.DrawPath(outerSurface, new SKPaint
		{
			IsAntialias  = true,
			Style        = SKPaintStyle.Stroke,
			StrokeCap    = SKStrokeCap.Square,
			Color        = SKColors.Black,
			StrokeWidth  = StrokeWidth
		});

		// Clipping comes after the outer surface is drawn and before the hatching, so only the
		// hatch strokes are trimmed to the wall strip.
		_canvas?.ClipRect(new SKRect(-1, 0f, 13f, h), SKClipOperation.Intersect);

		_canvas?.DrawPath(hatching, new SKPaint
		{
			IsAntialias  = true,
			Style        = SKPaintStyle.Stroke,
			StrokeCap    = SKStrokeCap.Round,
			Color        = SKColors.Black,
			StrokeWidth  = StrokeWidth
		});

		_canvas?.Restore();

		if (position == SupportLocation.Right)
			DrawingManager.AddAnnotation(new SKRect(x, y + dY, x + 12, y + dY + h));
		else
			DrawingManager.AddAnnotation(new SKRect(x - 12, y + dY, x, y + dY + h));
	}

	/// <summary>
	/// The drawing state is saved and restored for each support so that one support's translations
	/// never leak into the next.
	/// </summary>
	internal override void DrawImpl(SKCanvas canvas, float scale)
	{
		_canvas = canvas;
		_scale = scale;

		foreach (var support in _supports)
		{
			canvas?.Save();
			DrawBeamLine(canvas, support);

			if (!_isSingleSupportDrawing)
			{
				float bottomOffset = _beamBottomOffsets is not null
				                     && _beamBottomOffsets.TryGetValue(support, out float oH)
					? -_scale * oH : 0f;

				// End springs take their own path, with a translational and an optional rotational
				// spring, and skip the normal shape.
				if (support.SupportType == SupportType.Spring && support.SupportLocation != SupportLocation.Middle)
				{
					DrawEndSpring(canvas, support, bottomOffset);
					canvas?.Restore();
					continue;
				}

				if (ShouldDrawPlatform(support) && HangsOffOuterFace(support))
				{
					// With no beam height the pedestal is drawn here. Otherwise the pier is not
					// drawn here and only the symbol is offset.
					if (_beamHeight <= 0)
					{
						canvas?.Save();
						DrawSupportPlatform(canvas, support);
						canvas?.Restore();
					}

					_symbolY = bottomOffset + SymbolY(support);
					canvas?.Translate(SymbolX(support), _symbolY);
				}
				else if (ShouldDrawPlatform(support))
				{
					float platformHeight = _beamHeight > 0
						? _scale * PierDepth
						: _scale * 80;

					if (_beamHeight > 0)
					{
						_symbolY = bottomOffset + platformHeight;
						canvas?.Translate(GetXPosition(support), _symbolY);
					}
					else
					{
						float offsetY = DrawSupportPlatform(canvas, support);
						canvas?.Translate(GetXPosition(support), offsetY);
						// The stroke width is added so the symbol sits below the platform's top
						// stroke.
						_symbolY = offsetY + Paints.SpanStrokePaint.StrokeWidth;
					}
				}
				else
				{
					// No platform: the shape is positioned exactly at the support location.
					_symbolY = bottomOffset;
					canvas?.Translate(GetXPosition(support), _symbolY);
				}
			}
			else
			{
				_symbolY = 0f;
			}

			DrawSupportShape(canvas, support);
			canvas?.Restore();
		}
	}

	/// <summary>
	/// Draws an end support: a translational elastic spring under the beam end, plus a
	/// rotational spring when a rotational stiffness is defined.
	/// </summary>
	private void DrawEndSpring(SKCanvas canvas, Support support, float bottomOffset)
	{
		if (support.TranslationalStiffness > UnitsNet.ForcePerLength.Zero)
        {
			canvas?.Save();

			if (ShouldDrawPlatform(support) && _beamHeight <= 0)
			{
				float offsetY = DrawSupportPlatform(canvas, support);
				canvas?.Translate(GetXPosition(support), offsetY);
				_symbolY = offsetY + Paints.SpanStrokePaint.StrokeWidth;
			}
			else
			{
				_symbolY = bottomOffset + (ShouldDrawPlatform(support) ? _scale * PierDepth : 0f);
				canvas?.Translate(GetXPosition(support), _symbolY);
			}

			// The translational spring is drawn as a middle spring so it stands upright under the
			// end instead of hanging off the face.
			DrawSupportShape(canvas, new Support(support.X, SupportType.Spring, SupportLocation.Middle));
			canvas?.Restore();
		}

		if (support.RotationalStiffness > UnitsNet.RotationalStiffness.Zero)
        {
			canvas?.Save();
			_symbolY = bottomOffset + SymbolY(support);
			canvas?.Translate(SymbolX(support), _symbolY);
			DrawRotationalSpring(canvas, support);
			canvas?.Restore();
		}
	}

	private float GetXPosition( Support support )
	{
		return _isSingleSupportDrawing ? 0f : _scale * (float) support.X.Millimeters;
	}

	/// <summary>
	/// X position of the support symbol, shifted to the support's own outer
	/// fiber when the symbol hangs off the outer face.
	/// </summary>
	private float SymbolX( Support support )
		=> GetXPosition(support)
		   + (ShouldDrawPlatform(support) && HangsOffOuterFace(support) ? OuterFaceOffset(support, _scale) : 0f);

	/// <summary>
	/// Y offset of the support symbol when it hangs off the outer face:
	/// its center is moved down by half the pier depth.
	/// 0 at zero beam height.
	/// </summary>
	private float SymbolY( Support support )
		=> _beamHeight > 0 && ShouldDrawPlatform(support) && HangsOffOuterFace(support)
			? 0.5f * _scale * PierDepth : 0f;

	/// <summary>
	/// Falls back to the overall beam height when no height is given for this support.
	/// </summary>
	private float SectionHeight( Support support )
		=> _sectionHeights is not null && _sectionHeights.TryGetValue(support, out float hi) ? hi : _beamHeight;

	/// <summary>
	/// Y (in support frame coordinates) of the middle of the support's outer face.
	/// </summary>
	internal float OuterFaceMidY( Support support )
	{
		float offset = _beamBottomOffsets is not null && _beamBottomOffsets.TryGetValue(support, out float bh) ? bh : 0f;
		// This value is in millimetres and not scaled, unlike SymbolY, which already includes the
		// scale.
		return -offset - 0.5f * SectionHeight(support) + (_beamHeight > 0 && ShouldDrawPlatform(support) && HangsOffOuterFace(support) ? PierDepth / 2 : 0f);
	}

	private bool ShouldDrawPlatform( Support support ) => !_isSingleSupportDrawing && DrawsWidth(support);

	/// <summary>
	/// True when the support draws a platform and pedestal for the configured width.
	/// False for zero or negative width, for ideal springs (zero translational
	/// stiffness) and for hinges and line supports that are not in the middle.
	/// </summary>
	internal static bool DrawsWidth( Support support )
	{
		// Worked case: an elastic support with zero translational stiffness gives false whatever
		// its width.
		return support.Width > UnitsNet.Length.Zero &&
		       (support.SupportType != SupportType.Spring || support.TranslationalStiffness > UnitsNet.ForcePerLength.Zero) &&
		       (support.SupportLocation == SupportLocation.Middle || support.SupportType is not (SupportType.Hinge or SupportType.Free));
	}

	private static bool HangsOffOuterFace( Support support )
	{
		return support.SupportLocation != SupportLocation.Middle
		       && support.SupportType is SupportType.Fixed or SupportType.Spring;
	}

	/// <summary>
	/// Horizontal distance from the beam center line to the outer face on the
	/// support's side, in canvas units, for DrawsWidth supports. 0 if the
	/// support draws no width or sits in the middle.
	/// </summary>
	internal static float OuterFaceOffset( Support support, float scale )
	{
		if (!DrawsWidth(support)) return 0f;

		return support.SupportLocation switch
		{
			SupportLocation.Left  => -0.5f * scale * (float) support.Width.Millimeters,
			SupportLocation.Right => 0.5f * scale * (float) support.Width.Millimeters,
			_                     => 0f
		};
	}

	private void DrawBeamLine( SKCanvas? canvas, Support support )
	{
		// The beam-end segment drawn next to single-support editor panels.
		// Line supports get no segment.
		if (!_isSingleSupportDrawing) return;
		if (support.SupportType == SupportType.Free) return;

		float x1, x2;
		if (support.SupportLocation == SupportLocation.Left)
		{
			x1 = 0f;
			x2 = 30f;
		}
		else if (support.SupportLocation == SupportLocation.Right)
		{
			x1 = -30f;
			x2 = 0f;
		}
		else
		{
			x1 = -30f;
			x2 = 30f;
		}

		float y = GetConnectionPointY(support);
		canvas?.DrawLine(x1, y, x2, y, Paints.SpanStrokePaint);
	}

	/// <summary>
	/// Vertical level of the line the beam runs on, in the support's own frame:
	/// the end spring's centerline sits at its half height, everything else on
	/// the neutral axis.
	/// </summary>
	private float GetConnectionPointY( Support support )
	{
		if (!_isSingleSupportDrawing) return 0f;

		var supportSvg = GetSupportSvg(support);
		if (supportSvg?.Model is null) return 0f;

		float svgHeight = supportSvg.Model.CullRect.Height;

		return support.SupportType == SupportType.Spring && support.SupportLocation != SupportLocation.Middle
			? 0.5f * svgHeight
			: 0f;
	}

	private float GetSupportVerticalOffset( Support support, Svg.Skia.SKSvg supportSvg )
	{
		float svgHeight = supportSvg.Model.CullRect.Height;

		if (_isSingleSupportDrawing)
		{
			return support.SupportType == SupportType.Spring && support.SupportLocation != SupportLocation.Middle
				? 0f
				: -0.5f * svgHeight;
		}

		bool isHinge = support.SupportType == SupportType.Hinge;
		bool isElastic = support.SupportType == SupportType.Spring;

		// Only hinges and end springs are pushed down by half the section height; everything else
		// is centred on the connection line.
		if (!isHinge && (!isElastic || support.SupportLocation == SupportLocation.Middle))
			return -0.5f * svgHeight;

		// Continue down from the bottom of the beam with a distance in mm equal to half the beam section height +
		// (half the height of the actual support)
		return -0.5f * svgHeight - 0.5f * _scale * SectionHeight(support);
	}

	/// <summary>
	/// Draws the support platform – a small rectangle (rigid support pedestal)
	/// spanning the configured width horizontally.
	/// Returns the y-offset (in canvas units) at which the support structure itself should be drawn.
	/// </summary>
	private float DrawSupportPlatform(SKCanvas? canvas, Support support)
	{
		float heightInPixels = _scale * 80;
		// The pedestal spans support.X ± Width/2 in absolute canvas x, so the caller must not have
		// translated x yet.
		float x0 = _scale * (float) (support.X - 0.5 * support.Width).Millimeters;
		float x1 = _scale * (float) (support.X + 0.5 * support.Width).Millimeters;
		var rect = new SKRect(x0, 0, x1, heightInPixels);

		canvas?.Translate(0, Paints.SpanStrokePaint.StrokeWidth);
		canvas?.DrawRect(rect, Paints.SpanRectFillPaint);
		canvas?.DrawRect(rect, new SKPaint
		{
			IsAntialias = true,
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Black,
			StrokeWidth = 1.5f
		});

		// The inner fill, shrunk and shifted up, covers the top stroke so the pedestal visually
		// merges with the beam line above it.
		rect.Inflate(-0.75f, 0f);
		rect.Offset(0, -Paints.SpanRectStrokePaint.StrokeWidth);

		canvas?.DrawRect(rect, Paints.SpanRectFillPaint);

		return heightInPixels;
	}

	private void DrawSupportShape(SKCanvas? canvas, Support support)
	{
		if (support.SupportType == SupportType.Fixed)
		{
			DrawFixedSupport(support);
			return;
		}

		if (support.SupportType == SupportType.Free)
			return; // A single contact line has no symbol – the beam simply ends on it.

		var supportSvg = GetSupportSvg(support);
		if (supportSvg?.Model is null) return;

		float dy = GetSupportVerticalOffset(support, supportSvg);

		canvas?.Translate(-0.5f * supportSvg.Model.CullRect.Width, dy);

		// Always mirror about the center of the SVG content (cull rect), not the
		// local origin, since the content is drawn top-down from dy.
		var scale = support.SupportLocation switch
		{
			SupportLocation.Left  => SKMatrix.CreateScale(2.0f, 2.0f, 0.5f * supportSvg.Model.CullRect.Width, 0.5f * supportSvg.Model.CullRect.Height),
			SupportLocation.Middle => SKMatrix.CreateScale(2.0f, 2.0f, 0.5f * supportSvg.Model.CullRect.Width, 0.5f * supportSvg.Model.CullRect.Height),
			SupportLocation.Right => SKMatrix.CreateScale(-2.0f, 2.0f, 0.5f * supportSvg.Model.CullRect.Width, 0.5f * supportSvg.Model.CullRect.Height),
			_ => throw new ArgumentOutOfRangeException(nameof(support))
		};

		if (support.SupportType == SupportType.Hinge && _beamHeight > 0)
		{
			// Draws white-filled beam faces either side of the hinge so the hinge appears to cut
			// through the section.
			canvas?.Translate(0f, 0.5f * supportSvg.Model.CullRect.Height);

			var beamLine = new SKPath();
			float beamHeight = _scale * SectionHeight(support);
			beamLine.DrawLine(0f, -0.5f * beamHeight, 0f, 0.5f * beamHeight);
			beamLine.DrawLine(supportSvg.Model.CullRect.Width, -0.5f * beamHeight, supportSvg.Model.CullRect.Width, 0.5f * beamHeight);

			var rect = new SKRect(0, -0.5f * beamHeight - 0.5f * Paints.SpanRectStrokePaint.StrokeWidth,
			                  supportSvg.Model.CullRect.Width, 0.5f * beamHeight + 0.5f * Paints.SpanRectStrokePaint.StrokeWidth);

			canvas?.DrawRect(rect, Paints.WhiteFillPaint);
			canvas?.DrawPath(beamLine, Paints.SpanRectStrokePaint);

			canvas?.Translate(0f, -0.5f * supportSvg.Model.CullRect.Height);
		}

		// The SVG is drawn at twice its size, mirrored on x for right-hand supports.
		canvas?.DrawPicture(supportSvg.Picture, ref scale);

		float x = SymbolX(support);
		// Hit area in canvas coordinates for pointer hit-testing: twice the cull width wide,
		// reaching 7 px above the symbol.
		var bounds = new SKRect(x - supportSvg.Model.CullRect.Width, _symbolY - 7f, x + supportSvg.Model.CullRect.Width, _symbolY + supportSvg.Model.CullRect.Height);
		DrawingManager.AddAnnotation(bounds);
	}

	private Svg.Skia.SKSvg? GetSupportSvg(Support support)
	{
		var location = support.SupportLocation;

		// Middle fixed and line supports are not valid and throw. End hinges and line supports
		// return null and draw no symbol.
		return location switch
		{
			SupportLocation.Left => support.SupportType switch
			{
				SupportType.Simple => _leftSimpleSupportSvg,
				SupportType.Fixed => _leftFixedSupportSvg,
				SupportType.Free => null,
				SupportType.Hinge => null,
				SupportType.Spring => _leftSpringSupportSvg,
				_ => throw new ArgumentOutOfRangeException(nameof(support))
			},
			SupportLocation.Middle => support.SupportType switch
			{
				SupportType.Simple => _middleSimpleSupportSvg,
				SupportType.Fixed => throw new ArgumentOutOfRangeException(nameof(support)),
				SupportType.Free => throw new ArgumentOutOfRangeException(nameof(support)),
				SupportType.Hinge => _middleHingeSupportSvg,
				SupportType.Spring => _middleSpringSupportSvg,
				_ => throw new ArgumentOutOfRangeException(nameof(support))
			},
			SupportLocation.Right => support.SupportType switch
			{
				SupportType.Simple => _leftSimpleSupportSvg,
				SupportType.Fixed => _leftFixedSupportSvg,
				SupportType.Free => null,
				SupportType.Hinge => null,
				SupportType.Spring => _leftSpringSupportSvg,
				_ => throw new ArgumentOutOfRangeException(nameof(support))
			},
			_ => throw new ArgumentOutOfRangeException(nameof(support))
		};
	}

	private static readonly SKPoint CoilCentre = new(162.49f, 906.08f);
	private const string CoilPathData = "m162.49 906.08c-0.26653 0-0.1315-0.35928 0-0.443 0.35636-0.22686 0.77675 0.0998 0.88601 0.443 0.19542 0.61395-0.30058 1.2048-0.88601 1.329-0.85914 0.18232-1.6404-0.50227-1.772-1.329-0.17537-1.1019 0.70405-2.079 1.772-2.215 1.3439-0.17111 2.5191 0.9058 2.658 2.215 0.16824 1.5856-1.1075 2.96-2.658 3.101-1.8272 0.16617-3.4014-1.3092-3.544-3.101-0.16462-2.0686 1.511-3.8432 3.544-3.987 2.3101-0.16341 4.2852 1.7126 4.43 3.987 0.16243 2.5515-1.9144 4.7274-4.43 4.873-2.7929 0.16164-5.1697-2.116-5.316-4.873";
	private const float CoilViewBoxWidth = 21.767f;
}
