using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ZalroNo.Desktop.Services;
using ZalroNo.UI.Controls;
using ZalroNo.UI.Helpers;
using ZalroNo.UI.Models;

namespace ZalroNo.Desktop.Controls;

/// <summary>
/// The desktop calculation popup: a shared <see cref="InfoPopupContainer"/> holding the title area
/// (a formula symbol with a title text, or the plain text title when there is no symbol), an
/// optional description, and the calculation steps.
/// </summary>
public partial class CalculationInfoPopup : UserControl
{
    /// <summary>The narrowest the popup may grow to fit its calculation.</summary>
    private const double NarrowestWidth = 340.0;

    /// <summary>The scale every step's rendered formula is estimated at.</summary>
    private const double FormulaScale = 14.0;

    /// <summary>
    /// The horizontal chrome around the step content that <see cref="WidenToFitEachStepOnOneLine"/>
    /// must leave clear around its own single-line estimate.
    /// </summary>
    private const double ContainerBorderPaddingDockCardAndScrollViewerChrome = 84.0;

    public event EventHandler? CopyCompleted;

    public static readonly DependencyProperty ContentSnapshotProperty =
        DependencyProperty.Register(nameof(ContentSnapshot), typeof(PopupContent), typeof(CalculationInfoPopup),
            new PropertyMetadata(PopupContent.Empty, OnContentSnapshotChanged, CoerceContentSnapshot));

    public PopupContent ContentSnapshot
    {
        get => (PopupContent)GetValue(ContentSnapshotProperty);
        set => SetValue(ContentSnapshotProperty, value);
    }

    public CalculationInfoPopup()
    {
        InitializeComponent();
        // The copy button's handler is attached here; the lambda drops both sender and args.
        CopyButton.Click += (_, _) => { OnCopyClick(); };
        // The changed callback does not run for the default value, so the default snapshot is
        // applied here once.
        ApplySnapshot(ContentSnapshot);
    }

    /// <summary>
    /// A null snapshot becomes Empty, so ApplySnapshot never sees null.
    /// </summary>
    private static object CoerceContentSnapshot(DependencyObject d, object baseValue)
        => baseValue ?? PopupContent.Empty;

    private static void OnContentSnapshotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        => ((CalculationInfoPopup)d).ApplySnapshot((PopupContent)e.NewValue);

    private void ApplySnapshot(PopupContent snapshot)
    {
        if (!string.IsNullOrEmpty(snapshot.Symbol))
        {
            // With a symbol, the container's own title is blanked so the title shows only once, as
            // text followed by a comma and the symbol formula.
            PopupContainer.Title = string.Empty;
            TitleSymbolText.Text = string.IsNullOrEmpty(snapshot.Title) ? string.Empty : snapshot.Title + ",";
            TitleSymbolFormula.Formula = snapshot.Symbol;
            TitleSymbolPanel.Visibility = Visibility.Visible;
        }
        else
        {
            PopupContainer.Title = snapshot.Title;
            TitleSymbolPanel.Visibility = Visibility.Collapsed;
        }

        Body.ContentSnapshot = snapshot;
        // This reads the ContentSnapshot property, not the parameter; from the changed callback
        // both hold the same value.
        WidenToFitEachStepOnOneLine();

        DescriptionText.Text = snapshot.Description;
        DescriptionText.Visibility = string.IsNullOrEmpty(snapshot.Description)
            ? Visibility.Collapsed
            : Visibility.Visible;

    }

