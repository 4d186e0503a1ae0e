/*
 * Static helpers for SkiaSharp drawing inside WPF. They read a visual's device pixel density, test
 * points and rectangles for containment or overlap, and build a dimension-line path plus its text
 * anchor from an AnnotationLine. They also wire a control's mouse and keyboard-focus events so it
 * looks like plain text until hovered or focused. The focus handlers share state with a
 * SkiaDrawingManager: they set its HasTextBoxGotKeyboardFocus flag, and on focus loss they clear
 * it and invoke its RedrawAction.
 */
using BeamEC2.WPF.Extensions;
using BeamEC2.WPF.ViewModels.Reinforcement;
using MahApps.Metro.Controls;

using SkiaSharp;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WPF = System.Windows.Media;

namespace BeamEC2.WPF.Controls.Skia
{
    public static class SkiaSharpExtensions
    {
		/// <summary>
		/// Used both as the overrun of the dimension line past its end points and as the gap
		/// between that line and its text anchor.
		/// </summary>
		public const float DimLineTextOffset = 10f;

		/// <summary>
		/// Returns the device-pixels-per-DIP factors from TransformToDevice, for example 1.5 at
		/// 150% display scaling, or (1, 1) while the visual has no presentation source.
		/// </summary>
		public static ( float XScale, float YScale) GetPixelDensity( this Visual visual )
        {
			var matrix = PresentationSource.FromVisual(visual)?.CompositionTarget;

			return matrix is null
				? (1f, 1f)
				: ( (float) matrix.TransformToDevice.M11, (float) matrix.TransformToDevice.M22 );
		}

        public static bool IsInside( this SKPoint @this, SKRect bounds )
		{
			return IsInside(@this.X, @this.Y, bounds);
		}

        /// <summary>
        /// All four edges are inclusive, so a point on the border counts as inside. A rectangle
        /// with Left &gt; Right or Top &gt; Bottom contains nothing.
        /// </summary>
        public static bool IsInside( float x, float y, SKRect bounds )
        {
			return x >= bounds.Left && x <= bounds.Right && y >= bounds.Top && y <= bounds.Bottom;
		}

        /// <summary>
        /// Strict comparisons, so ranges that only touch do not intersect: [0,10] and [10,20] give
        /// false.
        /// </summary>
        public static bool IntersectsWithX( this SKRect @this, SKRect other ) => @this.Left < other.Right && @this.Right > other.Left;

        public static bool IntersectsWithY( this SKRect @this, SKRect other ) => @this.Top < other.Bottom && @this.Bottom > other.Top;

        public static Annotation GetAnnotation(this AnnotationLine annotation, float scale )
		{
			var path = new SKPath();
			// Levels stack outward in unscaled pixels: level 0 sits 25 away from the measured
			// points and level 1 sits 55 away.
			int offset = 25 + 30 * annotation.Level;

			float x1 = scale * annotation.P1.X + offset * annotation.YDirection.X;
			float y1 = scale * annotation.P1.Y + offset * annotation.YDirection.Y;
			float x2 = scale * annotation.P2.X + offset * annotation.YDirection.X;
			float y2 = scale * annotation.P2.Y + offset * annotation.YDirection.Y;
			// The text anchor is the midpoint of the dimension line, pushed a further 10 along
			// YDirection.
			float x0 = 0.5f * (x1 + x2) + DimLineTextOffset * annotation.YDirection.X;
			float y0 = 0.5f * (y1 + y2) + DimLineTextOffset * annotation.YDirection.Y;

			var span = new SKPoint(x0, y0);
			// The main dimension line runs 10 beyond each end point along XDirection.
			path.DrawLine(x1 - DimLineTextOffset * annotation.XDirection.X, y1 - DimLineTextOffset * annotation.XDirection.Y,
			                   x2 + DimLineTextOffset * annotation.XDirection.X, y2 + DimLineTextOffset * annotation.XDirection.Y);

			// Extension line at the first point, reaching from 20 back toward the measured point
			// to 10 past the dimension line.
			path.DrawLine(x1 - 20 * annotation.YDirection.X, y1 - 20 * annotation.YDirection.Y,
			                   x1 + DimLineTextOffset * annotation.YDirection.X, y1 + DimLineTextOffset * annotation.YDirection.Y);

			path.DrawLine(x2 - 20 * annotation.YDirection.X, y2 - 20 * annotation.YDirection.Y,
			                   x2 + DimLineTextOffset * annotation.YDirection.X, y2 + DimLineTextOffset * annotation.YDirection.Y);

			// A 14-unit tick through each end point along XDirection + YDirection, crossing the
			// dimension line diagonally.
			path.DrawLine(x1 - 7 * (annotation.YDirection.X + annotation.XDirection.X), y1 - 7 * (annotation.YDirection.Y + annotation.XDirection.Y),
			                   x1 + 7 * (annotation.YDirection.X + annotation.XDirection.X), y1 + 7 * (annotation.YDirection.Y + annotation.XDirection.Y));

			path.DrawLine(x2 - 7 * (annotation.YDirection.X + annotation.XDirection.X), y2 - 7 * (annotation.YDirection.Y + annotation.XDirection.Y),
			                   x2 + 7 * (annotation.YDirection.X + annotation.XDirection.X), y2 + 7 * (annotation.YDirection.Y + annotation.XDirection.Y));

			return new Annotation(path, span);
		}

