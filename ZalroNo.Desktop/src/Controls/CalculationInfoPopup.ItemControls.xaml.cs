/*
 * Shows a PopupContent snapshot in the popup's named parts and can copy the rendered popup to the
 * clipboard as an image. The snapshot arrives through a dependency property, and each change is
 * applied by ApplySnapshot, which hides any section that has nothing to show. The copy button
 * renders PopupContainer over the application background brush into a bitmap. CopyCompleted is
 * raised only when that copy succeeds.
 */
using ZalroNo.UI.Controls;
using ZalroNo.UI.Models;
using System.Windows;
using System.Windows.Controls;
using WpfApplication = System.Windows.Application;
using WpfClipboard = System.Windows.Clipboard;
using WpfColor = System.Windows.Media.Color;
using WpfColors = System.Windows.Media.Colors;
using WpfControl = System.Windows.Controls.Control;
using WpfDrawingContext = System.Windows.Media.DrawingContext;
using WpfDrawingVisual = System.Windows.Media.DrawingVisual;
using WpfMargin = System.Windows.Thickness;
using WpfPen = System.Windows.Media.Pen;
using WpfPoint = System.Windows.Point;
using WpfRect = System.Windows.Rect;
using WpfRenderTargetBitmap = System.Windows.Media.Imaging.RenderTargetBitmap;
using WpfUserControl = System.Windows.Controls.UserControl;
using WpfVerticalAlignment = System.Windows.VerticalAlignment;
using WpfVisual = System.Windows.Media.Visual;
using WpfVisualTreeHelper = System.Windows.Media.VisualTreeHelper;
using WpfBrush = System.Windows.Media.Brush;
using WpfHorizontalAlignment = System.Windows.HorizontalAlignment;

namespace ZalroNo.Desktop.Controls;

public partial class CalculationInfoPopup : WpfUserControl
{
    public static readonly DependencyProperty ContentSnapshotProperty = DependencyProperty.Register(
        nameof(ContentSnapshot),
        typeof(PopupContent),
        typeof(CalculationInfoPopup),
        new PropertyMetadata(PopupContent.Empty, OnContentSnapshotChanged));

    public PopupContent ContentSnapshot
    {
        get => (PopupContent)GetValue(ContentSnapshotProperty);
        set => SetValue(ContentSnapshotProperty, value);
    }

    public CalculationInfoPopup()
    {
        InitializeComponent();
        CopyButton.Click += (_, _) => OnCopyClick();
        // WPF does not raise the change callback for a property's default value, so the default
        // PopupContent.Empty is applied here to put the parts into their empty state.
        ApplySnapshot(ContentSnapshot);
    }

    /// <summary>
    /// Runs whenever ContentSnapshot is set to a different value, so the visible popup always
    /// reflects the latest snapshot.
    /// </summary>
    private static void OnContentSnapshotChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((CalculationInfoPopup)d).ApplySnapshot((PopupContent)e.NewValue);
    }

    /// <summary>
    /// Title, inputs and description are each hidden when empty. The steps list is bound whatever
    /// its length.
    /// </summary>
    private void ApplySnapshot(PopupContent snapshot)
    {
        if (string.IsNullOrEmpty(snapshot.Symbol))
        {
            TitleSymbolPanel.Visibility = Visibility.Collapsed;
        }
        else
        {
            TitleSymbolFormula.Formula = snapshot.Symbol;
            TitleSymbolPanel.Visibility = Visibility.Visible;

            // The value chosen per symbol string is used only to shift the title formula
            // vertically. The match is exact, so any other string gets the default.
            var fontSize = snapshot.Symbol switch
            {
                "V_{\\mathrm{Rd,c}}" or "V_{\\mathrm{Rd,s}}" or "V_{\\mathrm{Rd,max}}" or "T_{\\mathrm{Rd,max}}" or "A_{\\mathrm{sw,min}}/s" => 3.0,
                "E_{\\mathrm{c,eff}}" => 3.0,
                "\\varepsilon_{\\mathrm{y}}" or "f_{\\mathrm{yd}}" => 2.0,
                "A_{\\mathrm{sw}}/s" or "f_{\\mathrm{ctk,0.05}}" => 2.0,
                "E_{\\mathrm{cm}}" => 1.0,
                "\\alpha_{\\mathrm{eff}}" => 0.0,
                _ => 0.0
            };
            // A value of 3.0 moves the formula down by 2, and 0.0 moves it up by 1.
            var translateY = fontSize - 1.0;
            TitleSymbolFormula.RenderTransform = new System.Windows.Media.TranslateTransform(0, translateY);
        }

        InputsItemsControl.ItemsSource = snapshot.Inputs;
        InputsPanel.Visibility = snapshot.Inputs.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
        CalculationStepsItemsControl.ItemsSource = snapshot.Steps;

        DescriptionText.Text = snapshot.Description;
        DescriptionText.Visibility = string.IsNullOrEmpty(snapshot.Description) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void OnCopyClick()
    {
        if (CopyVisualToClipboard(PopupContainer))
        {
            CopyCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    public event EventHandler? CopyCompleted;

    /// <summary>
    /// Returns false instead of throwing, so a failed render or clipboard call only means
    /// CopyCompleted is not raised.
    /// </summary>
    private static bool CopyVisualToClipboard(FrameworkElement element)
    {
        try
        {
            // An element that has not been laid out or is collapsed has no size to render.
            if (element.ActualWidth <= 0 || element.ActualHeight <= 0) return false;
            var dpi = WpfVisualTreeHelper.GetDpi(element);
            // The bitmap is sized in device pixels. For example, 300 units wide at a 1.5 scale
            // gives 450 pixels, and the DPI passed below maps the element's units onto them.
            var width = (int)(element.ActualWidth * dpi.DpiScaleX);
            var height = (int)(element.ActualHeight * dpi.DpiScaleY);
            var rtb = new WpfRenderTargetBitmap(width, height, dpi.PixelsPerInchX, dpi.PixelsPerInchY, System.Windows.Media.PixelFormats.Pbgra32);
            var dv = new WpfDrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // If the resource is missing or is not a brush, white is used.
                var bg = WpfApplication.Current.TryFindResource("ApplicationBackgroundBrush") as WpfBrush
                    ?? System.Windows.Media.Brushes.White;
                dc.DrawRectangle(bg, null, new WpfRect(0, 0, element.ActualWidth, element.ActualHeight));
            }
            // The background goes in first and the element is drawn on top. Areas the element
            // leaves transparent would otherwise be copied as transparent pixels.
            rtb.Render(dv);
            rtb.Render(element);
            WpfClipboard.SetImage(rtb);
            return true;
        }
        catch
        {
            return false;
        }
    }
}