    // The width estimate depends on MaxWidth, so it is recomputed whenever MaxWidth changes.
    protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        if (e.Property == MaxWidthProperty)
            WidenToFitEachStepOnOneLine();
    }

    // Estimates each step's single-line width from its LaTeX body's width plus its reference gutter's
    // reserved width, and widens MinWidth so the widest step fits on one line. The result never drops
    // below NarrowestWidth and never exceeds MaxWidth; once a step already fills the text area the
    // window gives, the remaining steps are not measured.
    private void WidenToFitEachStepOnOneLine()
    {
        // With MaxWidth at its default of infinity this is infinite, so every step is measured and
        // MinWidth is the plain estimate.
        var textAreaWithinWindow = MaxWidth - ContainerBorderPaddingDockCardAndScrollViewerChrome;

        var widestEstimatedSingleLineWidth = 0.0;
        foreach (var step in ContentSnapshot.Steps)
        {
            var bodyWidth = LatexMeasurementService.Instance.EstimateWidth(step.LaTeX, FormulaScale);
            var gutterWidth = ZalroNo.Desktop.Services.ReferenceGutterMetrics.EstimateReservedWidth(
                step.Reference, step.Explanation);
            widestEstimatedSingleLineWidth = Math.Max(widestEstimatedSingleLineWidth, bodyWidth + gutterWidth);

            // From here on the result is clamped to MaxWidth anyway, so measuring further steps
            // cannot change it.
            if (widestEstimatedSingleLineWidth >= textAreaWithinWindow)
                break;
        }

        // Example: with MaxWidth 600, a widest step of 300 body plus 40 gutter gives MinWidth 424.
        // A widest step of 550 gives 600, and one of 200 gives 340.
        MinWidth = Math.Min(MaxWidth, Math.Max(NarrowestWidth,
            widestEstimatedSingleLineWidth + ContainerBorderPaddingDockCardAndScrollViewerChrome));
    }

    private void OnCopyClick()
    {
        Body.LayOutEveryStepNow();
        // Flushes pending measure and arrange so the sizes read while rendering are current.
        UpdateLayout();

        if (CopyPopupToClipboard())
            CopyCompleted?.Invoke(this, EventArgs.Empty);
    }

    // The popup's content may scroll inside a ScrollViewer, and a render of the container alone would
    // only capture what is currently visible in that viewport. So when a scrollable viewer is present,
    // the container's chrome is drawn around the full extent of the viewer's content instead.
    private bool CopyPopupToClipboard()
    {
        // Only a viewer that can actually scroll needs the composed image; otherwise the plain
        // render already shows everything.
        var scrollViewer = PopupContainer.FindDescendants<ScrollViewer>()
            .FirstOrDefault(sv => sv.ScrollableHeight > 0 || sv.ScrollableWidth > 0);
        if (scrollViewer?.Content is not FrameworkElement content)
            return CopyVisualToClipboard(PopupContainer);

        return CopyFullExtentToClipboard(PopupContainer, scrollViewer, content);
    }

    private static bool CopyVisualToClipboard(FrameworkElement element)
    {
        try
        {
            // A zero-sized element cannot back a bitmap, so the copy reports failure instead.
            if (element.ActualWidth <= 0 || element.ActualHeight <= 0)
                return false;

            var dpi = VisualTreeHelper.GetDpi(element);
            Clipboard.SetImage(RenderElement(element, dpi));
            return true;
        }
#pragma warning disable CA1031
        catch (Exception)
#pragma warning restore CA1031
        {
            // Any failure, including an unavailable clipboard, is reported as false, and
            // CopyCompleted is not raised.
            return false;
        }
    }

    // Composes one image from:
    //
    //   [top slice of container  — from its own top edge down to where the viewport begins]
    //   [content's own full extent]
    //   [bottom slice of container — whatever lies below the viewport within the container]
    //
    // on top of the application's background brush.
    private static bool CopyFullExtentToClipboard(FrameworkElement container, ScrollViewer scrollViewer,
        FrameworkElement content)
    {
        try
        {
            if (container.ActualWidth <= 0 || container.ActualHeight <= 0 ||
                content.ActualWidth <= 0 || content.ActualHeight <= 0)
                return false;

            var presenter = scrollViewer.FindDescendants<ScrollContentPresenter>().FirstOrDefault();
            if (presenter is null)
                return CopyVisualToClipboard(container);

            var dpi = VisualTreeHelper.GetDpi(container);
            var containerRender = RenderElement(container, dpi);
            var contentRender = RenderElement(content, dpi);

            var viewportOrigin = presenter.TranslatePoint(new Point(0, 0), container);
            // Clamped so the slices stay inside the container even when the viewport lies partly
            // outside it. viewportBottom never precedes viewportTop, so neither slice height goes
            // negative.
            var viewportTop = Math.Clamp(viewportOrigin.Y, 0, container.ActualHeight);
            var viewportLeft = Math.Clamp(viewportOrigin.X, 0, container.ActualWidth);
            var viewportBottom = Math.Clamp(viewportTop + presenter.ActualHeight, viewportTop, container.ActualHeight);

            // This is wider than the container when the content scrolls horizontally, so the
            // content's full width is kept.
            var totalWidth = Math.Max(container.ActualWidth, viewportLeft + content.ActualWidth);
            // Example: a container 500 high, a viewport from 60 to 360 and content 900 high give
            // 1100. The container's bottom 140 DIPs are then drawn starting at 960.
            var totalHeight = container.ActualHeight - (viewportBottom - viewportTop) + content.ActualHeight;

            var background = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
                             ?? Brushes.White;

            // Pixel size is DIPs times the DPI scale, with matching pixels-per-inch so the bitmap
            // maps back to the same DIP size.
            var bitmap = new RenderTargetBitmap((int)(totalWidth * dpi.DpiScaleX), (int)(totalHeight * dpi.DpiScaleY),
                dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);
            var composition = new DrawingVisual();
            using (var drawing = composition.RenderOpen())
            {
                // Filled first so any area no slice covers, such as the strip right of a narrower
                // container, is not transparent.
                drawing.DrawRectangle(background, null, new Rect(0, 0, totalWidth, totalHeight));

                if (viewportTop > 0)
                {
                    // At a 1.5 scale a 60 DIP top slice is 90 rows; the Min keeps the crop inside
                    // the rendered bitmap when rounding overshoots.
                    var topRows = Math.Min((int)(viewportTop * dpi.DpiScaleY), containerRender.PixelHeight);
                    drawing.DrawImage(
                        new CroppedBitmap(containerRender, new Int32Rect(0, 0, containerRender.PixelWidth, topRows)),
                        new Rect(0, 0, container.ActualWidth, viewportTop));
                }

                drawing.DrawImage(contentRender,
                    new Rect(viewportLeft, viewportTop, content.ActualWidth, content.ActualHeight));

                var bottomHeight = container.ActualHeight - viewportBottom;
                if (bottomHeight > 0)
                {
                    var skippedRows = Math.Min((int)(viewportBottom * dpi.DpiScaleY), containerRender.PixelHeight);
                    // These are the container's rows below the viewport; nothing is drawn when
                    // rounding leaves none.
                    var bottomRows = containerRender.PixelHeight - skippedRows;
                    if (bottomRows > 0)
                    {
                        drawing.DrawImage(
                            new CroppedBitmap(containerRender,
                                new Int32Rect(0, skippedRows, containerRender.PixelWidth, bottomRows)),
                            new Rect(0, viewportTop + content.ActualHeight, container.ActualWidth, bottomHeight));
                    }
                }
            }

            bitmap.Render(composition);
            Clipboard.SetImage(bitmap);
            return true;
        }
#pragma warning disable CA1031
        catch (Exception)
#pragma warning restore CA1031
        {
            return false;
        }
    }

    private static RenderTargetBitmap RenderElement(FrameworkElement element, DpiScale dpi)
    {
        // Truncates, so 100.7 DIPs at scale 1.25 become 125 pixels.
        var pixelWidth = (int)(element.ActualWidth * dpi.DpiScaleX);
        var pixelHeight = (int)(element.ActualHeight * dpi.DpiScaleY);
        var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, dpi.PixelsPerInchX, dpi.PixelsPerInchY, PixelFormats.Pbgra32);

        var underlay = new DrawingVisual();
        // Painted beneath the element itself rather than left transparent, since clipboard readers
        // treat transparent regions inconsistently.
        using (var drawing = underlay.RenderOpen())
        {
            var background = Application.Current.TryFindResource("ApplicationBackgroundBrush") as Brush
                      ?? Brushes.White;
            drawing.DrawRectangle(background, null, new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        }
        // The underlay is rendered first so the element draws on top of it.
        bitmap.Render(underlay);
        bitmap.Render(element);
        return bitmap;
    }
}
