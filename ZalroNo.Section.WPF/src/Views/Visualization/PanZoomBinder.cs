using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalroNo.Section.WPF.Helpers;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>Wires a zoom-and-pan visualization tab's canvas geometry and transforms.</summary>
internal static class PanZoomBinder
{
    /// <summary>Binds a tab's <see cref="Canvas"/>, <see cref="ScaleTransform"/> and <see cref="TranslateTransform"/>.</summary>
    /// <param name="d">The owning view's composite disposable.</param>
    /// <param name="view">The tab's view.</param>
    /// <param name="canvas">The tab's draw surface.</param>
    /// <param name="zoom">The zoom transform the canvas renders under.</param>
    /// <param name="pan">The pan transform the canvas renders under.</param>
    /// <param name="cachedLayers">The raster layers whose committed scale tracks zoom.</param>
    internal static void Bind(CompositeDisposable d, ReactiveUserControl<SectionVisualizationViewModel> view, Canvas canvas, ScaleTransform zoom, TranslateTransform pan, params (FrameworkElement Layer, System.Windows.Media.BitmapCache Cache)[]? cachedLayers)
    {
        // WhenAnyValue emits the current value on subscribe. The canvas size is therefore set
        // before the zoom subscription's first emission reads canvas.Width and Height.
        view.WhenAnyValue(x => x.ViewModel.SectionWidth).Subscribe(w => canvas.Width = w).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.SectionHeight).Subscribe(h => canvas.Height = h).DisposeWith(d);
        view.WhenAnyValue(x => x.ViewModel.Viewport.ZoomLevel).Subscribe(z =>
        {
            zoom.ScaleX = z;
            zoom.ScaleY = z;
            // A null or empty layer list only updates the transforms.
            if (cachedLayers is { Length: > 0 })
            {
                BitmapCacheScale.TrackZoom(z, new Size(canvas.Width, canvas.Height), cachedLayers);
            }
        }).DisposeWith(d);
        // PanX and PanY arrive as one pair, so a change to either rewrites both offsets.
        view.WhenAnyValue(x => x.ViewModel.Viewport.PanX, x => x.ViewModel.Viewport.PanY).Subscribe(p =>
        {
            pan.X = p.Item1;
            pan.Y = p.Item2;
        }).DisposeWith(d);
    }
}