		/// <summary>
		/// Each call adds four new handlers, and nothing here detaches them. SetCurrentValue
		/// changes the shown value without replacing bindings on those properties.
		/// </summary>
		public static void StyleTextBoxAsTextBlockWhenNotFocused(this Control control, SkiaDrawingManager drawingManager)
        {
            //Add event for MouseEnter to set background color and border color
            control.MouseEnter += (s, e) =>
			{
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Media.Brushes.White);
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BorderBrushProperty, System.Windows.Media.Brushes.Black);
				(s as Control)?.SetCurrentValue(MahApps.Metro.Controls.ControlsHelper.FocusBorderBrushProperty, System.Windows.Media.Brushes.Black);
			};

			//Add event for MouseLeave to revert to original unless focused
			control.MouseLeave += (s, e) =>
			{
				var control = s as Control;
				// A focused control keeps its highlight when the mouse leaves.
				if (control!.IsKeyboardFocused) return;

				control.SetCurrentValue(Control.BackgroundProperty, Brushes.White);
				control.SetCurrentValue(Control.BorderBrushProperty, Brushes.Transparent);
				control.SetCurrentValue(ControlsHelper.FocusBorderBrushProperty, Brushes.Transparent);
			};

			//Add event for GotFocus to set background color and border color of a focused control
			control.GotKeyboardFocus += (s, e) =>
			{
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Media.Brushes.LightGreen);
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BorderBrushProperty, System.Windows.Media.Brushes.Black);
				(s as Control)?.SetCurrentValue(MahApps.Metro.Controls.ControlsHelper.FocusBorderBrushProperty, System.Windows.Media.Brushes.Black);
				// Lets the drawing manager know a text box currently has keyboard focus.
				drawingManager.HasTextBoxGotKeyboardFocus = true;
			};

			//Add event for LostFocus to set background color and border color of a focused control
			control.LostKeyboardFocus += (s, e) =>
			{
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BackgroundProperty, System.Windows.Media.Brushes.White);
				(s as Control)?.SetCurrentValue(System.Windows.Controls.Control.BorderBrushProperty, Brushes.Transparent);
				(s as Control)?.SetCurrentValue(MahApps.Metro.Controls.ControlsHelper.FocusBorderBrushProperty, System.Windows.Media.Brushes.Transparent);

				drawingManager.HasTextBoxGotKeyboardFocus = false;
				// The flag is cleared before the redraw, so the redraw sees no focused text box.
				drawingManager.RedrawAction?.Invoke();
			};
		}
	}

    internal class TextDrawer
    {
        public TextDrawer()
        {
		}
    }
}
