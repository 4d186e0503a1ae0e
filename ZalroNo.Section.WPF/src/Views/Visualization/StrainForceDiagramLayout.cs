using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.Core.ViewModels.Visualization;
using ZalroNo.Section.Core.Visualization.StrainForce;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Pins the diagram figure to the visible frame and wires its geometry into the pan/zoom
/// transform. This is the one place the live diagram couples world geometry to the WPF
/// transform it applies.
/// </summary>
/// <remarks>
/// The figure band is handed to the viewport's <see cref="StrainForceViewportViewModel"/>,
/// and the diagram is redrawn at the controller's committed
/// <see cref="StrainForceViewportViewModel.Zoom"/>. Changing magnification re-lays the figure out
/// instead of stretching the last-drawn bitmap.
/// </remarks>
internal static class StrainForceDiagramLayout
{
    /// <summary>
    /// Clear space between a panel header and the top of its panel's figure, in device
    /// independent pixels.
    /// </summary>
    internal const double HeaderGap = 22;

    /// <summary>
    /// The minimum frame margin around the panel headers, in device independent pixels.
    /// </summary>
    internal const double HeaderFrameMargin = 4;

    private const double HeaderChromeGap = 6;
    private const double HeaderLabelGap = 4;
    private const double MaxChromeReserveFraction = 0.40;

    /// <summary>
    /// Lays the figure out at the magnification the viewport controller has committed. When nothing
    /// the figure is laid out from has changed since the last solve, only the pan is re-applied;
    /// otherwise the panels are resized and the diagram is rebuilt.
    /// </summary>
    public static void RebuildIfNeeded(StrainForceTabView view)
    {
        if (view.ViewModel is not { IsOnScreen: true } visualization || visualization.State is not StrainForceDiagramState.Drawn done)
        {
            return;
        }

        Canvas frame = view.StrainForcePanZoomContainer;
        double frameWidthDip = frame.ActualWidth;
        double frameHeightDip = frame.ActualHeight;
        if (frameWidthDip <= 0 || frameHeightDip <= 0)
        {
            return;
        }

        Rect? toolbar = ChromeRect(view.StrainForceZoomPanel.ChromeBounds, frame);
        Rect? chip = ChromeRect(view.DiagramInfoChip, frame);
        double windowWidthDip = frameWidthDip;
        double windowHeightDip = frameHeightDip;

        (double Top, double FigureHeight, double FigureWidth) band = FigureBand(
            windowWidthDip,
            windowHeightDip,
            toolbar?.Bottom,
            chip);

        double figureTopDip = band.Top;
        double figureHeightDip = band.FigureHeight;
        double figureWidthDip = band.FigureWidth;

        StrainForceViewportViewModel controller = visualization.StrainForceViewport;
        controller.SetFrame(figureWidthDip, figureHeightDip);
        double zoom = controller.Zoom;
        // PixelsPerDip is part of the solve, so a DPI change also triggers a rebuild.
        double pixelsPerDip = VisualTreeHelper.GetDpi(view).PixelsPerDip;

        // The record compares by value and everything below is derived from exactly these fields,
        // so an unchanged solve only needs the pan re-applied.
        var solve = new DiagramSolve(
            figureWidthDip,
            figureTopDip,
            figureHeightDip,
            zoom,
            pixelsPerDip,
            view.StackedSection,
            done.Data);
        if (solve.Equals(view.LastDiagramSolve))
        {
            ApplyPan(view);
            return;
        }

        // The grid is sized at figure times zoom, so a zoom change re-lays the panels out.
        Canvas.SetTop(view.DiagramPanelGrid, figureTopDip);
        view.DiagramPanelGrid.Width = figureWidthDip * zoom;
        view.DiagramPanelGrid.Height = figureHeightDip * zoom;
        if (view.StackedSection && view.DiagramPanelGrid.RowDefinitions.Count >= 3)
        {
            // The strain row is 36 % of the zoomed figure height, kept between 72 and 116. For
            // example, 200 gives 72 and 400 gives 116.
            double strainHeightDip = Math.Max(72, Math.Min(116, figureHeightDip * zoom * 0.36));
            double sectionHeightDip = StrainForceDiagramRenderer.StackedSectionHeight(done.Data, figureWidthDip * zoom, 68, strainHeightDip);
            view.DiagramPanelGrid.RowDefinitions[0].Height = new GridLength(sectionHeightDip);
        }

        // A layout pass is forced so the ActualWidth and ActualHeight read next reflect the sizes
        // just set, not the previous ones.
        view.UpdateLayout();
        var panelSize = new StrainForcePanelLayout(
            new StrainForcePanelSize(view.DiagramSectionCanvas.ActualWidth, view.DiagramSectionCanvas.ActualHeight),
            new StrainForcePanelSize(view.DiagramStrainCanvas.ActualWidth, view.DiagramStrainCanvas.ActualHeight),
            new StrainForcePanelSize(view.DiagramForceCanvas.ActualWidth, view.DiagramForceCanvas.ActualHeight),
            zoom,
            view.StackedSection);
        // LastDiagramSolve is left unset here, so the next call retries instead of treating this
        // solve as done.
        if (panelSize.Section.Width <= 0 || panelSize.Section.Height <= 0)
        {
            return;
        }

        view.LastDiagramSolve = solve;
        visualization.RebuildDiagram(panelSize, pixelsPerDip);

        ApplyPan(view);
    }

