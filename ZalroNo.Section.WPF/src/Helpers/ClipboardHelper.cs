using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ZalroNo.UI.Helpers;
using HelixToolkit.Wpf;

namespace ZalroNo.Section.WPF.Helpers;

public static class ClipboardHelper
{
	/// <summary>
	/// Renders <paramref name="element"/> at its own DPI over the application background
	/// and puts the image on the clipboard.
	/// </summary>
	/// <returns>True if result is successfully copied to clipboard.</returns>
	public static bool CopyToClipboard(this FrameworkElement element)
	{
		try
		{
			// An unmeasured or collapsed element would give a zero-pixel bitmap, so it is turned
			// away before rendering.
			if (element.ActualWidth <= 0 || element.ActualHeight <= 0)
			{
				return false;
			}

			var dpi = VisualTreeHelper.GetDpi(element);
			var image = RenderElement(element, dpi);
			Clipboard.SetImage(image);
			return true;
		}
		catch (Exception)
		{
			// Any failure, including the clipboard being held by another process, comes back as
			// false instead of an exception.
			return false;
		}
	}

	/// <summary>
	/// As <see cref="CopyToClipboard"/>, but if <paramref name="element"/> hosts a scrolled
	/// <see cref="ScrollViewer"/> the image is the content's full extent rather than the viewport.
	/// Works only on a laid-out <paramref name="element"/>.
	/// </summary>
	public static bool CopyScrollableToClipboard(FrameworkElement element)
	{
		try
		{
			if (RenderScrollable(element) is not { } image) return false;
			Clipboard.SetImage(image);
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}

	/// <summary>
	/// <paramref name="element"/> with the full extent of any scrolled
	/// <see cref="ScrollViewer"/> inside it, or the element as-is when nothing scrolls.
	/// Null when the element, or the scrolled content, has no size.
	/// </summary>
	public static BitmapSource? RenderScrollable(FrameworkElement element)
	{
		if (element.ActualWidth <= 0 || element.ActualHeight <= 0) return null;

		// Only the first ScrollViewer that can actually scroll is expanded. Any others are
		// captured as they show now.
		var scrollViewer = element.FindDescendants<ScrollViewer>()
			.FirstOrDefault(sv => sv.ScrollableHeight > 0 || sv.ScrollableWidth > 0);
		if (scrollViewer?.Content is not FrameworkElement content)
		{
			return RenderElement(element, VisualTreeHelper.GetDpi(element));
		}

		return FullExtentImage(element, scrollViewer, content);
	}

	/// <summary>
	/// Stitches <paramref name="element"/>'s render outside <paramref name="scrollViewer"/>'s
	/// viewport together with the whole <paramref name="content"/>, drawn at its own
	/// origin via a <see cref="VisualBrush"/> so it is not cut off by the viewport's clip.
	/// </summary>
	private static BitmapSource? FullExtentImage(FrameworkElement element, ScrollViewer scrollViewer, FrameworkElement content)
	{
		if (content.ActualWidth <= 0 || content.ActualHeight <= 0) return null;

		var presenter = scrollViewer.FindDescendants<ScrollContentPresenter>().FirstOrDefault();
		var dpi = VisualTreeHelper.GetDpi(element);
		if (presenter is null) return RenderElement(element, dpi);

		// The element as it shows now; only the parts around the viewport are used.
		var chrome = RenderElement(element, dpi);
		var full = RenderAtOwnOrigin(content, dpi);

		var presenterOrigin = presenter.TranslatePoint(new Point(0, 0), element);
		// The clamps keep every edge inside the element and keep viewportTop ≤ top ≤
		// viewportBottom and viewportLeft ≤ left ≤ viewportRight. Without them a Rect below could
		// get a negative size, which throws.
		var top = Math.Clamp(presenterOrigin.Y, 0, element.ActualHeight);
		var left = Math.Clamp(presenterOrigin.X, 0, element.ActualWidth);
		var viewportOrigin = scrollViewer.TranslatePoint(new Point(0, 0), element);
		var viewportTop = Math.Clamp(viewportOrigin.Y, 0, top);
		var viewportLeft = Math.Clamp(viewportOrigin.X, 0, left);
		var viewportRight = Math.Clamp(viewportOrigin.X + scrollViewer.ActualWidth, left, element.ActualWidth);
		var viewportBottom = Math.Clamp(viewportOrigin.Y + scrollViewer.ActualHeight, top, element.ActualHeight);

		// The content is taller than the presenter by this much; everything below the
		// viewport is shifted down by the same amount so the chrome stays contiguous
		// around the stitched content.
		var ownScrollbarHeight = content.ActualHeight - presenter.ActualHeight;

		// Wider content widens the image. For example, left 10 and content 800 inside a 500-wide
		// element give 810.
		var width = Math.Max(element.ActualWidth, left + content.ActualWidth);
		// For example, a 400-tall element whose content is 900 tall in a 300-tall presenter gives
		// 400 + 600 = 1000.
		var height = element.ActualHeight + ownScrollbarHeight;

		// ApplicationBackgroundBrush behind everything: a transparent image lands on the
		// clipboard as black.
		var background = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
			?? Brushes.White;
		// Pixel size is DIP × scale, truncated. For example, 810 DIP at DpiScaleX 1.5 gives 1215
		// pixels.
		var image = new RenderTargetBitmap(
			(int)(width * dpi.DpiScaleX),
			(int)(height * dpi.DpiScaleY),
			dpi.PixelsPerInchX,
			dpi.PixelsPerInchY,
			PixelFormats.Pbgra32);
		var drawing = new DrawingVisual();
		using (var ctx = drawing.RenderOpen())
		{
			// Drawing order matters: background first, then the chrome above, left and right of
			// the viewport, then the full content over the viewport area, then the chrome below
			// it.
			ctx.DrawRectangle(background, null, new Rect(0, 0, width, height));
			DrawChrome(ctx, chrome, dpi, new Rect(0, 0, element.ActualWidth, viewportTop), 0);
			DrawChrome(ctx, chrome, dpi, new Rect(0, viewportTop, viewportLeft, viewportBottom - viewportTop), 0);
			DrawChrome(ctx, chrome, dpi, new Rect(viewportRight, viewportTop, element.ActualWidth - viewportRight, viewportBottom - viewportTop), 0);
			ctx.DrawImage(full, new Rect(left, top, content.ActualWidth, content.ActualHeight));
			// The part below the viewport moves down by ownScrollbarHeight so it sits under the
			// stitched content instead of overlapping it.
			DrawChrome(ctx, chrome, dpi, new Rect(0, viewportBottom, element.ActualWidth, element.ActualHeight - viewportBottom), ownScrollbarHeight);
		}
		image.Render(drawing);
		return image;
	}

	/// <summary>
	/// Copies <paramref name="region"/> (DIP, in the same space as
	/// <see cref="RenderElement"/>'s image) out of <paramref name="chrome"/> and draws it at
	/// the same place in the composed image, shifted down by <paramref name="shiftDown"/>.
	/// Regions falling outside the captured image are clamped rather than upscaled.
	/// </summary>
	private static void DrawChrome(DrawingContext ctx, BitmapSource chrome, DpiScale dpi, Rect region, double shiftDown)
	{
		// DIP are converted to pixels and clipped to the captured bitmap, since CroppedBitmap
		// rejects a rectangle outside its source. For example, X = 100.6 at scale 1.25 gives pixel
		// 125.
		var x = Math.Min((int)(region.X * dpi.DpiScaleX), chrome.PixelWidth);
		var y = Math.Min((int)(region.Y * dpi.DpiScaleY), chrome.PixelHeight);
		var width = Math.Min((int)(region.Right * dpi.DpiScaleX), chrome.PixelWidth) - x;
		var height = Math.Min((int)(region.Bottom * dpi.DpiScaleY), chrome.PixelHeight) - y;
		if (width <= 0 || height <= 0) return;

		ctx.DrawImage(
			new CroppedBitmap(chrome, new Int32Rect(x, y, width, height)),
			new Rect(region.X, region.Y + shiftDown, width / dpi.DpiScaleX, height / dpi.DpiScaleY));
	}

	/// <summary>
	/// <paramref name="element"/>'s whole render area, drawn through a
	/// <see cref="VisualBrush"/> whose viewbox sits at the element's offset, so the element
	/// is drawn in full rather than clipped by its parent.
	/// </summary>
	private static RenderTargetBitmap RenderAtOwnOrigin(FrameworkElement element, DpiScale dpi)
	{
		var bounds = new Rect(0, 0, element.ActualWidth, element.ActualHeight);
		var bitmap = new RenderTargetBitmap(
			(int)(bounds.Width * dpi.DpiScaleX),
			(int)(bounds.Height * dpi.DpiScaleY),
			dpi.PixelsPerInchX,
			dpi.PixelsPerInchY,
			PixelFormats.Pbgra32);
		var drawing = new DrawingVisual();
		using (var ctx = drawing.RenderOpen())
		{
			var brush = new VisualBrush(element)
			{
				Stretch = Stretch.None,
				AlignmentX = AlignmentX.Left,
				AlignmentY = AlignmentY.Top,
				ViewboxUnits = BrushMappingMode.Absolute,
				Viewbox = new Rect((Point)VisualTreeHelper.GetOffset(element), bounds.Size),
			};
			ctx.DrawRectangle(brush, null, bounds);
		}
		bitmap.Render(drawing);
		return bitmap;
	}

	private static RenderTargetBitmap RenderElement(FrameworkElement element, DpiScale dpi)
	{
		var width = (int)(element.ActualWidth * dpi.DpiScaleX);
		var height = (int)(element.ActualHeight * dpi.DpiScaleY);

		var bitmap = new RenderTargetBitmap(
			width, height,
			dpi.PixelsPerInchX,
			dpi.PixelsPerInchY,
			PixelFormats.Pbgra32);

		//Background: may be transparent in XML of embedding window.
		var drawing = new DrawingVisual();
		using (var ctx = drawing.RenderOpen())
		{
			var background = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
				?? Brushes.White;
			ctx.DrawRectangle(background, null, new Rect(0, 0,
				element.ActualWidth, element.ActualHeight));
		}
		// Render does not clear the bitmap, so the element renders on top of the background drawn
		// first.
		bitmap.Render(drawing);
		//Overlay.
		bitmap.Render(element);
		return bitmap;
	}

	/// <summary>
	/// Renders the <see cref="HelixViewport3D"/> at twice its size over the application
	/// background, draws the optional <paramref name="overlay"/> on top, and puts the
	/// image on the clipboard.
	/// </summary>
	public static bool CopyViewport3DToClipboard(HelixViewport3D viewport, Canvas? overlay = null)
	{
		try
		{
			if (viewport.ActualWidth <= 0 || viewport.ActualHeight <= 0)
			{
				return false;
			}

			var background = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
				?? Brushes.White;
			// The viewport image is rendered at twice its DIP size. For example, 400×300 DIP
			// becomes 800×600 pixels.
			const double scale = 2.0;
			var width = (int)(viewport.ActualWidth * scale);
			var height = (int)(viewport.ActualHeight * scale);
			var model3d = Viewport3DHelper.RenderBitmap(viewport.Viewport, width, height, background, 1);

			if (overlay is { ActualWidth: > 0, ActualHeight: > 0 })
			{
				// Overlay at the same DIP size as the viewport image.
				var overlayImage = new RenderTargetBitmap(
					width, height, 96 * scale, 96 * scale, PixelFormats.Pbgra32);
				overlayImage.Render(overlay);

				var composed = new RenderTargetBitmap(
					width, height, 96 * scale, 96 * scale, PixelFormats.Pbgra32);
				var drawing = new DrawingVisual();
				using (var ctx = drawing.RenderOpen())
				{
					// Both images go into the same DIP rectangle, so the overlay lines up with the
					// model underneath.
					var size = new Rect(0, 0, viewport.ActualWidth, viewport.ActualHeight);
					ctx.DrawImage(model3d, size);
					ctx.DrawImage(overlayImage, size);
				}
				composed.Render(drawing);
				Clipboard.SetImage(composed);
			}
			else
			{
				Clipboard.SetImage(model3d);
			}
			return true;
		}
		catch (Exception)
		{
			return false;
		}
	}
}
