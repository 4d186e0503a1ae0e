/*
 * Hosts a SkiaDrawingBase inside a Grid through an SKElement. Setting Drawing invalidates the
 * element. Each paint clears the surface to white, skips drawing until the surface matches the
 * laid-out size, scales to device pixels, and lets the drawing set the element's height.
 */
using System.Windows;
using System.Windows.Controls;
using BeamEC2.WPF.Controls.Skia;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using WinMedia = System.Windows.Media;
using SkiaSharp.Views.WPF;

namespace BeamEC2.WPF.Controls
{
    /// <summary>
    /// WPF host that renders a SkiaDrawingBase via SKElement.
    /// Scaling, sizing, and canvas setup are handled internally.
    /// </summary>
    public class SkiaSketchView : Grid
    {
        /// <summary>
        /// The inline callback invalidates the element so that any new Drawing, including null, is
        /// painted or cleared on the next pass.
        /// </summary>
        public static readonly DependencyProperty DrawingProperty =
            DependencyProperty.Register(
                nameof(Drawing),
                typeof(SkiaDrawingBase),
                typeof(SkiaSketchView),
                new PropertyMetadata(null, (d, _) => ((SkiaSketchView)d)._skElement.InvalidateVisual()));

        private readonly SKElement _skElement = new SKElement();

        public SkiaSketchView()
        {
            WinMedia.RenderOptions.SetBitmapScalingMode(_skElement, WinMedia.BitmapScalingMode.NearestNeighbor);
            _skElement.UseLayoutRounding = true;
            _skElement.SnapsToDevicePixels = true;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            // Keeps the element at least 40 units tall before the drawing has reported its height.
            _skElement.MinHeight = 40.0;
            _skElement.PaintSurface += OnPaintSurface;
            Children.Add(_skElement);
        }

        public SkiaDrawingBase? Drawing
        {
            get => (SkiaDrawingBase?)GetValue(DrawingProperty);
            set => SetValue(DrawingProperty, value);
        }

        private void OnPaintSurface(object? sender, SKPaintSurfaceEventArgs args)
        {
            var canvas = args.Surface.Canvas;
            canvas.Clear(SKColors.White);

            if (Drawing is not { } drawing)
                return;

            var (pixelDensityX, pixelDensityY) = this.GetPixelDensity();

            // The surface can still have its old size right after a layout change. With
            // ActualWidth 200 at density 1.5, drawing proceeds only if the surface is 299.5 to
            // 300.5 pixels wide; otherwise it stays white.
            var isLayoutReady = Math.Abs((float)ActualWidth * pixelDensityX - canvas.DeviceClipBounds.Width) <= 0.5f;
            if (!isLayoutReady)
                return;

            canvas.Scale(pixelDensityX, pixelDensityY);

            // The height the drawing returns sizes the element, so the control's height follows
            // its content while width comes from layout.
            _skElement.Height = drawing.DrawAndReturnHeight(canvas, pixelDensityX, pixelDensityY);
        }
    }
}