    /// <summary>
    /// The figure rectangle: the frame minus the toolbar-clearing floor and whatever the present
    /// chip takes from the band.
    /// </summary>
    /// <remarks>
    /// The floor is the toolbar's bottom, capped at 40 % of the frame height. A chip in the lower
    /// part of the frame shortens the band to the chip's top; otherwise the band narrows to the
    /// chip's left edge less <see cref="HeaderChromeGap"/>, but never below 60 % of the frame width.
    /// </remarks>
    internal static (double Top, double FigureHeight, double FigureWidth) FigureBand(
        double frameWidth,
        double frameHeight,
        double? toolbarBottom,
        Rect? chip)
    {
        // The floor is capped at 40 % of the frame height. With a 500 high frame and a toolbar
        // bottom at 260, the figure top is 200.
        double top = Math.Clamp(
            toolbarBottom ?? 0,
            0,
            frameHeight * MaxChromeReserveFraction);

        if (chip is not { } present)
        {
            return (top, frameHeight - top, frameWidth);
        }

        // A chip whose top lies in the lower 40 % of the frame only shortens the band.
        if (present.Top >= frameHeight * 0.6)
        {
            return (top, present.Top - top, frameWidth);
        }

        // For example, an 800 wide frame with a chip at 300 gives 294, which is raised to 480.
        double figureWidth = Math.Clamp(
            present.Left - HeaderChromeGap,
            frameWidth * 0.6,
            frameWidth);
        return (top, frameHeight - top, figureWidth);
    }

    /// <summary>
    /// The single comparable surface of a rebuild: everything the figure is laid out from, so
    /// equality here means the previous solve cannot differ.
    /// </summary>
    private sealed record DiagramSolve(
        double FigureWidth,
        double FigureTop,
        double FigureHeight,
        double Zoom,
        double PixelsPerDip,
        bool StackedSection,
        object? Data)
    {
    }

    public static void ApplyPan(StrainForceTabView view)
    {
        StrainForceViewportViewModel? visualization = view.ViewModel?.StrainForceViewport;
        if (visualization is null)
        {
            return;
        }

        // Headers are placed from the canvases' positions in the frame, so they are re-placed
        // after every pan.
        view.DiagramPanTransform.X = visualization.PanX;
        view.DiagramPanTransform.Y = visualization.PanY;
        PositionHeaders(view);
    }

    /// <summary>
    /// Aligns each panel header with its own panel canvas. When a strain label overlaps the strain
    /// header, all headers are lifted far enough to clear it.
    /// </summary>
    private static void PositionHeaders(StrainForceTabView view)
    {
        StrainForceDiagramVisuals? visuals = view.ViewModel?.DiagramVisuals;
        if (visuals is null)
        {
            return;
        }

        Canvas frame = view.StrainForcePanZoomContainer;
        double frameWidth = frame.ActualWidth;
        double frameHeight = frame.ActualHeight;
        if (frameWidth <= 0 || frameHeight <= 0)
        {
            return;
        }

        Rect toolbar = ChromeRect(view.StrainForceZoomPanel.ChromeBounds, frame) ?? Rect.Empty;
        void Lift(double lift)
        {
            if (!view.StackedSection)
            {
                PositionHeaderOver(view, view.DiagramSectionHeader, view.DiagramSectionCanvas, frame, frameWidth, frameHeight, toolbar, visuals, lift);
            }

            PositionHeaderOver(view, view.DiagramStrainHeader, view.DiagramStrainCanvas, frame, frameWidth, frameHeight, toolbar, visuals, lift);
            PositionHeaderOver(view, view.DiagramForceHeader, view.DiagramForceCanvas, frame, frameWidth, frameHeight, toolbar, visuals, lift);
        }

        // The first pass places the headers without lift, so the strain header rectangle read
        // below is its unlifted position. The collision is measured from there.
        Lift(0);

        Point strainOrigin = view.DiagramStrainCanvas.TranslatePoint(new Point(0, 0), frame);
        var strainHeader = new Rect(
            Canvas.GetLeft(view.DiagramStrainHeader),
            Canvas.GetTop(view.DiagramStrainHeader),
            view.DiagramStrainHeader.ActualWidth,
            view.DiagramStrainHeader.ActualHeight);
        // Each non-empty strain label is placed in frame coordinates and tested against the strain
        // header grown by HeaderLabelGap vertically. The lift is the header bottom minus the label
        // top plus the gap: a header bottom of 60 and a label top of 50 give 14. Empty labels are
        // skipped, and with no collision the result is 0.
        double collision = new[]
            {
                (visuals.StrainTopLabel, view.StrainTopLabelHost),
                (visuals.StrainBottomLabel, view.StrainBottomLabelHost),
            }
            .Where(reading => reading.Item1.Text.Length > 0)
            .Select(reading => new Rect(
                strainOrigin.X + reading.Item1.X,
                strainOrigin.Y + reading.Item1.Y,
                reading.Item2.ActualWidth,
                reading.Item2.ActualHeight))
            .Where(reading => reading.IntersectsWith(Rect.Inflate(strainHeader, 0, HeaderLabelGap)))
            .Select(reading => strainHeader.Bottom - reading.Top + HeaderLabelGap)
            .DefaultIfEmpty(0)
            .Max();
        // The second pass raises every header by the same amount. Because of the clamp to the
        // frame, a header near the top may still not fully clear the label.
        if (collision > 0)
        {
            Lift(collision);
        }
    }

