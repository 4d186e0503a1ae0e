/*
 * Draws the support reactions of a beam as curved arrows for maximum and minimum reaction moments
 * and straight arrows for maximum and minimum reaction forces, each with a value label. DrawImpl
 * stores the canvas and scale in fields and then runs the moment pass and the force pass; both
 * passes depend on those fields being set first. Each pass first finds the smallest and largest
 * magnitude over all reactions and hands them, with each value, to the path builders. Placement
 * differs for the first support, the last support and inner supports. Positions and free space are
 * looked up through the shared DrawingManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BeamEC2.Core.Domain.Geometry;
using BeamEC2.Core.Result;
using BeamEC2.Utilities;
using BeamEC2.Utilities.Extensions;
using MathNet.Numerics;
using SkiaSharp;
using UnitsNet;
using UnitsNet.Units;

namespace BeamEC2.WPF.Controls.Skia
{
    public class ReactionsSkiaDrawing : SkiaDrawingBase
    {
        /// <summary>
        /// Stroke width shared by both reaction paints below, thinner than the 2 px default in
        /// Paints.
        /// </summary>
        private const float LoadStrokeThickness = 1.5f;
        
        private readonly IReadOnlyList<ReactionResult> _reactions;
        private readonly float _leftFaceMidY;
        /// <summary>
        /// Y of the beam face mid-line in model units, measured upward as negative values. It is
        /// scaled by _scale before drawing. The first support uses the left value; every other
        /// support uses the right one.
        /// </summary>
        private readonly float _rightFaceMidY;
        private readonly ForceUnit _forceUnit;
        private readonly TorqueUnit _momentUnit;

        /// <summary>
        /// Per-instance paints: dark blue marks maximum reactions and purple marks minimum ones.
        /// Both are used for moment arrows and force arrows.
        /// </summary>
        private readonly SKPaint MaxReactionForcePaint = new()
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            Color = SKColors.DarkBlue,
            StrokeWidth = LoadStrokeThickness
        };

        private readonly SKPaint MinReactionForcePaint = new()
        {
            IsAntialias = true,
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Purple,
            StrokeWidth = LoadStrokeThickness
        };

        public ReactionsSkiaDrawing(
            IReadOnlyList<ReactionResult> reactions,
            SkiaDrawingManager drawingManager,
            float beamHeight,
            ForceUnit forceUnit,
            TorqueUnit momentUnit,
            float? leftFaceMidY = null,
            float? rightFaceMidY = null)
            : base(null!)
        {
            DrawingManager = drawingManager;
            _reactions = reactions;
            // Defaults to half the beam depth above the axis. For example, beamHeight 500 gives
            // -250, which becomes -125 px at scale 0.5.
            _leftFaceMidY = leftFaceMidY ?? -0.5f * beamHeight;
            _rightFaceMidY = rightFaceMidY ?? -0.5f * beamHeight;
            _forceUnit = forceUnit;
            _momentUnit = momentUnit;
        }

        /// <summary>
        /// Set only in DrawImpl. The drawing helpers read it, so they must not run before DrawImpl
        /// has assigned it.
        /// </summary>
        private SKCanvas _canvas = null!;
        private float _scale;
        internal override void DrawImpl(SKCanvas canvas, float scale)
        {
            // Returning early also keeps the Max and Min calls in both passes from throwing on an
            // empty sequence.
            if (_reactions.Count == 0) return;

            _canvas = canvas;
            _scale = scale;
            // Moments are drawn before forces. Both use a label gap of 10 px.
            DrawReactionMoments(10);
            DrawReactionForces(10);
        }

        private void DrawReactionMoments(float ReactionForceTextDistance)
        {
            // Largest magnitude over all supports. For example, Mmin -30 and Mmax 20 give max(30,
            // 20) = 30 for that support. The result is the largest such value.
            var maxReactionMoment = _reactions.Max(x => Math.Max(Math.Abs(x.Mmin.As(_momentUnit)), x.Mmax.As(_momentUnit)));
            // The matching lower bound takes min(|Mmin|, Mmax) per support. With Mmin -30 and Mmax
            // 20, that support gives 20, and the smallest of these values across supports is used.
            var minReactionMoment = _reactions.Min(x => Math.Min(Math.Abs(x.Mmin.As(_momentUnit)), x.Mmax.As(_momentUnit)));

            for (var reactionIndex = 0; reactionIndex < _reactions.Count; reactionIndex++)
            {
                Support support = _reactions[reactionIndex].Support;
                Torque maxMoment = _reactions[reactionIndex].Mmax;
                Torque minMoment = _reactions[reactionIndex].Mmin;

                var maxMomentVal = maxMoment.As(_momentUnit);
                var minMomentVal = minMoment.As(_momentUnit);

                var isFirst = reactionIndex == 0;
                var isLast = reactionIndex == _reactions.Count - 1;

                // Determine face mid-Y for drawing: use leftFaceMidY/rightFaceMidY when forces are applied at inflection points
                var drawFaceMidY = isFirst ? _leftFaceMidY : _rightFaceMidY;

                // A maximum moment is drawn only if it is positive and not zero within the
                // one-decimal-place tolerance. The support must also carry moment: either rotation
                // is restrained, or it has a non-zero rotational stiffness. A free hinge with zero
                // stiffness shows no arrow.
                var drawMax = maxMomentVal > 0d
                              && !maxMomentVal.AlmostEqual(0d, 1)
                              && (!support.IsRotationalDofFree
                                  || !support.RotationalStiffness.Value.AlmostEqual(0d));

                // Mirror of drawMax for negative minimum moments, with the same restraint rule.
                var drawMin = minMomentVal < 0d
                              && !minMomentVal.AlmostEqual(0d, 1)
                              && (!support.IsRotationalDofFree
                                  || !support.RotationalStiffness.Value.AlmostEqual(0d));

                // X-position offset needed for support supports drawn on X-Axis (not inside cross-sections)
                float? xOffset = null;
                if (isFirst || isLast)
                {
                    // End arrows are pushed past whatever is already drawn near the support: 20 px
                    // for springs and 30 px for other support types.
                    var supportDrawOnXAxisAdditionalOffset = support.SupportType == SupportType.Spring ? 20 : 30;
                    if (isFirst)
                    {
                        // Looks within 100 px of x = 0 for the leftmost drawn bounds. xOffset is
                        // then an absolute x: the left edge minus the gap. If nothing is found, it
                        // falls back to -45 for a spring or -30 otherwise.
                        var bounds = DrawingManager.GetBoundsNearX(0f, 100f, findLeftmost: true);
                        xOffset = !bounds.HasValue
                            ? (support.SupportType == SupportType.Spring ? -45f : -30f)
                            : bounds.Value.Left - supportDrawOnXAxisAdditionalOffset;
                    }
                    else if (isLast)
                    {
                        // For the last support, xOffset is relative to the support's scaled x. For
                        // example, with x = 400, bounds.Right = 420 and a non-spring support,
                        // xOffset is 420 + 30 - 400 = 50, so the arrow lands at 450. Without
                        // bounds, the arrow sits 20 or 30 px right of the support.
                        var x = _scale * (float)support.X.Millimeters;
                        var bounds = DrawingManager.GetBoundsNearX(x, 100f, findLeftmost: false);
                        xOffset = bounds.HasValue
                            ? bounds.Value.Right + supportDrawOnXAxisAdditionalOffset - x
                            : support.SupportType == SupportType.Spring ? 20 : 30;
                    }
                }

                if (drawMax)
                {
                    // Geometry centered at origin (0,0), curving upward
                    SKPath path = GetPointMomentPath(maxMomentVal, minReactionMoment, maxReactionMoment);

                    // Scale (-1, -1) about the path's own centre turns it 180° in place. Scale (1,
                    // 1) leaves the path unchanged, so the last support keeps the builder's
                    // orientation.
                    if (isFirst)
                    {
                        // Flip horizontally to open downward (moment acting downward)
                        path.Transform(SKMatrix.CreateScale(-1f, -1f, path.TightBounds.MidX,
                            path.TightBounds.MidY));
                    }
                    else if (isLast)
                    {
                        // Flip horizontally to open downward (moment acting downward)
                        path.Transform(SKMatrix.CreateScale(1f, 1f, path.TightBounds.MidX,
                            path.TightBounds.MidY));
                    }
                    else
                    {
                        // Rotate 90 degrees to open right (moment acting rightward, +Z vertically)
                        path.Transform(SKMatrix.CreateScale(-1f, -1f, path.TightBounds.MidX,
                            path.TightBounds.MidY));
                        // Together with the preceding 180° turn, inner max arrows end up rotated
                        // 270° in total, still about their own centre.
                        path.Transform(SKMatrix.CreateRotationDegrees(90, path.TightBounds.MidX, path.TightBounds.MidY));
                    }

                    // Shift via Offset. The quantity draw vary depending on where the support is
                    if (isFirst)
                    {
                        // With a single arrow, the path's centre is moved onto the face mid-line.
                        // When both arrows are drawn, the max arrow moves up by its full height
                        // plus 3 px and the min arrow moves 3 px down, so the two stack. For
                        // example, faceMid -250 at scale 0.5 with height 40 gives -40 - 125 - 3 =
                        // -168.
                        var yOffset = !(drawMin && drawMax) ? -path.TightBounds.MidY + _scale * drawFaceMidY : -path.TightBounds.Height + _scale * drawFaceMidY - 3;
                        // The first support ignores support.X and uses xOffset as an absolute x
                        // found near x = 0.
                        path.Offset(xOffset!.Value, yOffset);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            path,
                            MaxReactionForcePaint);
                        var text = maxMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        // Path bounds are read after the offset, so the label follows the final
                        // arrow. It sits 10 px left of the arrow's centre, at its top edge.
                        DrawLabel(text, path.TightBounds.MidX - ReactionForceTextDistance, path.TightBounds.Top);
                    }

                    else if (isLast)
                    {
                        var x = _scale * (float)support.X.Millimeters;
                        var yOffset = !(drawMin && drawMax) ? -path.TightBounds.MidY + _scale * drawFaceMidY : _scale * drawFaceMidY + 3;

                        path.Offset(x + xOffset!.Value, yOffset);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            path,
                            MaxReactionForcePaint);
                        var text = maxMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        // Left alignment with x to the right of the arrow makes the text grow away
                        // from the beam end.
                        DrawLabel(text, path.TightBounds.MidX + ReactionForceTextDistance, path.TightBounds.Bottom,
                            SKTextAlign.Left);
                    }
                    else
                    {
                        // Inner supports don't need extra vertical offset:
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            DrawingDirection.Left,
                            path,
                            MaxReactionForcePaint,
                            null,
                            _scale * (float)support.X.Millimeters);
                        // Bounds are read after DrawAnnotation, so the label uses whatever
                        // position the path has once the manager has placed it.
                        var text = maxMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        DrawLabel(text, path.TightBounds.MidX + ReactionForceTextDistance, path.TightBounds.Bottom,
                            SKTextAlign.Left);
                    }
                }

                if (drawMin)
                {
                    // Geometry centered at origin (0,0), curving upward
                    SKPath path = GetPointMomentPath(minMomentVal, minReactionMoment, maxReactionMoment);

                    // Min arrows are mirrored rather than rotated: horizontally at the first
                    // support and vertically at the last. At inner supports they get only the 90°
                    // turn, so they differ from max arrows there.
                    if (isFirst)
                    {
                        // Flip horizontally to open downward (moment acting downward)
                        path.Transform(SKMatrix.CreateScale(-1f, 1f, path.TightBounds.MidX,
                            path.TightBounds.MidY));
                    }
                    else if (isLast)
                    {
                        // Flip horizontally to open downward (moment acting downward)
                        path.Transform(SKMatrix.CreateScale(1f, -1f, path.TightBounds.MidX,
                            path.TightBounds.MidY));
                    }
                    else
                    {
                        // Rotate 90 degrees to open right (moment acting rightward, +Z vertically)
                        path.Transform(SKMatrix.CreateRotationDegrees(90, path.TightBounds.MidX, path.TightBounds.MidY));
                    }

                    // Shift via Offset. The quantity draw vary depending on where the support is
                    if (isFirst)
                    {
                        // When both arrows are drawn, this places the first support's min arrow 3
                        // px below the face mid-line, under the max arrow, which moves up.
                        var yOffset = !(drawMin && drawMax) ? -path.TightBounds.MidY + _scale * drawFaceMidY : _scale * drawFaceMidY + 3;
                        path.Offset(xOffset!.Value, yOffset);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            path,
                            MinReactionForcePaint);
                        var text = minMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        // The label is centred 10 px left of the arrow's middle, on its bottom
                        // edge, below the stacked pair.
                        DrawLabel(text, path.TightBounds.MidX - ReactionForceTextDistance, path.TightBounds.Bottom, SKTextAlign.Center);
                    }

                    else if (isLast)
                    {
                        var x = _scale * (float)support.X.Millimeters;
                        var yOffset = !(drawMin && drawMax) ? -path.TightBounds.MidY + _scale * drawFaceMidY : -path.TightBounds.Height + _scale * drawFaceMidY - 3;

                        path.Offset(x + xOffset!.Value, yOffset);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            path,
                            MinReactionForcePaint);
                        var text = minMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        DrawLabel(text, path.TightBounds.MidX + ReactionForceTextDistance, path.TightBounds.Top,
                            SKTextAlign.Left);
                    }
                    else
                    {
                        // Inner supports don't need extra vertical offset:
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            DrawingDirection.Left,
                            path,
                            MinReactionForcePaint,
                            null,
                            _scale * (float)support.X.Millimeters);
                        var text = minMoment.ToUnit(_momentUnit).ToUnitValue().ToText();
                        DrawLabel(text, path.TightBounds.MidX + ReactionForceTextDistance, path.TightBounds.Bottom,
                            SKTextAlign.Left);
                    }
                }
            }
        }

        private void DrawReactionForces(float ReactionForceTextDistance)
        {
            // Same extremes as the moment pass, taken over shear reactions Vmin and Vmax in the
            // chosen force unit.
            var maxReactionForce = _reactions.Max(x => Math.Max(Math.Abs(x.Vmin.As(_forceUnit)), x.Vmax.As(_forceUnit)));
            var minReactionForce = _reactions.Min(x => Math.Min(Math.Abs(x.Vmin.As(_forceUnit)), x.Vmax.As(_forceUnit)));

            for (var reactionIndex = 0; reactionIndex < _reactions.Count; reactionIndex++)
            {
                Support support = _reactions[reactionIndex].Support;
                Force maxForce = _reactions[reactionIndex].Vmax;
                Force minForce = _reactions[reactionIndex].Vmin;

                var isFirst = reactionIndex == 0;
                var isLast = reactionIndex == _reactions.Count - 1;

                var maxForceVal = maxForce.As(_forceUnit);
                var minForceVal = minForce.As(_forceUnit);

                // A force arrow needs vertical restraint or a non-zero translational spring
                // stiffness. It also needs a value of the right sign that is not zero within the
                // one-decimal-place tolerance.
                var drawMax = maxForceVal > 0d
                              && !maxForceVal.AlmostEqual(0d, 1)
                              && (!support.IsVerticalDofFree || !support.TranslationalStiffness.Value.AlmostEqual(0d));

                var drawMin = minForceVal < 0d
                              && !minForceVal.AlmostEqual(0d, 1)
                              && (!support.IsVerticalDofFree || !support.TranslationalStiffness.Value.AlmostEqual(0d));

                // When both extremes exist, the two arrows sit side by side, LoadLabel.OffsetX to
                // the left and right of the support, instead of going through DrawAnnotation.
                if (drawMax && drawMin)
                {
                    SKPath maxReactionForcePath = GetPointLoadPath(maxForceVal, minReactionForce, maxReactionForce);
                    SKPath minReactionForcePath = GetPointLoadPath(minForceVal, minReactionForce, maxReactionForce);

                    // Force arrows always point toward the beam (downward) regardless of dynamic face offsets
                    maxReactionForcePath.Transform(SKMatrix.CreateRotationDegrees(180, maxReactionForcePath.TightBounds.MidX,
                        maxReactionForcePath.TightBounds.MidY));

                    // Anchor max arrow (tip) to left edge of left face, min arrow (tip) to right edge of right face
                    var maxAnchorY = DrawingManager.GetYCoordinateDownwards(_scale * (float)support.X.Millimeters - LoadLabel.OffsetX, maxReactionForcePath);
                    var minAnchorY = DrawingManager.GetYCoordinateDownwards(_scale * (float)support.X.Millimeters + LoadLabel.OffsetX, minReactionForcePath);
                    var yCoordinate = Math.Max(maxAnchorY, minAnchorY); // Use the highest point of the force diagram to draw all reaction forces

                    var textOffset = 6;
                    // The 6 px shift is added to the shared baseline. The returned bounds are then
                    // registered through AddAnnotation, because these paths are drawn directly
                    // rather than through DrawAnnotation.
                    var maxForceArrowBounds = SkiaDrawingManager.DrawPathDownwards(_canvas, yCoordinate + textOffset, maxReactionForcePath, MaxReactionForcePaint);
                    var minForceArrowBounds = SkiaDrawingManager.DrawPathDownwards(_canvas, yCoordinate + textOffset, minReactionForcePath, MinReactionForcePaint);

                    DrawingManager.AddAnnotation(maxForceArrowBounds);
                    DrawingManager.AddAnnotation(minForceArrowBounds);

                    // Labels are written in kilonewtons. The max label goes on the left and the
                    // min label on the right, matching the arrow sides.
                    DrawReactionForceLabel(ReactionForceTextDistance, false, maxForce.ToUnit(ForceUnit.Kilonewton).ToUnitValue().ToText(), maxReactionForcePath);
                    DrawReactionForceLabel(ReactionForceTextDistance, true, minForce.ToUnit(ForceUnit.Kilonewton).ToUnitValue().ToText(), minReactionForcePath);
                }
                else
                {
                    if (drawMax)
                    {
                        SKPath path = GetPointLoadPath(maxForceVal, minReactionForce, maxReactionForce);
                        // Max arrows are turned 180° about their centre; min arrows keep the
                        // builder's direction.
                        path.Transform(SKMatrix.CreateRotationDegrees(180, path.TightBounds.MidX, path.TightBounds.MidY));
                        var xSupport = _scale * (float)support.X.Millimeters - (drawMin ? LoadLabel.OffsetX : 0);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            DrawingDirection.Left,
                            path,
                            MaxReactionForcePaint,
                            null,
                            xSupport);
                        DrawReactionForceLabel(ReactionForceTextDistance, isFirst, maxForce.ToUnit(ForceUnit.Kilonewton).ToUnitValue().ToText(), path);
                    }
                    else if (drawMin)
                    {
                        SKPath path = GetPointLoadPath(minForceVal, minReactionForce, maxReactionForce);
                        var xSupport = _scale * (float)support.X.Millimeters + (drawMax ? LoadLabel.OffsetX : 0);
                        DrawingManager.DrawAnnotation(
                            _canvas,
                            DrawingDirection.Right,
                            path,
                            MinReactionForcePaint,
                            null,
                            xSupport);
                        DrawReactionForceLabel(ReactionForceTextDistance, !isLast, minForce.ToUnit(ForceUnit.Kilonewton).ToUnitValue().ToText(), path);
                    }
                }
            }
        }

        /// <summary>
        /// Places text beside a force arrow at the bottom of its bounds. For example, midX 100 with
        /// distance 10 gives x = 110, left aligned when drawing to the right, or x = 90, right
        /// aligned otherwise. Either way the text grows away from the arrow.
        /// </summary>
        private void DrawReactionForceLabel(float ReactionForceTextDistance, bool drawToRight, string text, SKPath reactionForcePath)
        {
            var y = reactionForcePath.TightBounds.Bottom;
            var x = drawToRight
                ? reactionForcePath.TightBounds.MidX + ReactionForceTextDistance
                : reactionForcePath.TightBounds.MidX - ReactionForceTextDistance;
            var align = drawToRight ? SKTextAlign.Left : SKTextAlign.Right;
            DrawLabel(text, x, y, align);
        }


        /// <summary>
        /// Forwards to the base overload with the canvas stored by DrawImpl, the shared
        /// LoadTextPaint and vertical centring, so y is the text's middle.
        /// </summary>
        private void DrawLabel(string text, float x, float y, SKTextAlign align = SKTextAlign.Center)
        {
            DrawLabel(_canvas, Paints.LoadTextPaint, text, x, y, align, VerticalAlignment.Center);
        }
    }
}
