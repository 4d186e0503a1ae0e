/*
 * Renders a concrete cross-section onto a Skia canvas, scaling millimetre geometry. It can also
 * draw dimension annotations, reinforcement bars, a stirrup outline and reinforcement labels.
 * DrawImpl is the one drawing routine. Most of its steps call the canvas null-conditionally, so it
 * can run as a measuring pass in which only the inherited DrawingManager collects object and
 * annotation bounds. DrawWithFixedScale depends on this: it measures twice without a canvas, picks
 * a scale, translates the real canvas and then draws. When an override section is given, its
 * outline and T-section offsets replace those from the view model, and effective-flange shading is
 * skipped.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using BeamEC2.WPF.Resources.Converters.Units;
using BeamEC2.Core.Domain;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Domain.Geometry.CrossSection;
using BeamEC2.Core.Domain.Geometry.Reinforcement;
using BeamEC2.Core.Interfaces.CrossSection;
using BeamEC2.Utilities.Extensions;
using BeamEC2.WPF.Controls.Skia;
using BeamEC2.WPF.ViewModels.Reinforcement;

using MahApps.Metro.IconPacks;

using SkiaSharp;

using UnitsNet;

namespace BeamEC2.WPF.Controls;

public class CrossSectionSkiaDrawing : SkiaDrawingBase
{
	#region Fields

	private readonly ICrossSectionViewModel<IConcreteSection> _crossSectionViewModel;
	/// <summary>
	/// When non-null, annotations become TextBoxes bound to view model properties and placed on
	/// this canvas, instead of text painted into the Skia canvas.
	/// </summary>
	private readonly Canvas _annotationCanvas;
	private readonly CrossSectionReinforcement _upperEdgeReinforcement;
	private readonly CrossSectionReinforcement _lowerEdgeReinforcement;
	private readonly bool _drawAnnotations;
	private readonly bool _drawReinforcement;
	private readonly bool _drawReinforcementLabels;
	/// <summary>
	/// When set, this section supplies the outline, height and T-section offsets in place of the
	/// view model's section and drawing info.
	/// </summary>
	private readonly IConcreteSection _sectionOverride;

	#endregion Fields

	#region Constructors

	/// <summary>
	/// Only the view model is required. Bars, stirrups and labels for an edge are silently skipped
	/// when that edge's reinforcement is null.
	/// </summary>
	public CrossSectionSkiaDrawing(
		ICrossSectionViewModel<IConcreteSection> crossSectionViewModel,
		Canvas annotationCanvas = null,
		CrossSectionReinforcement upperEdgeReinforcement = null,
		CrossSectionReinforcement lowerEdgeReinforcement = null,
		bool drawAnnotations = true,
		bool drawReinforcement = false,
		bool drawReinforcementLabels = false,
		IConcreteSection sectionOverride = null)
		: base(null)
	{
		this._crossSectionViewModel = crossSectionViewModel;
		this._annotationCanvas = annotationCanvas;
		this._upperEdgeReinforcement = upperEdgeReinforcement;
		this._lowerEdgeReinforcement = lowerEdgeReinforcement;
		this._drawAnnotations = drawAnnotations;
		this._drawReinforcement = drawReinforcement;
		this._drawReinforcementLabels = drawReinforcementLabels;
		this._sectionOverride = sectionOverride;
	}

	#endregion Constructors

	#region Methods

	/// <summary>
	/// Builds a millimetre outline that starts at the top-left corner and runs clockwise. For a
	/// T-section with flange 1000, flange thickness 200, web 300 and height 600, the overhang is
	/// 350 and the web height is 400, which gives "M 0,0 h 1000 v 200 h -350 v 400 h -300 v -400 h
	/// -350 Z". Invariant formatting keeps '.' as the decimal separator that the SVG parser
	/// expects.
	/// </summary>
	private static string GetSvgPath(IConcreteSection section)
	{
		float height = (float)section.Height.Millimeters;
		if (section is TSection tSection)
		{
			float flangeWidth = (float)tSection.FlangeWidth.Millimeters;
			float flangeThickness = (float)tSection.FlangeThickness.Millimeters;
			float webWidth = (float)tSection.WebWidth.Millimeters;
			float overhang = 0.5f * (flangeWidth - webWidth);
			float webHeight = height - flangeThickness;
			return FormattableString.Invariant(
				$"M 0,0 h {flangeWidth} v {flangeThickness} h {-overhang} v {webHeight} h {-webWidth} v {-webHeight} h {-overhang} Z");
		}

		float width = (float)section.WebWidth.Millimeters;
		return FormattableString.Invariant($"M 0,0 h {width} v {height} h {-width} Z");
	}

	/// <summary>
	/// The scale is the smaller of the width fit and the fit of maxHeight into the available
	/// height. For example, available 200x100, unscaled width 400 and maxHeight 500 give min(0.5,
	/// 0.2) = 0.2. Returns the bounds of the final pass.
	/// </summary>
	public SKRect DrawWithFixedScale(SKCanvas canvas, SKRect availableSize, float maxHeight, BaselineEdge baselineEdge)
	{
		// Draw without canvas to calculate drawingbounds
		Draw(canvas: null, scale: 1f);
		// Object bounds at scale 1 drive the width fit. Clear empties the manager so the next pass
		// does not accumulate old bounds.
		var drawingBounds = this.DrawingManager.GetDrawingObjectBounds();
		this.DrawingManager.Clear();

		// Calculate the scale
		var xScale = availableSize.Width / drawingBounds.Width;
		var yScale = availableSize.Height / maxHeight;
		var scale = Math.Min(xScale, yScale);
		// A zero width or maxHeight makes a ratio infinite or NaN. Math.Min returns NaN when
		// either input is NaN, so any result that is non-positive or not finite falls back to 1.
		if (scale <= 0 || !float.IsFinite(scale))
		{
			scale = 1;
		}

		// Draw to calculate DrawingBounds with correct scale
		Draw(canvas: null, scale: scale);
		// These bounds include annotations, so the translation below keeps labels and text boxes
		// inside the visible area.
		var drawingBoundsWithAnnotations = this.DrawingManager.GetBounds();
		this.DrawingManager.Clear();

		// Calculate the desired position of the crosssection
		var yOffset = baselineEdge == BaselineEdge.TopFlat ? (scale * (maxHeight - drawingBounds.Height)) : 0f;
		// Moves the top-left of the annotated bounds to the origin. With TopFlat, a section 300
		// high against maxHeight 500 at scale 0.2 is also pushed down by 40, so its bottom matches
		// a drawing of height maxHeight.
		canvas.Translate(
			dx: -drawingBoundsWithAnnotations.Left,
			dy: -drawingBoundsWithAnnotations.Top + yOffset);

		// Draw again with canvas
		Draw(canvas, scale);

		return this.DrawingManager.GetBounds();
	}

	internal override void DrawImpl(
		SKCanvas canvas,
		float scale)
	{
		// Draw crosssection
		var svgPath = this._sectionOverride != null
			? GetSvgPath(this._sectionOverride)
			: this._crossSectionViewModel.DrawingInfo.SvgPath;
		// The SVG data is in millimetres, so the path is scaled after parsing. The fill is drawn
		// first so the flange shading and outline stroke lie on top of it.
		var path = SKPath.ParseSvgPathData(svgPath);
		path.Transform(SKMatrix.CreateScale(scale, scale));
		SKRect bounds = path.TightBounds;
		canvas?.DrawPath(path, Paints.CrossSectionFillPaint);

		SKPath drawnPath = path;
		// With an effective flange width from the view model, only the reduced T outline is
		// stroked. The full-width fill and bounds still come from the unshaved path.
		if (this._sectionOverride == null
			&& this._crossSectionViewModel.DrawingInfo.EffectiveFlangeWidth.HasValue
			&& this._crossSectionViewModel.CrossSection is TSection tSection)
		{
			Length b_eff = this._crossSectionViewModel.DrawingInfo.EffectiveFlangeWidth.Value;
			drawnPath = this.DrawShavedFlange(canvas, scale, tSection, b_eff);
		}
		this.DrawingManager.DrawObject(canvas, drawnPath, Paints.CrossSectionStrokePaint, bounds);

		// Inflating by half the stroke width makes the reserved area cover the outer half of the
		// outline stroke.
		bounds.Inflate(0.5f * Paints.CrossSectionStrokePaint.StrokeWidth, 0.5f * Paints.CrossSectionStrokePaint.StrokeWidth);
		this.DrawingManager.AddAnnotation(bounds);

		if (this._drawAnnotations)
		{
			this.DrawAnnotations(canvas, scale);
		}

		if (this._drawReinforcement)
		{
			// Order matters for layering: upper bars, then lower bars, then the stirrup outline
			// drawn over them.
			this.DrawReinforcement(canvas, scale, this._upperEdgeReinforcement, true);
		}
		if (this._drawReinforcement)
		{
			this.DrawReinforcement(canvas, scale, this._lowerEdgeReinforcement, false);
		}
		if (this._drawReinforcement)
		{
			this.DrawShearReinforcement(canvas, scale, this._upperEdgeReinforcement, this._lowerEdgeReinforcement);
		}
		if (this._drawReinforcementLabels)
		{
			this.DrawReinforcementLabels(canvas, scale);
		}
	}

	/// <summary>
	/// offset is half the flange width lost to the effective width. Flange 1000 with b_eff 600 at
	/// scale 0.5 gives beamWidth 500 and offset 100, so the shaded rectangles span x 0–100 and
	/// 400–500. Returns the scaled outline of a T whose flange is b_eff wide, shifted right by
	/// offset.
	/// </summary>
	private SKPath DrawShavedFlange(SKCanvas canvas, float scale, TSection t, Length b_eff)
	{
		float beamWidth = scale * (float)t.FlangeWidth.Millimeters;
		float hf = scale * (float)t.FlangeThickness.Millimeters;
		float offset = 0.5f * (beamWidth - scale * (float)b_eff.Millimeters);

		// Draw depreciated parts of flange
		SKPath other = new();
		other.AddRect(new SKRect(0f, 0f, offset, hf));
		other.AddRect(new SKRect(beamWidth - offset, 0f, beamWidth, hf));
		canvas?.DrawPath(other, Paints.ShavedFlangeFillPaint);
		// Clipping to the two rectangles confines the hatch fill to them. Restore removes the clip
		// so later drawing is unaffected.
		canvas?.Save();
		canvas?.ClipPath(other, SKClipOperation.Intersect, true);
		canvas?.DrawRect(other.Bounds, Paints.ShavedFlangeHatchPaint);
		canvas?.Restore();

		// Draw boundry of flange
		var lineThroughFlange = SKPath.ParseSvgPathData(
			FormattableString.Invariant($"M {offset},0 H 0 V {hf} H {offset} ") +
			FormattableString.Invariant($"M {beamWidth - offset},0 H {beamWidth} V {hf} H {beamWidth - offset}"));
		canvas?.DrawPath(lineThroughFlange, Paints.ShavedFlangeBoundaryPaint);

		TSection shavedT = new TSection(
			webWidth: t.WebWidth,
			height: t.Height,
			flangeThickness: t.FlangeThickness,
			flangeWidth: b_eff,
			limitFlangeToEffectiveWidth: false,
			excludeFlangeFromSelfWeight: false);

		// Provide region for rotating
		var regionForRotating = SKPath.ParseSvgPathData(GetSvgPath(shavedT));
		// The translation is applied after scaling, so the already-scaled offset centres the
		// reduced flange over the web.
		regionForRotating.Transform(SKMatrix.CreateScaleTranslation(scale, scale, offset, 0));
		return regionForRotating;
	}

	private void DrawAnnotations(
		SKCanvas canvas,
		float scale)
	{
		foreach (var cs in this._crossSectionViewModel.DrawingInfo.Annotations)
		{
			(var path, var center) = cs.AnnotationLine.GetAnnotation(scale);

			this.DrawingManager.DrawAnnotation(canvas, path, Paints.AnnotationPaint);

			// Without an annotation canvas, the value is painted as text rotated to the line's
			// angle and 5 units below its centre, and the text box is registered as annotation
			// bounds.
			if (this._annotationCanvas is null)
			{
				canvas?.Save();
				canvas?.RotateDegrees(cs.AnnotationLine.Angle, center.X, center.Y);
				canvas?.DrawText($"{cs.PropertyValue.RoundToDisplayString(0)}", center + new SKPoint(0, 5), Paints.BlackTextPaint);
				canvas?.Restore();
				// Get box around text, and add to drawingmanager
				var lengthBounds = GetTextBounds(cs, center);
				this.DrawingManager.AddAnnotation(lengthBounds);
			}
			else
			{
				// Get centreline of text
				CSPoint l1 = cs.AnnotationLine.P1;
				CSPoint l2 = cs.AnnotationLine.P2;
				// Scaled length of the dimension line. The grid gets this width so the TextBox
				// centres along the line.
				var annotationLength = scale * (float)Math.Sqrt(Math.Pow(l1.X - l2.X, 2) + Math.Pow(l1.Y - l2.Y, 2));

				// Get the location and size of the rotated txtbox.
				var box = new SKRect(-0.5f * annotationLength, -8.98f, +0.5f * annotationLength, 8.98f);
				var matrix = SKMatrix.CreateRotationDegrees(cs.AnnotationLine.Angle);
				// The rotated rectangle's size is the space handed to PositionControl for the
				// rotated grid.
				var rotatedBox = matrix.MapRect(box);

				// The TextBox binds to the named view model property through
				// LengthToDoubleConverter, and binds one way when the annotation is read-only.
				TextBox annotationElement = GetTextBox(
					viewModel: this._crossSectionViewModel,
					propertyName: cs.Property,
					converter: nameof(LengthToDoubleConverter),
					isOneWay: cs.IsReadOnly,
					stringFormat: "",
					background: null,
					horizontalAlignment: HorizontalAlignment.Center);

				var grid = new Grid
				{
					Width = annotationLength
				};
				grid.Children.Add(annotationElement);
				grid.LayoutTransform = new RotateTransform(cs.AnnotationLine.Angle);

				SKRect annotationBounds = PositionControl(canvas, this._annotationCanvas, center, grid, rotatedBox.Width, rotatedBox.Height);
				this.DrawingManager.AddAnnotation(annotationBounds);

				// On measuring passes the annotation canvas is cleared, so only the pass with a
				// real canvas leaves controls on it.
				if (canvas == null)
				{
					this._annotationCanvas.Children.Clear();
				}
			}
		}
	}

	private void DrawReinforcement(
		SKCanvas canvas,
		float scale,
		CrossSectionReinforcement reinforcement,
		bool isUpperEdge)
	{
		// Bars are drawn only with a real canvas, so they add nothing to the measured bounds.
		if (canvas == null)
		{
			return;
		}

		if (reinforcement == null)
		{
			return;
		}

		foreach (var layer in reinforcement.GroupedLayers)
		{
			float y = (float)layer.DistanceToEdge.Millimeters;

			// Horizontal positions stay unscaled until drawing. The first bar starts at side cover
			// plus stirrup diameter plus half the largest bar, except in slab strips, where it
			// starts at 0.
			float x = this._crossSectionViewModel is SlabStripSectionViewModel
				? 0
				: (float)(reinforcement.SideCover + reinforcement.ShearDiameter + 0.5 * reinforcement.MaxDiameter.Value).Millimeters;

			// Leftover width is split evenly on both sides to centre the row. Width 300, start 50,
			// spacing 50 and 3 bars give 300 − 100 − 100 = 100, so x becomes 100 and bars sit at
			// 100, 150 and 200. Max keeps an overfull row from shifting left.
			float barSpacing = (float)(reinforcement.Width(layer.DistanceToEdge).Millimeters
				- 2 * x
				- layer.VisualizationBarSpacing.Millimeters * ((int)layer.NumberOfBars - 1));

			x += Math.Max(0, 0.5f * barSpacing);

			// Find effective flangewidth.
			if (_sectionOverride is TSection t)
			{
				// A bar that lies in the web zone, measured from its own edge with half the
				// largest diameter as tolerance, is moved right by the flange overhang so it sits
				// inside the web.
				if ((!isUpperEdge && y < (t.Height - t.FlangeThickness + 0.5 * reinforcement.MaxDiameter.Value).Millimeters)
				|| (isUpperEdge && y > (t.FlangeThickness - 0.5 * reinforcement.MaxDiameter.Value).Millimeters))
				{
					x += 0.5f * (float)(t.FlangeWidth - t.WebWidth).Millimeters;
				}
			}
			else if (_sectionOverride is null
				&& this._crossSectionViewModel is TSectionViewModel vm)
			{
				if ((!isUpperEdge && y < (vm.Height - vm.FlangeThickness + 0.5 * reinforcement.MaxDiameter.Value).Millimeters)
					|| (isUpperEdge && y > (vm.FlangeThickness - 0.5 * reinforcement.MaxDiameter.Value).Millimeters))
				{
					x += 0.5f * (float)(vm.FlangeWidth - vm.WebWidth).Millimeters;
				}
				else if (vm.DrawingInfo.EffectiveFlangeWidth is Length b_eff)
				{
					// For a bar inside the flange, the shift is half the excluded flange width,
					// matching the shaved outline.
					x += 0.5f * (float)(vm.FlangeWidth - b_eff).Millimeters;
				}
			}

			float height = (float)(_sectionOverride?.Height.Millimeters
				?? this._crossSectionViewModel.CrossSection.Height.Millimeters);

			foreach (ReinforcementLayer rf in layer.ReinforcementLayers)
			{
				float radius = scale * 0.5f * (float)rf.Diameter.Millimeters;

				foreach (int count in Enumerable.Range(1, (int)rf.NumberOfBars))
				{
					// Lower-edge distances are measured from the bottom, so y is flipped to height
					// − y. x keeps advancing across every sub-layer of the grouped layer.
					canvas?.DrawCircle(scale * x, (isUpperEdge ? (scale * y) : (scale * (height - y))), radius, Paints.ReinfBarFillPaint);
					canvas?.DrawCircle(scale * x, (isUpperEdge ? (scale * y) : (scale * (height - y))), radius, Paints.ReinfBarStrokePaint);
					x += (float)layer.VisualizationBarSpacing.Millimeters;
				}
			}
		}
	}

	private void DrawReinforcementLabels(
		SKCanvas canvas,
		float scale)
	{
		var section = _sectionOverride ?? this._crossSectionViewModel.CrossSection;
		float width = section is TSection t ? (float)t.FlangeWidth.Millimeters : (float)section.WebWidth.Millimeters;
		float h = (float)section.Height.Millimeters;
		// Labels start 5 units right of the section's widest part, which is the flange width for a
		// T-section.
		float x = scale * width + 5;

		this.DrawEdgeLabel(canvas, scale, this._upperEdgeReinforcement, x, h, true);
		this.DrawEdgeLabel(canvas, scale, this._lowerEdgeReinforcement, x, h, false);
	}

	private void DrawEdgeLabel(
		SKCanvas canvas,
		float scale,
		CrossSectionReinforcement reinforcement,
		float x,
		float sectionHeight,
		bool isUpperEdge)
	{
		if (reinforcement == null)
		{
			return;
		}
		if (reinforcement.GroupedLayers.Count == 0)
		{
			return;
		}

		// The upper label uses the first grouped layer and the lower label uses the last. The
		// reinforcement's string form is centred vertically on that layer.
		var extremeLayer = isUpperEdge ? reinforcement.GroupedLayers[0] : reinforcement.GroupedLayers[^1];
		float y = (float)extremeLayer.DistanceToEdge.Millimeters;
		float yScaled = isUpperEdge ? scale * y : scale * (sectionHeight - y);

		DrawLabel(canvas, Paints.BlackTextPaint, $"{reinforcement}", x, yScaled, SKTextAlign.Left, VerticalAlignment.Center);
	}

	private void DrawShearReinforcement(SKCanvas canvas, float scale, CrossSectionReinforcement upperEdgeReinforcement, CrossSectionReinforcement lowerEdgeReinforcement)
	{
		// A stirrup needs both edges and a non-zero stirrup diameter. Both edges must agree on
		// stirrup diameter and side cover, or an exception is thrown.
		if (lowerEdgeReinforcement == null || upperEdgeReinforcement == null)
		{
			return;
		}
		if (lowerEdgeReinforcement.ShearDiameter.AboutEqual(Length.Zero))
		{
			return;
		}
		if (!lowerEdgeReinforcement.ShearDiameter.AboutEqual(upperEdgeReinforcement.ShearDiameter))
		{
			throw new Exception();
		}
		if (!lowerEdgeReinforcement.SideCover.AboutEqual(upperEdgeReinforcement.SideCover))
		{
			throw new Exception();
		}

		float thickness = (float)lowerEdgeReinforcement.ShearDiameter.Millimeters;
		Length sidecover = lowerEdgeReinforcement.SideCover;
		// Each edge's vertical cover falls back to the side cover when no minimum edge cover is
		// set.
		double maxLowerCover = lowerEdgeReinforcement.MinimumEdgeCover?.Millimeters ?? sidecover.Millimeters;
		double maxUpperCover = upperEdgeReinforcement.MinimumEdgeCover?.Millimeters ?? sidecover.Millimeters;

		var section = _sectionOverride ?? this._crossSectionViewModel.CrossSection;
		// Horizontally the stroke centreline sits half a stirrup thickness inside the side covers.
		// Vertically it runs from half a thickness above the upper cover to half a thickness below
		// the lower cover line.
		double w = scale * (section.WebWidth.Millimeters - 2 * sidecover.Millimeters - thickness);
		double h = scale * (section.Height.Millimeters - maxUpperCover - maxLowerCover + thickness);
		double x = scale * (sidecover.Millimeters + 0.5 * thickness);
		double y = scale * (maxUpperCover - 0.5 * thickness);

		// Find effective flangewidth.
		if (_sectionOverride is TSection t)
		{
			x += scale * 0.5f * (float)(t.FlangeWidth - t.WebWidth).Millimeters;
		}
		else if (_sectionOverride is null
			&& this._crossSectionViewModel is TSectionViewModel vm)
		{
			x += scale * 0.5f * (float)(vm.FlangeWidth - vm.WebWidth).Millimeters;
		}
		var rad = scale * thickness;

		// Rounded rectangle with quadratic corners of radius one scaled thickness, followed by two
		// short diagonal strokes at the top-left corner.
		var path = SKPath.ParseSvgPathData(""
			+ FormattableString.Invariant($"M{x},{y + rad}")
			+ FormattableString.Invariant($" q{0},{-rad} {rad},{-rad}")
			+ FormattableString.Invariant($" h{w - 2 * rad}")
			+ FormattableString.Invariant($" q{rad},{0} {rad},{rad}")
			+ FormattableString.Invariant($" v{h - 2 * rad}")
			+ FormattableString.Invariant($" q{0},{rad} {-rad},{rad}")
			+ FormattableString.Invariant($" h{-(w - 2 * rad)}")
			+ FormattableString.Invariant($" q{-rad},{0} {-rad},{-rad}")
			+ FormattableString.Invariant($" Z")
			+ FormattableString.Invariant($" M{x},{y + 2 * rad} l{3 * rad},{3 * rad}")
			+ FormattableString.Invariant($" M{x + 2 * rad},{y} l{3 * rad},{3 * rad}"));

		canvas?.DrawPath(path, new()
		{
			IsAntialias = true,
			Style = SKPaintStyle.Stroke,
			Color = SKColors.Black,
			StrokeWidth = scale * thickness
		});
	}

	#endregion Methods
}