    /// <summary>
    /// Positions a panel's header box over that panel's own canvas, centred horizontally
    /// over the canvas. In the stacked layout it sits just inside the panel's top margin; otherwise
    /// it sits <see cref="HeaderGap"/> above the figure's top, raised by <paramref name="lift"/>.
    /// The header is always kept inside the frame.
    /// </summary>
    private static void PositionHeaderOver(
        StrainForceTabView view,
        FrameworkElement header,
        FrameworkElement panel,
        Canvas frame,
        double frameWidth,
        double frameHeight,
        Rect toolbar,
        StrainForceDiagramVisuals visuals,
        double lift)
    {
        Point origin = panel.TranslatePoint(new Point(0, 0), frame);
        double top;

        if (view.StackedSection)
        {
            // The Math.Max keeps the clamp's upper bound at 4 or more when the header is taller
            // than the frame, which stops Math.Clamp from throwing.
            top = Math.Clamp(
                origin.Y - panel.Margin.Top + HeaderFrameMargin,
                HeaderFrameMargin,
                Math.Max(HeaderFrameMargin, frameHeight - header.ActualHeight - HeaderFrameMargin));
        }
        else
        {
            double canvasTop = origin.Y + visuals.FigureTop;
            double maximum = Math.Max(HeaderFrameMargin, frameHeight - header.ActualHeight - HeaderFrameMargin);
            top = Math.Clamp(canvasTop - HeaderGap - header.ActualHeight - lift, HeaderFrameMargin, maximum);
        }

        Canvas.SetTop(header, top);

        // Only vertical overlap is tested. When it holds, the header's right edge is kept short of
        // the toolbar's left edge.
        bool overlapsToolbar = !toolbar.IsEmpty
            && top < toolbar.Bottom
            && top + header.ActualHeight > toolbar.Top;
        Canvas.SetLeft(header, HeaderLeft(origin.X, panel.ActualWidth, header.ActualWidth, frameWidth, overlapsToolbar ? toolbar.Left : null));
    }

    /// <summary>
    /// The x of a header centred over its own column, kept within the column and the frame and,
    /// where it overlaps the toolbar, keeping its right edge short of the toolbar's left edge.
    /// </summary>
    internal static double HeaderLeft(
        double columnLeft,
        double columnWidth,
        double headerWidth,
        double frameWidth,
        double? toolbarLeft)
    {
        double columnCenter = columnLeft + ((columnWidth - headerWidth) / 2);
        // Lower bound: the column's left edge, kept inside the frame. If the header is wider than
        // the frame, this becomes 0.
        double left = Math.Max(0, Math.Min(columnLeft, frameWidth - headerWidth));
        // Upper bound: the column's right edge less the header width, never below the lower bound
        // and never past the frame's right edge.
        double minimum = Math.Max(left, Math.Min(frameWidth - headerWidth, columnLeft + columnWidth - headerWidth));
        if (toolbarLeft is { } limit)
        {
            // Pulling the upper bound short of the toolbar can push it below the lower bound. The
            // lower bound is lowered to match, because Math.Clamp throws when its minimum exceeds
            // its maximum.
            minimum = Math.Max(0, Math.Min(minimum, limit - HeaderChromeGap - headerWidth));
            left = Math.Min(left, minimum);
        }

        // Example: a column at 100 with width 200, a header 80 wide and a frame 800 wide gives a
        // centre of 160 within [100, 220]. With the toolbar's left edge at 230, the upper bound
        // becomes 144, so the result is 144.
        return Math.Clamp(columnCenter, left, minimum);
    }

    private static Rect? ChromeRect(FrameworkElement? element, UIElement frame)
    {
        // Hidden or unsized chrome counts as absent, so it reserves no space and blocks no header.
        if (element is null || !element.IsVisible || element.ActualWidth <= 0 || element.ActualHeight <= 0)
        {
            return null;
        }

        Point origin = element.TranslatePoint(new Point(0, 0), frame);
        return new Rect(origin.X, origin.Y, element.ActualWidth, element.ActualHeight);
    }
}
