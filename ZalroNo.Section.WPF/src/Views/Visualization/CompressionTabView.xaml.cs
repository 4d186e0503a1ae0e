using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using ZalroNo.Section.WPF.ViewModels.Visualization;
using ReactiveMarbles.ObservableEvents;
using ReactiveUI;

namespace ZalroNo.Section.WPF.Views.Visualization;

/// <summary>
/// Compression-tab view: the pan/zoom compression diagram with its chips, zoom panel and
/// empty-state overlay.
/// </summary>
internal partial class CompressionTabView : ReactiveUserControl<SectionVisualizationViewModel>
{
    public CompressionTabView()
    {
        InitializeComponent();
        // Runs after InitializeComponent because the named elements are null before it. Each
        // source is reduced to Unit, so subscribers learn only that some chrome element changed
        // its visibility or size and must re-fit.
        FitInputChanged = Observable.Merge(
            CompressionInfoChip.Events().IsVisibleChanged.Select(_ => Unit.Default),
            CompressionZoomPanel.ChromeBounds.Events().IsVisibleChanged.Select(_ => Unit.Default),
            CompressionAxisIndicator.Events().IsVisibleChanged.Select(_ => Unit.Default),
            CompressionChipStack.Events().SizeChanged.Select(_ => Unit.Default));
    }

    /// <summary>The tab's chrome elements used when fitting the diagram.</summary>
    internal TabChrome Chrome => new(
        CompressionVisualizationBorder,
        CompressionPanZoomContainer,
        CompressionCanvas,
        CompressionChipStack,
        CompressionAxisIndicator,
        CompressionZoomPanel.ChromeBounds,
        CompressionPanIndicator);

    /// <summary>Fires whenever a chrome element that affects the fit changes visibility or size.</summary>
    internal IObservable<Unit> FitInputChanged { get; }

    internal void Bind(CompositeDisposable d)
    {
        // The empty array means this tab registers no bitmap-cached elements with the pan/zoom
        // binding.
        PanZoomBinder.Bind(d, this, CompressionCanvas, CompressionZoomTransform, CompressionPanTransform,
            Array.Empty<(FrameworkElement, BitmapCache)>());
        CompressionTabBinder.Bind(d, this);
    }
}
